namespace AlnoVio.Helpers.Requests;

/// <summary>
/// Body for a 3-D Secure payment payload, holding both response_url and return_url, the saved card
/// and its CVV.
/// </summary>
internal class Get3DSPaymentPayloadRequest
{
    public string merchant_id { get; set; }
    public string amount { get; set; }
    public string type { get; set; }
    public string order_id { get; set; }
    public string currency { get; set; }
    public string response_url { get; set; }
    public string return_url { get; set; }
    public string wallet_id { get; set; }
    public string card_id { get; set; }
    public string cvv { get; set; }
}
