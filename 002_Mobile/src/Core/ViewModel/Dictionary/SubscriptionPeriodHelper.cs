/*
 * Turns a month count into a localized period title: 1 gives Month, 12 gives Year, and any other
 * count, such as 6, gives "/ 6" followed by the Months text.
 */
using static Mobile.Tools.Localized;

namespace Mobile.Core.ViewModel.Dictionary
{
    public static class SubscriptionPeriodHelper
    {
        public static string GetPeriodTitle(int periodInMonth)
        {
            switch (periodInMonth)
            {
                case 1:
                    return Profile.Subscription.Month;
                case 12:
                    return Profile.Subscription.Year;
                default:
                    return $"/ {periodInMonth} {Profile.Subscription.Months}";
            }
        }
    }
}
