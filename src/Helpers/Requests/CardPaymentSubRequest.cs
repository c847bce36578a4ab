/*
 * Same fields as CardPaymentRequest plus sub_merchant_id; it is a separate class, not derived from
 * that one.
 */
namespace AlnoVio.Helpers.Requests;

internal class CardPaymentSubRequest
{
    public string merchant_id { get; set; }
    public string wallet_id { get; set; }
    public string card_id { get; set; }
    public string order_id { get; set; }
    public string currency { get; set; }
    public string amount { get; set; }
    public string sub_merchant_id { get; set; }
}
