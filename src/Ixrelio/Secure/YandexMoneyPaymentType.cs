/*
 * Lists three payment methods; the first one is zero and so the default.
 */
namespace Ixrelio.Secure
{
    internal enum YandexMoneyPaymentType
    {
        YandexMoney,
        CreditCard,
        MobileBalance
    }
}
