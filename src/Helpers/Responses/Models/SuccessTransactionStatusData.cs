namespace AlnoVio.Helpers.Responses.Models;

/// <summary>
/// Status lookup result holding a numeric transaction id.
/// </summary>
public class SuccessTransactionStatusData
{
    public bool success { get; set; }
    public int transactionId { get; set; }
    public string transactionStatus { get; set; }
}
