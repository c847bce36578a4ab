/*
 * Transfer body with an amount, a target account, a bank code and the payee's details.
 */
namespace AlnoVio.Helpers.Requests;

internal class FENVALIXPaymentRequest
{
    public string amount { get; set; }
    public string account_number { get; set; }
    public string reference { get; set; }
    public string bank_code { get; set; }
    public string email { get; set; }
    public string name { get; set; }
}
