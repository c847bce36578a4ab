/*
 * Six submerchant kinds whose underlying values run from BILLER = 0 to DEFAULT = 5.
 */
using AlnoVio.Helpers.Responses;
using AlnoVio.Biller;
namespace AlnoVio
{
    public enum Submerchants
    {
        BILLER,
        RENDANO,
        ECHANNELING,
        INSURANCE,
        INSTANT,
        DEFAULT
    }
}
