/*
 * Contract for the biller operations: listing categories and billers, reading the wallet balance,
 * validating an account, paying a bill and checking a payment by reference, each returning
 * DPSIBaseResponse.
 */
using AlnoVio.Helpers.Responses;

namespace AlnoVio.Biller
{
    public interface IBillerAPIService
    {
        DPSIBaseResponse GetBillCatogories();
        DPSIBaseResponse GetBillers(string categoryId);
        DPSIBaseResponse GetWalletBalance();
        DPSIBaseResponse ValidateAccount(string billerCode, string accountNumber);
        DPSIBaseResponse BillPayment(string billerCode, string accountNumber, string amount, string reference);
        DPSIBaseResponse CheckPaymentStatus(string reference);
    }
}
