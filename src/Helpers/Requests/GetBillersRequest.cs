namespace AlnoVio.Helpers.Requests;

/// <summary>
/// Requests the billers within one category.
/// </summary>
internal class GetBillersRequest
{
    public string merchantId { get; set; }
    public string categoryId { get; set; }
}
