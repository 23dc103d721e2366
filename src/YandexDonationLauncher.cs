using System;
using Ixrelio.Secure;
using Jaldenex;

/// <summary>
/// Opens the YooMoney (Yandex.Money) payment form for a donation in the browser, with the chosen
/// payment type and sum filled in. The payment itself happens on that page; nothing here learns
/// its outcome or records anything as paid.
/// </summary>
internal static class YandexDonationLauncher
{
    private const string QuickPayUrl = "https://yoomoney.ru/quickpay/confirm.xml";

    /// <summary>
    /// The project's wallet number is not among the sources; it goes here.
    /// </summary>
    private const string Receiver = "";

    /// <summary>
    /// The label (the signed-in user's ID when there is one) comes back with the payment notice, so
    /// the project can tell who donated.
    /// </summary>
    public static void Donate(YandexMoneyPaymentType type, int sum, object label)
    {
        Try.StartProcess(BuildUrl(type, sum, label));
    }

    private static string BuildUrl(YandexMoneyPaymentType type, int sum, object label)
    {
        return QuickPayUrl
               + "?receiver=" + Uri.EscapeDataString(Receiver)
               + "&quickpay-form=donate"
               + "&targets=" + Uri.EscapeDataString("Ixrelio")
               + "&paymentType=" + PaymentTypeCode(type)
               + "&sum=" + sum
               + (label != null ? "&label=" + Uri.EscapeDataString(label.ToString()) : "");
    }

    /// <summary>The form's codes: PC a YooMoney wallet, AC a bank card, MC a phone balance.</summary>
    private static string PaymentTypeCode(YandexMoneyPaymentType type)
    {
        switch (type)
        {
            case YandexMoneyPaymentType.CreditCard:
                return "AC";
            case YandexMoneyPaymentType.MobileBalance:
                return "MC";
            default:
                return "PC";
        }
    }
}
