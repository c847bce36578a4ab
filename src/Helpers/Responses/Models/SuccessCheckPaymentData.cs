namespace AlnoVio.Helpers.Responses.Models;

/// <summary>
/// Payment check result with a success flag, a transaction id, a reference and a status.
/// </summary>
public class SuccessCheckPaymentData
{
    public bool success { get; set; }
    public int transactionId { get; set; }
    public string reference { get; set; }
    public string transactionStatus { get; set; }
}
