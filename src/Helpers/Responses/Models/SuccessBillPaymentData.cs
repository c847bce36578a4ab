namespace AlnoVio.Helpers.Responses.Models;

/// <summary>
/// Result of a bill payment: a success flag, a numeric transaction id, the amount and a reference.
/// </summary>
public class SuccessBillPaymentData
{
    public bool success { get; set; }
    public int transactionId { get; set; }
    public string amount { get; set; }
    public string reference { get; set; }
}
