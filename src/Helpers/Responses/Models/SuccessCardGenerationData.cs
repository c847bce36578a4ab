namespace AlnoVio.Helpers.Responses.Models;

/// <summary>
/// A base64-encoded payload paired with its signature.
/// </summary>
public class SuccessCardGenerationData
{
    public string base64EncodedPayload { get; set; }
    public string signature { get; set; }
}
