using System.Collections.Generic;

namespace AlnoVio.Helpers.Responses.Models;

/// <summary>
/// A wallet id and the cards saved in it.
/// </summary>
public class SuccessCardListData
{
    public string wallet_id { get; set; }
    public List<CardData> card_list { get; set; }
}
