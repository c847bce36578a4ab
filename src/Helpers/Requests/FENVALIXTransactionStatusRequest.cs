/*
 * Looks up a fund transfer by the reference it was sent with.
 */
namespace AlnoVio.Helpers.Requests;

internal class FENVALIXTransactionStatusRequest
{
    public string reference { get; set; }

    public FENVALIXTransactionStatusRequest(string reference)
    {
        this.reference = reference;
    }
}
