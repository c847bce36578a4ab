/*
 * Envelope with a numeric statusCode and an untyped data payload.
 */
namespace AlnoVio.Helpers.Responses;
public class DPSIBaseResponse
{
    public int statusCode { get; set; }
    public object data { get; set; }
}
