/*
 * Reply that opens a 3-D Secure session, with its link, token and SMS/email delivery statuses.
 */
namespace AlnoVio.Helpers.Responses;

public class Get3DSSessionSuccessResponse
{
    public string link { get; set; }
    public string token { get; set; }
    public string sms_status { get; set; }
    public string email_status { get; set; }
}
