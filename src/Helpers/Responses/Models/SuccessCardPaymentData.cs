namespace AlnoVio.Helpers.Responses.Models
{
    /// <summary>
    /// Result of a saved-card payment: transaction details, the card number and any promotion.
    /// </summary>
    public class SuccessCardPaymentData
    {
        public Transaction transaction { get; set; }
        public Card card { get; set; }
        public Promotion promotion { get; set; }

        /// <summary>
        /// The card carries only its number.
        /// </summary>
        public class Card
        {
            public string number { get; set; }
        }

        public class Promotion
        {
            public bool apply { get; set; }
            public string name { get; set; }
            public string percentage { get; set; }
            public string start_date { get; set; }
            public string end_date { get; set; }
            public string pay_type { get; set; }
            public string currency { get; set; }
            public string bank_name { get; set; }
            public string card_type { get; set; }
        }

        public class Transaction
        {
            public string status { get; set; }
            public string message { get; set; }
            public string id { get; set; }
            public string description { get; set; }
            public string channel { get; set; }
            public string dateTime { get; set; }
            /// <summary>
            /// The amount is a double here, while promotion_amount and the amounts in other models
            /// are strings, so totals cross types when compared.
            /// </summary>
            public double amount { get; set; }
            public string promotion_amount { get; set; }
        }

    }
}
