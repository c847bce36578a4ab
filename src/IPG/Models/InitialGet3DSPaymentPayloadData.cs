/*
 * Caller input for building a 3-D Secure payment payload, including the saved card, its CVV and
 * the response URL. tranId is the only numeric field.
 */
namespace AlnoVio.IPG.Models;

public class InitialGet3DSPaymentPayloadData
{
    public long tranId { get; set; }
    public string tranType { get; set; }
    public string uid { get; set; }
    public string amount { get; set; }
    public string trace_no { get; set; }
    public string currency { get; set; }
    public string response_url { get; set; }
    public string wallet_id { get; set; }
    public string card_id { get; set; }
    public string cvv { get; set; }
}
