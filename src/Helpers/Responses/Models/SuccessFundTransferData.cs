namespace AlnoVio.Helpers.Responses.Models;

/// <summary>
/// Fund transfer result, whose transactionId is a string rather than an int.
/// </summary>
public class SuccessFundTransferData
{
    public bool success { get; set; }
    public string transactionId { get; set; }
    public string resultDescription { get; set; }
}
