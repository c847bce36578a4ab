/*
 * Lists a wallet's cards; unlike most request models, this class is public.
 */
namespace AlnoVio.Helpers.Requests;
public class GetCardListRequest
{
    public string merchant_id { get; set; }
    public string wallet_id { get; set; }
}
