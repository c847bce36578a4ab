/*
 * Names the merchant and the card to delete.
 */
namespace AlnoVio.Helpers.Requests;

internal class CardDeleteRequest
{
    public string merchant_id { get; set; }
    public string card_id { get; set; }
}
