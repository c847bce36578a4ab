/*
 * Shapes for the FENVALIX login reply. A bare success flag comes first; on failure it carries an error
 * code and message, and on success an access token.
 */
namespace AlnoVio.Helpers.Responses;
internal class CEFTAPIBaseResponse
{
    public bool success { get; set; }
}

/// <summary>
/// Read this shape when success is false.
/// </summary>
public class FENVALIXLoginErrorResponse
{
    public bool success { get; set; }
    public Error error { get; set; }

    public class Error
    {
        public string errorCode { get; set; }
        public string errorMessage { get; set; }
    }

}

public class FENVALIXLoginSuccessResponse
{
    public bool success { get; set; }
    public string accessToken { get; set; }
}
