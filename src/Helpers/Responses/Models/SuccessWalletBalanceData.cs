namespace AlnoVio.Helpers.Responses.Models;

/// <summary>
/// Wallet balance as a string, plus a success flag.
/// </summary>
public class SuccessWalletBalanceData
{
    public string balance { get; set; }
    public bool success { get; set; }
}
