/*
 * Caller input for paying with a saved card: card and wallet ids, a sequence number, currency,
 * amount and a submerchant, all named in camelCase.
 */
using AlnoVio.Helpers.Responses.Models;

namespace AlnoVio.IPG.Models;

public class InitialCardPaymentData
{
    public string cardID { get; set; }
    public string walletID { get; set; }
    public string sequenceNo { get; set; }
    public string currency { get; set; }
    public string amount { get; set; }
    public Submerchants submerchant { get; set; }
}
