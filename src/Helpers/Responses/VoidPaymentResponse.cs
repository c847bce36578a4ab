namespace AlnoVio.Helpers.Responses;

/// <summary>
/// Void reply with the same envelope as a refund, whose data carries the void transaction id and
/// description.
/// </summary>
internal class VoidPaymentResponse
{
    public int status { get; set; }
    public string type { get; set; }
    public string paymentCategory { get; set; }
    public Data data { get; set; }

    public class Data
    {
        public string voidTrnId { get; set; }
        public string description { get; set; }
    }
}
