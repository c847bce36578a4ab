/*
 * Bill payment body, with a biller code, an account, an amount and a reference in camelCase.
 */
namespace AlnoVio.Helpers.Requests;

internal class BillPaymentRequest
{
    public string merchantId { get; set; }
    public string billerCode { get; set; }
    public string accountNumber { get; set; }
    public string amount { get; set; }
    public string reference { get; set; }
}
