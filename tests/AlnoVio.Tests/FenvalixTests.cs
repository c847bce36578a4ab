/*
 * The FENVALIX jobs through CEFTAPIService against the gateway stand-in.
 */
using AlnoVio.Helpers.Responses.Models;
using Xunit;

namespace AlnoVio.Tests;

/// <summary>
/// Runs CEFTAPIService logins, transfers and status lookups against the in-process gateway, using
/// the regular and instant user pairs that Gateway.Fenvalix reads from gateway.json. Each transfer
/// gets its own Gateway.Unique reference and is then looked up with one login or the other, where
/// true selects the instant pair. A wrong password, which overrides both pairs, and an unreachable
/// URL show how a failed login surfaces in each kind of call.
/// </summary>
public class FenvalixTests
{
    [Fact]
    public void LoginGivesATokenForEitherPairAndNoneForAWrongPassword()
    {
        // Here false logs in with the regular pair and true with the instant pair.
        var regular = Gateway.Fenvalix().FENVALIXLogin(false);
        var instant = Gateway.Fenvalix().FENVALIXLogin(true);

        Assert.True(regular.success);
        Assert.True(instant.success);
        Assert.NotEmpty(regular.accessToken);
        // The two pairs get different tokens, which shows each login used its own credentials.
        Assert.NotEqual(regular.accessToken, instant.accessToken);
        // The override sets the password of both pairs, so neither pair logs in with its
        // configured password.
        Assert.False(Gateway.Fenvalix(password: "wrong").FENVALIXLogin(false).success);
    }

    [Fact]
    public void TransferIsFoundByStatusWithTheRegularLoginOnly()
    {
        var fenvalix = Gateway.Fenvalix();
        string reference = Gateway.Unique("FT");

        var sent = fenvalix.FundTransfer("ann@example.test", "Ann Lee", "7010", "1002003004", "250.00", reference);

        Assert.Equal(200, sent.statusCode);
        var transfer = Assert.IsType<SuccessFundTransferData>(sent.data);
        var found = fenvalix.TransactionStatus(reference, false);
        Assert.Equal(200, found.statusCode);
        // The status id is not a string, so it is converted before comparing it with the
        // transfer's string id.
        Assert.Equal(transfer.transactionId, Assert.IsType<SuccessTransactionStatusData>(found.data).transactionId.ToString());

        // Not the instant user's transfer: the gateway's own error is passed through.
        var notFound = fenvalix.TransactionStatus(reference, true);
        // Both the status and the code read 404, following the gateway's convention of using the
        // HTTP status as the code.
        Assert.Equal(404, notFound.statusCode);
        Assert.Equal("404", Assert.IsType<ErrorData>(notFound.data).code);
    }

    [Fact]
    public void InstantTransferIsFoundByStatusWithTheInstantLogin()
    {
        var fenvalix = Gateway.Fenvalix();
        string reference = Gateway.Unique("IFT");

        // The reference sent here is then looked up with the instant login (true).
        var sent = fenvalix.InstantFundTransfer("ann@example.test", "Ann Lee", "7010", "1002003004", "30", reference);

        Assert.Equal(200, sent.statusCode);
        var found = fenvalix.TransactionStatus(reference, true);
        Assert.Equal(200, found.statusCode);
        Assert.Equal(Assert.IsType<SuccessFundTransferData>(sent.data).transactionId, ((SuccessTransactionStatusData)found.data).transactionId.ToString());
    }

    [Fact]
    public void DuplicateReferenceIsTheGatewaysOwnRefusal()
    {
        var fenvalix = Gateway.Fenvalix();
        string reference = Gateway.Unique("FT");
        // The first send must succeed so that the second refusal comes from the reuse alone.
        Assert.Equal(200, fenvalix.FundTransfer("a@example.test", "A", "7010", "1002003004", "1", reference).statusCode);

        var again = fenvalix.FundTransfer("a@example.test", "A", "7010", "1002003004", "1", reference);

        Assert.Equal(400, again.statusCode);
        Assert.Contains("already used", Assert.IsType<ErrorData>(again.data).message);
    }

    [Fact]
    public void RefusedLoginGives400ForTransfersAnd422ForStatus()
    {
        // Both pairs get the wrong password, so every call below fails at the login step.
        var fenvalix = Gateway.Fenvalix(password: "wrong");

        var transfer = fenvalix.InstantFundTransfer("a@example.test", "A", "7010", "1002003004", "1", Gateway.Unique("FT"));
        var status = fenvalix.TransactionStatus("any", false);

        // The same failed login is reported differently: a transfer gives 400 with 0x9400, and a
        // status lookup gives 422 with 0x9422.
        Assert.Equal(400, transfer.statusCode);
        Assert.Equal("0x9400", Assert.IsType<ErrorData>(transfer.data).code);
        Assert.Equal(422, status.statusCode);
        Assert.Equal("0x9422", Assert.IsType<ErrorData>(status.data).code);
    }

    [Fact]
    public void UnreachableGatewayFailsTheLogin()
    {
        var login = Gateway.Fenvalix(baseUrl: Gateway.ClosedUrl()).FENVALIXLogin(false);

        Assert.False(login.success);
        // A failed login leaves the token null, not an empty string.
        Assert.Null(login.accessToken);
    }
}
