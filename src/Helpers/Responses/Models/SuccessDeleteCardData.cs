namespace AlnoVio.Helpers.Responses.Models;

/// <summary>
/// Identifies the card that was deleted.
/// </summary>
public class SuccessDeleteCardData
{
    public string card_id { get; set; }
}
