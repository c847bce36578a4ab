/*
 * Holds the gateway's reply to a 3-D Secure card payment as plain settable properties, with nested
 * Customer, Transaction and Promotion objects. Property names are spelled exactly as the reply's
 * keys, so binding by name fills them without attributes.
 */
namespace AlnoVio.IPG.Models
{
    public class _3DSPaymentServerResponse
    {
        public string channel { get; set; }
        public string type { get; set; }
        public string order_id { get; set; }
        public string transaction_id { get; set; }
        public string status { get; set; }
        /// <summary>
        /// This is an int here, while the other card models carry card identifiers as strings, so
        /// values must be converted when passed between them.
        /// </summary>
        public int card_id { get; set; }
        public string description { get; set; }
        public string card_mask { get; set; }
        public Customer customer { get; set; }
        public Transaction transaction { get; set; }
        public Promotion promotion { get; set; }

        public class Customer
        {
            public string name { get; set; }
            /// <summary>
            /// Typed object so that a string, a number or a null in the reply all bind without
            /// failing.
            /// </summary>
            public object email { get; set; }
            public object mobile { get; set; }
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
            public string type { get; set; }
        }

        public class Transaction
        {
            public string id { get; set; }
            public string status { get; set; }
            public string description { get; set; }
            public string message { get; set; }
            /// <summary>
            /// Amounts stay strings, keeping the gateway's text exactly as sent.
            /// </summary>
            public string amount { get; set; }
            public string currency { get; set; }
            public string promotion_amount { get; set; }
        }
    }
}
