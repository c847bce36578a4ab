/*
 * Billers in a category, each with a code, a name, an image and input validation rules.
 */
using System.Collections.Generic;

namespace AlnoVio.Helpers.Responses.Models
{
    public class SuccessBillerData
    {
        public List<BillerDatum> billerData { get; set; }

        public class BillerDatum
        {
            public string billerCode { get; set; }
            public string billerName { get; set; }
            public string providerImage { get; set; }
            public List<Validation> validations { get; set; }
        }

        /// <summary>
        /// Length bounds for the account input; isNum and isMobile are ints rather than booleans.
        /// </summary>
        public class Validation
        {
            public int minLength { get; set; }
            public int maxLength { get; set; }
            public int isNum { get; set; }
            public int isMobile { get; set; }
            /// <summary>
            /// The fee is kept as a string.
            /// </summary>
            public string convenienceFee { get; set; }
        }
    }
}
