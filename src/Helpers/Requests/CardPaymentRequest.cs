/*
 * Body for paying with a saved card: merchant, wallet, card, order, currency and amount.
 */
namespace AlnoVio.Helpers.Requests;

internal class CardPaymentRequest
{
    public string merchant_id { get; set; }
    public string wallet_id { get; set; }
    public string card_id { get; set; }
    public string order_id { get; set; }
    public string currency { get; set; }
    public string amount { get; set; }
}
