/*
 * Login body for the FENVALIX API: the user name and password of the regular or instant pair.
 */
namespace AlnoVio.Helpers.Requests;

internal class FENVALIXLoginRequest
{
    public string username { get; set; }
    public string password { get; set; }

    public FENVALIXLoginRequest(string username, string password)
    {
        this.username = username;
        this.password = password;
    }
}
