/*
 * Holds the merchant ID, API base address and signing key that BillerAPIService reads on every
 * call.
 */
namespace AlnoVio.Biller
{
    public class BillerConfiguration
    {
        public string MerchantID { get; set; }
        public string BillerAPI { get; set; }
        public string SecretKey { get; set; }
        public BillerConfiguration()
        {
        }
    }
}
