namespace AlnoVio.Helpers.Requests;

/// <summary>
/// Void body: merchant, note and transaction, with no amount.
/// </summary>
internal class VoidPaymentRequest
{
    public string merchant_id { get; set; }
    public string merchant_note { get; set; }
    public string transaction_id { get; set; }
}
