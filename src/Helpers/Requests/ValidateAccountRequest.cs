namespace AlnoVio.Helpers.Requests;

/// <summary>
/// Checks an account number against a biller.
/// </summary>
internal class ValidateAccountRequest
{
    public string merchantId { get; set; }
    public string accountNumber { get; set; }
    public string billerCode { get; set; }
}
