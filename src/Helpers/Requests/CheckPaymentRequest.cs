/*
 * Looks up a payment by merchant and reference.
 */
namespace AlnoVio.Helpers.Requests;

internal class CheckPaymentRequest
{
    public string merchantId { get; set; }
    public string reference { get; set; }
}
