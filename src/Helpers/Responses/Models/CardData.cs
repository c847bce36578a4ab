namespace AlnoVio.Helpers.Responses.Models;

/// <summary>
/// One saved card in a list. Every field is a string, including card_id, and expiry is a single
/// value rather than separate year and month.
/// </summary>
public class CardData
{
    public string card_id { get; set; }
    public string mask { get; set; }
    public string brand { get; set; }
    public string type { get; set; }
    public string issuer { get; set; }
    public string expiry { get; set; }
    public string created_at { get; set; }
}
