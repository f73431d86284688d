/*
 * Holds a regular price and an optional first-month price; the first-month price is displayed when
 * present, with a renewal line quoting the regular price.
 */
using Acheron;

namespace IxvoTia;

public sealed class SubscriptionPrice
{
    public readonly string regular;
    public readonly string? firstMonth;

    public SubscriptionPrice(string regular, string? firstMonth)
    {
        this.regular = regular;
        this.firstMonth = firstMonth;
    }

    public string displayed => firstMonth ?? regular;

    public string renewal => firstMonth != null ? StringAcheron.format("Then %@/month".localized, regular) : null;
}
