namespace AlnoVio.Helpers.Responses;

/// <summary>
/// Refund reply: status, type, payment category, and the refund's id and description.
/// </summary>
internal class RefundPaymentResponse
{
    public int status { get; set; }
    public string type { get; set; }
    public string paymentCategory { get; set; }
    public Data data { get; set; }

    public class Data
    {
        /// <summary>
        /// This id is an int, while voidTrnId in the void reply is a string.
        /// </summary>
        public int refundTrnId { get; set; }
        public string description { get; set; }
    }
}
