using AlnoVio.IPG;
namespace AlnoVio.IPG
{
    /// <summary>
    /// Container that holds IPG configuration URLs and secret keys
    /// </summary>
    public class SELNEVIKConfiguration
    {
        /// <summary>
        /// primary URL of the AlnoVio IPG API
        /// </summary>
        public string IPGAPI { get; set; }
        /// <summary>
        /// IPG merchant identifier which is unique and needs to be provided with each IPG request
        /// </summary>
        public string IPGMerchantID { get; set; }
        /// <summary>
        /// IPG merchant secret key which is utilized in combination with merchant id during hash generation
        /// </summary>
        public string IPGMerchantSecretKey { get; set; }
        /// <summary>
        /// URL which IPG will call the backend and provide the payment response, before customer redirect
        /// </summary>
        public string CallbackURL { get; set; }
        /// <summary>
        /// URL that IPG will redirect customer back upon completion or failure of the payment.
        /// </summary>
        public string ReturnURL { get; set; }
        /// <summary>
        /// (Only for merchants that support secure3d payments) URL which IPG will call the backend and provide the 3DS response.
        /// </summary>
        public string CallbackURL3DS { get; set; }
        /// <summary>
        /// Payment merchant identifier which is unique and needs to be provided when calling the DPPaymentRequest method with payment mode bill
        /// </summary>
        public string IPGBillerMerchantID { get; set; }
        /// <summary>
        /// Payment merchant secret key which is utilized in combination with merchant id during hash generation.
        /// </summary>
        public string IPGBillerSecretKey { get; set; }
        /// <summary>
        /// Ticketless train merchant identifier which is unique and needs to be provided when calling the DPPaymentRequest method with product type ticketless train
        /// </summary>
        public string IPGRendanoMerchantID { get; set; }
        /// <summary>
        /// Ticketless train merchant secret key which is utilized in combination with merchant id during hash generation
        /// </summary>
        public string IPGRendanoSecretKey { get; set; }
        /// <summary>
        /// E-channelling merchant identifier which is unique and needs to be provided when calling the DPPaymentRequest method with IPG process type A
        /// </summary>
        public string IPGEchannellingMerchantID { get; set; }
        /// <summary>
        /// E-channelling merchant secret key which is utilized in combination with merchant id during hash generation
        /// </summary>
        public string IPGEchannellingSecretKey { get; set; }
        /// <summary>
        /// Insurance merchant identifier which is unique and needs to be provided when calling the DPPaymentRequest method with product type insurance
        /// </summary>
        public string IPGInsuranceMerchantID { get; set; }
        /// <summary>
        /// Insurance merchant secret key which is utilized in combination with merchant id during hash generation
        /// </summary>
        public string IPGInsuranceSecretKey { get; set; }
        /// <summary>
        /// Mobile wallet related merchant identifier which is unique and needs to be provided when calling the DPPaymentRequest method with merchant order ID prefix applicable to relevant mobile wallet.
        /// </summary>
        public string IPGInstantMerchantID { get; set; }
        /// <summary>
        /// Mobile wallet related merchant secret key which is utilized in combination with merchant id during hash generation
        /// </summary>
        public string IPGInstantSecretKey { get; set; }
    }
}
