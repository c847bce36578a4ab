/*
 * The bill-payment jobs through BillerAPIService against the gateway stand-in. Every bill paid in
 * the tests is paid here, and the tests of one class run one at a time, so the wallet balance
 * moves only by what the test reading it pays.
 */
using System;
using System.IO;
using System.Linq;
using AlnoVio.Helpers.Responses;
using AlnoVio.Helpers.Responses.Models;
using Xunit;

namespace AlnoVio.Tests;

/// <summary>
/// Runs BillerAPIService calls against the in-process gateway that Gateway starts, and checks both
/// the success data and the error data each failure maps to. Each test builds a fresh service
/// through Gateway.Biller, so tests share only the gateway's state: the wallet balance, the
/// references already used and the gateway.json settings. Within a test the order of calls matters:
/// the balance is read before and after paying, and a reference is paid once before its reuse is
/// tried. Each failure case changes one input (key, base URL, reference) and asserts the status
/// code and the code string.
/// </summary>
public class BillerTests
{
    /// <summary>
    /// Parses the balance string with the invariant culture, so "1250.50" reads the same under any
    /// machine locale. A response holding other data fails the IsType assertion rather than causing
    /// a cast error.
    /// </summary>
    private static decimal Balance(DPSIBaseResponse response) => decimal.Parse(Assert.IsType<SuccessWalletBalanceData>(response.data).balance, System.Globalization.CultureInfo.InvariantCulture);

    [Fact]
    public void CategoriesAreTheGatewaysAndTheCallIsLogged()
    {
        var result = Gateway.Biller().GetBillCatogories();

        Assert.Equal(200, result.statusCode);
        var names = Assert.IsType<SuccessCategoryData>(result.data).categoryData.Select(c => c.category);
        // The expected names come from the biller.categories array in gateway.json, in order, so
        // editing that file changes this expectation without touching the test.
        Assert.Equal(Gateway.Settings["biller"]["categories"].AsArray().Select(c => (string)c["category"]), names);

        // The folder is relative to the working directory; if nothing was ever logged there,
        // GetFiles throws DirectoryNotFoundException instead of failing the assertion.
        var logs = Directory.GetFiles(Path.Combine(Environment.CurrentDirectory, "Logs/DPSI/Bill"));
        // Every file in the folder is searched, so a file holding the marker from any earlier call
        // also satisfies the check.
        Assert.Contains(logs, log => File.ReadAllText(log).Contains("Get Bill Categories - START"));
    }

    [Fact]
    public void BillersAreThoseOfTheCategoryAsked()
    {
        var result = Gateway.Biller().GetBillers("2");

        Assert.Equal(200, result.statusCode);
        var billers = Assert.IsType<SuccessBillerData>(result.data).billerData;
        // Category "2" must hold exactly these two billers, in this order.
        Assert.Equal(new[] { "MOB01", "MOB02" }, billers.Select(b => b.billerCode));
        // Single throws unless the first biller has exactly one validation rule.
        Assert.Equal(1, billers[0].validations.Single().isMobile);
    }

    [Fact]
    public void AccountThatKeepsTheBillersRulesIsValid()
    {
        // The number with a leading plus passes MOB01, while the same digits without it are
        // refused in the refusal test below.
        var result = Gateway.Biller().ValidateAccount("MOB01", "+94770000000");

        Assert.Equal(200, result.statusCode);
        Assert.True(Assert.IsType<SuccessValidateAccountData>(result.data).success);
    }

    [Fact]
    public void BillPaidLowersTheWalletBalanceByItsAmount()
    {
        var biller = Gateway.Biller();
        // The balance is read first so the expected value is relative to whatever earlier payments
        // left in the wallet.
        decimal before = Balance(biller.GetWalletBalance());

        var paid = biller.BillPayment("ELEC01", "0123456789", "1250.50", Gateway.Unique("B"));

        Assert.Equal(200, paid.statusCode);
        Assert.Equal("1250.50", Assert.IsType<SuccessBillPaymentData>(paid.data).amount);
        // This is decimal arithmetic, so a balance of 5000.00 becomes exactly 3749.50, with no
        // floating-point rounding.
        Assert.Equal(before - 1250.50m, Balance(biller.GetWalletBalance()));
    }

    [Fact]
    public void PaidReferenceIsReportedByCheckPaymentStatus()
    {
        var biller = Gateway.Biller();
        string reference = Gateway.Unique("B");
        // The reference is paid before it is looked up, and the paid data is kept to compare
        // transaction ids.
        var paid = Assert.IsType<SuccessBillPaymentData>(biller.BillPayment("WATER01", "ACC-1", "10", reference).data);

        var result = biller.CheckPaymentStatus(reference);

        Assert.Equal(200, result.statusCode);
        var status = Assert.IsType<SuccessCheckPaymentData>(result.data);
        Assert.Equal(reference, status.reference);
        Assert.Equal(paid.transactionId, status.transactionId);
    }

    [Fact]
    public void GatewayRefusalsComeBackAsItsOwnErrorData()
    {
        var biller = Gateway.Biller();
        string reference = Gateway.Unique("B");
        // The first use of the reference must succeed, so the last entry below fails through reuse
        // rather than as an unknown reference.
        Assert.Equal(200, biller.BillPayment("WATER01", "ACC-2", "5", reference).statusCode);

        // Each entry breaks one rule: two malformed ELEC01 account numbers, a MOB01 number without
        // its plus sign, an amount above the wallet balance, and the reference from above used
        // again.
        var refused = new[]
        {
            biller.ValidateAccount("ELEC01", "01234"),
            biller.ValidateAccount("ELEC01", "01234abcde"),
            biller.ValidateAccount("MOB01", "7700000000"),
            biller.BillPayment("WATER01", "ACC-2", "99999999", Gateway.Unique("B")),
            biller.BillPayment("WATER01", "ACC-2", "5", reference)
        };

        foreach (var result in refused)
        {
            Assert.Equal(400, result.statusCode);
            // Gateway refusals carry "400" as their code, unlike the 0x9300, 0x9400 and 0x9500
            // codes asserted in the tests below.
            Assert.Equal("400", Assert.IsType<ErrorData>(result.data).code);
        }
        // Index 3 is the oversized amount and index 4 is the reused reference.
        Assert.Equal("Not enough wallet balance", ((ErrorData)refused[3].data).message);
        Assert.Contains("already used", ((ErrorData)refused[4].data).message);
    }

    [Fact]
    public void UnknownReferenceGivesItsStatusWith0x9300()
    {
        var result = Gateway.Biller().CheckPaymentStatus(Gateway.Unique("NONE"));

        Assert.Equal(404, result.statusCode);
        Assert.Equal("0x9300", Assert.IsType<ErrorData>(result.data).code);
    }

    [Fact]
    public void WrongSecretKeyGives401With0x9400()
    {
        // Only the key is wrong; the merchant and URL are valid, so the 401 comes from the key
        // alone.
        var result = Gateway.Biller(secretKey: "not-the-key").GetWalletBalance();

        Assert.Equal(401, result.statusCode);
        Assert.Equal("0x9400", Assert.IsType<ErrorData>(result.data).code);
    }

    [Fact]
    public void UnreachableGatewayGives500With0x9500()
    {
        // ClosedUrl gives a port with no listener, so the request cannot connect and the service
        // reports 500.
        var result = Gateway.Biller(baseUrl: Gateway.ClosedUrl()).GetBillers("1");

        Assert.Equal(500, result.statusCode);
        Assert.Equal("0x9500", Assert.IsType<ErrorData>(result.data).code);
    }
}
