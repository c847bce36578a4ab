/*
 * Models the gateway's reply after a card is saved to a wallet: a numeric status, the wallet id,
 * the saved card with its expiry split into year and month, the transaction that went with it and
 * any promotion applied. The nested classes share names with those in other response models but
 * are separate types, so instances cannot be assigned across models.
 */
namespace AlnoVio.IPG.Models
{
    public class AddCardServerResponse
    {
        /// <summary>
        /// This status is numeric, while card.status and transaction.status are strings.
        /// </summary>
        public int status { get; set; }
        public string walletId { get; set; }
        public Card card { get; set; }
        public Transaction transaction { get; set; }
        public Promotion promotion { get; set; }

        public class Card
        {
            public int id { get; set; }
            public string number { get; set; }
            public string brand { get; set; }
            public string type { get; set; }
            public string issuer { get; set; }
            public Expiry expiry { get; set; }
            /// <summary>
            /// The wallet id appears on both the reply and the card, so either can be read.
            /// </summary>
            public string walletId { get; set; }
            public string status { get; set; }
        }

        public class Expiry
        {
            public string year { get; set; }
            public string month { get; set; }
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
            public string id { get; set; }
            public string status { get; set; }
            public string amount { get; set; }
            public string currency { get; set; }
            public string channel { get; set; }
            public string dateTime { get; set; }
            public string message { get; set; }
            public string description { get; set; }
            public string promotion_amount { get; set; }
        }
    }
}
