namespace AlnoVio.Helpers.Responses.Models;

/// <summary>
/// Account validation result, which carries only a success flag.
/// </summary>
public class SuccessValidateAccountData
{
    public bool success { get; set; }
}
