/*
 * Looks up a payment's status by merchant and order.
 */
namespace AlnoVio.Helpers.Requests;

internal class CheckPaymentStatusRequest
{
    public string merchant_id { get; set; }
    public string order_id { get; set; }
}
