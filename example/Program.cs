/*
 * Runs every job of the library once against the gateway stand-in (stubs/Gateway), whose base URL
 * is the first argument, and prints each result's statusCode and data. The merchants, keys and
 * users are those of the stand-in's gateway.json. The references are fixed, so a second run sees
 * them refused as already used.
 */
using System;
using System.Net.Http;
using System.Text;
using AlnoVio;
using AlnoVio.Biller;
using AlnoVio.FENVALIX;
using AlnoVio.Helpers;
using AlnoVio.Helpers.Responses;
using AlnoVio.Helpers.Responses.Models;
using AlnoVio.IPG;
using AlnoVio.IPG.Models;
using Newtonsoft.Json;

// Each call relies on state left by earlier ones, so the order matters: the status check reads
// BILL-0001 paid just before it, the card page yields the wallet and card that every later card
// call uses, the refund and the void take transaction ids from the two card payments, and the card
// is deleted only after the 3DS calls that need it. With no argument the base URL falls back to a
// fixed local one.
string gateway = args.Length > 0 ? args[0] : "http://127.0.0.1:5080";

void Show(string job, object result)
{
    Console.WriteLine(String.Concat(job, ": ", JsonConvert.SerializeObject(result)));
}

IBillerAPIService biller = new BillerAPIService(new BillerConfiguration
{
    BillerAPI = gateway + "/biller",
    MerchantID = "BILLMERCH01",
    SecretKey = "2702a5c018cce4e0cb3a6c75399117b3"
});

Show("Bill categories", biller.GetBillCatogories());
Show("Billers of category 1", biller.GetBillers("1"));
Show("Validate account", biller.ValidateAccount("ELEC01", "0123456789"));
Show("Bill payment", biller.BillPayment("ELEC01", "0123456789", "1500.00", "BILL-0001"));
Show("Bill payment status", biller.CheckPaymentStatus("BILL-0001"));
Show("Wallet balance", biller.GetWalletBalance());

var fenvalix = new CEFTAPIService(new FENVALIXConfiguration
{
    FENVALIXApi = gateway + "/fenvalix",
    FENVALIXUsername = "ceft-user",
    FENVALIXPassword = "ceft-pass-1",
    InstantFENVALIXUsername = "ceft-instant",
    InstantFENVALIXPassword = "ceft-pass-2"
});

Show("Login", fenvalix.FENVALIXLogin(false).success);
Show("Fund transfer", fenvalix.FundTransfer("ann@example.test", "Ann Lee", "7010", "1002003004", "2500.00", "FT-0001"));
Show("Instant fund transfer", fenvalix.InstantFundTransfer("ann@example.test", "Ann Lee", "7010", "1002003004", "300.00", "IFT-0001"));
Show("Transfer status", fenvalix.TransactionStatus("FT-0001", false));
Show("Instant transfer status", fenvalix.TransactionStatus("IFT-0001", true));

const string mainKey = "32504c3255cf2a6a71a15486a09f0888b3cebae9ea4f1f2709053e02bd1c4fa2";
var ipg = new SELNEVIKService(new SELNEVIKConfiguration
{
    IPGAPI = gateway + "/ipg",
    IPGMerchantID = "IPGMAIN01",
    IPGMerchantSecretKey = mainKey,
    CallbackURL3DS = "http://127.0.0.1/3ds-callback",
    ReturnURL = "http://127.0.0.1/return",
    IPGBillerMerchantID = "IPGBILL01",
    IPGBillerSecretKey = "9fbf7040deb7768ed8a101ea56f88a9d",
    IPGRendanoMerchantID = "IPGREND01",
    IPGRendanoSecretKey = "008ecb2ec84694f1eed791c047f09cfb",
    IPGEchannellingMerchantID = "IPGECH01",
    IPGEchannellingSecretKey = "c4cc3a9d651911595eec06ff337205b8",
    IPGInsuranceMerchantID = "IPGINS01",
    IPGInsuranceSecretKey = "bbaf2e74374f245e177219384ea4794e",
    IPGInstantMerchantID = "IPGINST01",
    IPGInstantSecretKey = "0dbe45b38352845d737c8f5ecd1ac6af"
});

DPSIBaseResponse addCard = ipg.GetAddCardPayload(new InitialAddCardData
{
    callback_url = "http://127.0.0.1/card-added", first_name = "Ann", last_name = "Lee",
    email = "ann@example.test", phone = "0770000000", sequence_no = "CARD-0001"
});
Show("Add-card payload", addCard);

// The customer's browser would post the payload and the card to the gateway's card page.
var payload = (SuccessCardGenerationData)addCard.data;
string page;
using (var client = new HttpClient())
{
    string form = JsonConvert.SerializeObject(new { payload = payload.base64EncodedPayload, payload.signature, number = "4111111111111111", expiry = "12/30" });
    // Blocking on Result keeps the top-level program in order; the reply body is the card page's
    // own JSON, not a library response.
    page = client.PostAsync(gateway + "/ipg/card-page", new StringContent(form, Encoding.UTF8, "application/json")).Result.Content.ReadAsStringAsync().Result;
}
// The walletId and card.id in this reply feed every later card call.
var saved = JsonConvert.DeserializeObject<AddCardServerResponse>(page);
Show("Card page", saved);

string cardId = saved.card.id.ToString();
Show("Card list", ipg.GetCardList(saved.walletId));

DPSIBaseResponse Pay(Submerchants submerchant, string order) => ipg.DoCardPayment(new InitialCardPaymentData
{
    cardID = cardId, walletID = saved.walletId, sequenceNo = order, currency = "USD", amount = "100.00", submerchant = submerchant
});

DPSIBaseResponse billPay = Pay(Submerchants.BILLER, "ORDER-0001");
DPSIBaseResponse rendanoPay = Pay(Submerchants.RENDANO, "ORDER-0002");
Show("Card payment (BILLER)", billPay);
Show("Card payment (RENDANO)", rendanoPay);
Show("Card payment status", ipg.CheckPaymentStatus("ORDER-0001", Submerchants.BILLER));
// Refunding 40.00 of 100.00 leaves 60.00 for a later refund; when the payment did not succeed, the
// ?. passes a null transaction id.
Show("Refund part", ipg.RefundPayment((billPay.data as SuccessCardPaymentData)?.transaction.id, "40.00", "part refund", Submerchants.BILLER));
Show("Void", ipg.VoidPayment((rendanoPay.data as SuccessCardPaymentData)?.transaction.id, "cancelled", Submerchants.RENDANO));

var threeDS = new InitialGet3DSPaymentPayloadData
{
    tranId = 1, tranType = "TICKET", uid = "U1", amount = "75.00", trace_no = "3DS-0001",
    currency = "USD", wallet_id = saved.walletId, card_id = cardId, cvv = "123"
};
Show("3DS payload", ipg.Get3DSPaymentPayload(threeDS));
Show("3DS session", ipg.Get3DSSession(threeDS));
// The card is deleted last because the 3DS session above needs it still in the wallet.
Show("Delete card", ipg.DeleteCard(cardId));

// The fixed inputs let the printed hash be checked against any HMAC-SHA256 tool.
Show("HMAC of \"text\" under \"key\"", Utils.Get_HMACSHA256_Hash("text", "key"));
// Encrypting and then decrypting under the same main key should print 123 again.
Show("CVV round trip", Utils.DecryptStringAESCBC(mainKey, Utils.Encrypt(mainKey, "123")));
