namespace AlnoVio.Helpers.Responses.Models;

/// <summary>
/// Result of a void or refund: a transaction id and a status.
/// </summary>
public class SuccessVoidRefundData
{
    public string transactionId { get; set; }
    public string status { get; set; }
}
