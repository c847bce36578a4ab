namespace AlnoVio.Helpers.Requests;

/// <summary>
/// Requests bill categories for a merchant.
/// </summary>
internal class GetBillCategoriesRequest
{
    public string merchantId { get; set; }
}
