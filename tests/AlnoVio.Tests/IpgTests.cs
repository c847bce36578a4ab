/*
 * The IPG jobs through SELNEVIKService against the gateway stand-in. Cards are saved as a
 * customer saves them: the add-card payload posted with the card to the stand-in's card page.
 */
using System;
using System.Linq;
using AlnoVio.Helpers.Responses;
using AlnoVio.Helpers.Responses.Models;
using AlnoVio.IPG.Models;
using Xunit;

namespace AlnoVio.Tests;

/// <summary>
/// Runs SELNEVIKService card, payment and 3-D Secure session calls against the in-process gateway.
/// Each test saves its own cards under a fresh email through Gateway.AddCard and works with the
/// wallet and card ids returned, so no test sees another test's cards. The payment theory runs once
/// for each Submerchants value: it pays two orders, checks status, refunds one order and voids the
/// other. The other tests cover refusals, an unknown order, a wrong main key and the wallet check
/// on session requests.
/// </summary>
public class IpgTests
{
    [Fact]
    public void CardSavedThroughTheCardPageIsListed()
    {
        var ipg = Gateway.Ipg();
        // A number other than AddCard's default, so the mask and brand asserted below come from
        // this card.
        var saved = Gateway.AddCard(ipg, Gateway.Unique("list") + "@example.test", "5500000000000004");

        var result = ipg.GetCardList(saved.walletId);

        Assert.Equal(200, result.statusCode);
        // Single fails if the new wallet holds any card other than this one.
        var card = Assert.IsType<SuccessCardListData>(result.data).card_list.Single();
        Assert.Equal(saved.card.id.ToString(), card.card_id);
        // The first six and last four digits are kept: 5500000000000004 becomes 550000******0004.
        Assert.Equal("550000******0004", card.mask);
        Assert.Equal("MASTERCARD", card.brand);
    }

    [Fact]
    public void DeletedCardIsGoneFromTheList()
    {
        var ipg = Gateway.Ipg();
        var saved = Gateway.AddCard(ipg, Gateway.Unique("delete") + "@example.test");

        // Deletion takes only the card id; the wallet is used just to check the list afterwards.
        var result = ipg.DeleteCard(saved.card.id.ToString());

        Assert.Equal(200, result.statusCode);
        Assert.Equal(saved.card.id.ToString(), Assert.IsType<SuccessDeleteCardData>(result.data).card_id);
        // The list call must still succeed and return an empty list; the cast throws if it returns
        // error data.
        Assert.Empty(((SuccessCardListData)ipg.GetCardList(saved.walletId).data).card_list);
    }

    /// <summary>
    /// Each value has its own branch in the payment, status, void and refund calls.
    /// </summary>
    [Theory]
    [InlineData(Submerchants.BILLER)]
    [InlineData(Submerchants.RENDANO)]
    [InlineData(Submerchants.ECHANNELING)]
    [InlineData(Submerchants.INSURANCE)]
    [InlineData(Submerchants.INSTANT)]
    [InlineData(Submerchants.DEFAULT)]
    public void PaymentIsFoundRefundedAndVoidedThroughItsSubmerchant(Submerchants submerchant)
    {
        var ipg = Gateway.Ipg();
        var saved = Gateway.AddCard(ipg, Gateway.Unique("pay") + "@example.test");
        // Separate orders, because one payment is refunded and the other voided.
        string refundOrder = Gateway.Unique("O"), voidOrder = Gateway.Unique("O");
        // The local function captures ipg, saved and submerchant, so both payments use the same
        // card and sub-merchant.
        SuccessCardPaymentData Pay(string order)
        {
            var paid = ipg.DoCardPayment(new InitialCardPaymentData { cardID = saved.card.id.ToString(), walletID = saved.walletId, sequenceNo = order, currency = "USD", amount = "80.00", submerchant = submerchant });
            Assert.Equal(200, paid.statusCode);
            return Assert.IsType<SuccessCardPaymentData>(paid.data);
        }
        var toRefund = Pay(refundOrder);
        var toVoid = Pay(voidOrder);
        // The amount sent as the string "80.00" comes back as the number 80.0.
        Assert.Equal(80.0, toRefund.transaction.amount);

        var status = ipg.CheckPaymentStatus(refundOrder, submerchant);
        Assert.Equal(200, status.statusCode);
        // Status is looked up by the order's sequence number, and the result is linked to the
        // payment by transaction id.
        Assert.Equal(toRefund.transaction.id, Assert.IsType<SuccessCheckPaymentData>(status.data).transactionId.ToString());

        // A partial refund of 30.00 out of 80.00 leaves 50.00, which is why the status later reads
        // PARTIALLY_REFUNDED.
        var refund = ipg.RefundPayment(toRefund.transaction.id, "30.00", "part", submerchant);
        var voided = ipg.VoidPayment(toVoid.transaction.id, "cancelled", submerchant);

        Assert.Equal(200, refund.statusCode);
        // The refund is a transaction of its own, with an id different from the payment's.
        Assert.NotEqual(toRefund.transaction.id, Assert.IsType<SuccessVoidRefundData>(refund.data).transactionId);
        Assert.Equal(200, voided.statusCode);
        Assert.NotEmpty(Assert.IsType<SuccessVoidRefundData>(voided.data).transactionId);
        // Statuses are read after both the refund and the void, so each reflects the operation
        // applied to its order.
        Assert.Equal("PARTIALLY_REFUNDED", ((SuccessCheckPaymentData)ipg.CheckPaymentStatus(refundOrder, submerchant).data).transactionStatus);
        Assert.Equal("VOIDED", ((SuccessCheckPaymentData)ipg.CheckPaymentStatus(voidOrder, submerchant).data).transactionStatus);
    }

    [Fact]
    public void RefundBeyondWhatIsLeftAndVoidAfterRefundAreRefused()
    {
        var ipg = Gateway.Ipg();
        var saved = Gateway.AddCard(ipg, Gateway.Unique("refuse") + "@example.test");
        var paid = (SuccessCardPaymentData)ipg.DoCardPayment(new InitialCardPaymentData { cardID = saved.card.id.ToString(), walletID = saved.walletId, sequenceNo = Gateway.Unique("O"), currency = "USD", amount = "50", submerchant = Submerchants.BILLER }).data;
        // Refunds 40 of the 50, which leaves 10.00.
        Assert.Equal(200, ipg.RefundPayment(paid.transaction.id, "40", "first", Submerchants.BILLER).statusCode);

        // 10.01 is one cent more than the 10.00 left, and a void is tried on a payment that
        // already has a refund.
        var refused = new[]
        {
            ipg.RefundPayment(paid.transaction.id, "10.01", "beyond", Submerchants.BILLER),
            ipg.VoidPayment(paid.transaction.id, "after refund", Submerchants.BILLER)
        };

        foreach (var result in refused)
        {
            Assert.Equal(400, result.statusCode);
            Assert.Equal("400", Assert.IsType<ErrorData>(result.data).code);
        }
    }

    [Fact]
    public void UnknownOrderGivesItsStatusWith0x9300()
    {
        // A Unique id with the NONE prefix was never used as an order.
        var result = Gateway.Ipg().CheckPaymentStatus(Gateway.Unique("NONE"), Submerchants.RENDANO);

        Assert.Equal(404, result.statusCode);
        Assert.Equal("0x9300", Assert.IsType<ErrorData>(result.data).code);
    }

    [Fact]
    public void WrongSecretKeyGives401With0x9400()
    {
        // Sixty-four hex characters, just not the gateway's key, so the 401 comes from the key's
        // value.
        var result = Gateway.Ipg(mainKey: new string('a', 64)).GetCardList("W1");

        Assert.Equal(401, result.statusCode);
        Assert.Equal("0x9400", Assert.IsType<ErrorData>(result.data).code);
    }

    /// <summary>
    /// Fixed session fields with the given wallet and card; trace_no is new for each call and
    /// becomes the order id in the link.
    /// </summary>
    private static InitialGet3DSPaymentPayloadData ThreeDS(string walletId, string cardId) => new()
    {
        tranId = 7, tranType = "TICKET", uid = "U7", amount = "75.00", trace_no = Gateway.Unique("T"),
        currency = "USD", wallet_id = walletId, card_id = cardId, cvv = "123"
    };

    [Fact]
    public void SessionTokenIsIssuedForTheOrder()
    {
        var ipg = Gateway.Ipg();
        var saved = Gateway.AddCard(ipg, Gateway.Unique("3ds") + "@example.test");
        var data = ThreeDS(saved.walletId, saved.card.id.ToString());

        var result = ipg.Get3DSSession(data);

        Assert.Equal(200, result.statusCode);
        var session = Assert.IsType<Get3DSSessionSuccessResponse>(result.data);
        // The token must be exactly 32 lowercase hex characters; it appears again in the link
        // checked next.
        Assert.Matches("^[0-9a-f]{32}$", session.token);
        // The link ends with the token path followed by the trace number as order_id.
        Assert.EndsWith(String.Concat("/ipg/3ds/", session.token, "?order_id=", data.trace_no), session.link);
        Assert.Equal("SENT", session.sms_status);
    }

    [Fact]
    public void SessionForACardNotInTheWalletGives422()
    {
        var ipg = Gateway.Ipg();
        var saved = Gateway.AddCard(ipg, Gateway.Unique("3ds") + "@example.test");
        // A second customer's card, so the card id exists but belongs to a different wallet than
        // the one sent.
        var other = Gateway.AddCard(ipg, Gateway.Unique("3ds") + "@example.test");

        var result = ipg.Get3DSSession(ThreeDS(saved.walletId, other.card.id.ToString()));

        Assert.Equal(422, result.statusCode);
    }
}
