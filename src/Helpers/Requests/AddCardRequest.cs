/*
 * Body for saving a card to a wallet: merchant and order details, customer contacts, the response
 * URL, display text and a logo. Every field is a string, including amount and do_initial_payment.
 */
namespace AlnoVio.Helpers.Requests;

internal class AddCardRequest
{
    public string merchant_id { get; set; }
    public string amount { get; set; }
    public string source { get; set; }
    public string type { get; set; }
    public string order_id { get; set; }
    public string currency { get; set; }
    public string response_url { get; set; }
    public string first_name { get; set; }
    public string last_name { get; set; }
    public string email { get; set; }
    public string phone { get; set; }
    public string description { get; set; }
    public string logo { get; set; }
    public string do_initial_payment { get; set; }
}
