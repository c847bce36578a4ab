namespace AlnoVio.Helpers.Requests;

/// <summary>
/// Refund body: merchant, note, transaction and the amount to return.
/// </summary>
internal class RefundPaymentRequest
{
    public string merchant_id { get; set; }
    public string merchant_note { get; set; }
    public string transaction_id { get; set; }
    public string amount { get; set; }
}
