using Acheron;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Windows.System;

namespace IxvoTia;

// Client-side Stripe billing.
public static class StripeBilling
{
    // The amounts the reload settings offer (credits).
    public static readonly int[] reloadAmounts = { 100, 500, 1000, 5000, 10000 };

    // The text-call settings offer: the hours on the clock and the schedule,
    // and the call minutes left to start one below.
    public static readonly int[] callReloadHours = { 5, 10, 20 };
    public static readonly int[] callReloadBelow = { 15, 30, 60 };

    public class NoCardException : Exception { }

    /// <summary>
    /// A null body means GET; any body, even an empty one, means POST.
    /// </summary>
    private static async Task<object> request(
        string path, Dictionary<string, string> body = null)
        => await request(path, body != null ? StringAcheron.toJSON(body, false) : null);

    // json: a body already built, for callers that need typed fields.
    private static async Task<object> request(
        string path, string json)
    {
        var token = await Firebase.idToken();
        // A missing token and a base address that won't parse both surface as
        // UnauthorizedAccessException.
        if (token == null || !Uri.TryCreate(
                Config.accountServiceURLString + "/billing/" + path,
                UriKind.Absolute, out var url))
            throw new UnauthorizedAccessException("billing needs a signed-in user");

        using var request = new HttpRequestMessage(
            json == null ? HttpMethod.Get : HttpMethod.Post, url);
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        if (json != null)
            request.Content = new StringContent(json, Encoding.UTF8, "application/json");

        // The second argument is the timeout passed to Wrapper.data; HTTP errors come back as
        // Wrapper.HTTPError, which callers match on statusCode.
        var bytes = await new Wrapper(Config.accountServiceURLString).data(request, 30);
        return JSON.parse(Encoding.UTF8.GetString(bytes));
    }

    public static async Task<BillingStatus> status()
        => BillingStatus.from(await request("status") as Dictionary<string, object>
           ?? throw new FormatException("billing/status"));

    public static async Task<Dictionary<string, BillingPrice>> catalog()
    {
        var json = await request("catalog") as Dictionary<string, object>
                   ?? throw new FormatException("billing/catalog");
        var prices = new Dictionary<string, BillingPrice>();
        // Any entry that isn't an object, or that BillingPrice.from turns down, fails the whole
        // catalog instead of being skipped.
        foreach (var (key, value) in json)
            prices[key] = (value is Dictionary<string, object> entry ? BillingPrice.from(entry) : null)
                          ?? throw new FormatException("billing/catalog");
        return prices;
    }

    // Asks the server to reset usage. Returns false when the server refuses
    // it with a conflict.
    public static async Task<bool> useUsageReset()
    {
        try
        {
            // Sent as POST with an empty JSON object.
            await request("usage/reset", new Dictionary<string, string>());
            return true;
        }
        catch (Wrapper.HTTPError ex) when (ex.statusCode == 409)
        {
            return false;
        }
    }

    // Returns the now-current warning state.
    public static async Task<UsageWarningState> dismissUsageWarning(string kind)
        => UsageWarningState.from(
            await request("usage/warning/dismiss", new Dictionary<string, string> { ["kind"] = kind })
            as Dictionary<string, object> ?? throw new FormatException("billing/usage/warning/dismiss"));

    // Turns usage auto-reset on or off. Returns the now-current allowances.
    public static async Task<UsageSummary> setUsageAutoReset(bool enabled)
    {
        // Built by hand so enabled goes out as a JSON boolean; the string dictionary overload
        // would send only strings.
        var json = "{\"enabled\":" + (enabled ? "true" : "false") + "}";
        var response = await request("usage/auto-reset", json) as Dictionary<string, object>
                       ?? throw new FormatException("billing/usage/auto-reset");
        return UsageSummary.from(response.GetValueOrDefault("usage") as Dictionary<string, object>
               ?? throw new FormatException("billing/usage/auto-reset"));
    }

    // Saves the reload settings. Returns the updated allowances and the now-
    // current card. Throws NoCardException when no card is saved, which the
    // server requires first.
    public static async Task<(UsageSummary, SavedCard)> setAutoReload(AutoReload settings)
    {
        Dictionary<string, object> response;
        try
        {
            response = await request("auto-reload", settings.json)
                       as Dictionary<string, object> ?? throw new FormatException("billing/auto-reload");
        }
        catch (Wrapper.HTTPError ex) when (ex.statusCode == 409)
        {
            throw new NoCardException();
        }
        var usage = UsageSummary.from(response.GetValueOrDefault("usage")
                                      as Dictionary<string, object>
                    ?? throw new FormatException("billing/auto-reload"));
        // The card may be absent; SavedCard.from gets null then.
        var card = SavedCard.from(response.GetValueOrDefault("card") as Dictionary<string, object>);
        return (usage, card);
    }

    // The catalog's usageCredits price is what 100 credits cost; without a catalog, 1000 cents
    // in USD.
    private static BillingPrice creditUnitPrice => Observers.appStore.billingPrices?.GetValueOrDefault("usageCredits");

    // A reload or top-up amount (credits) as money in the catalog's currency, at its price of 100
    // credits: at 1000 cents, 500 credits cost $50. Whole amounts show no decimals.
    public static string price(int credits)
    {
        var cents = (creditUnitPrice?.amount ?? 1000) * credits / 100;
        return BillingPrice.formatted((decimal)cents / 100, creditUnitPrice?.currency.ToUpperInvariant() ?? "USD", cents % 100 == 0 ? 0 : 2);
    }

    // The credits an amount adds: the amount itself, in credits.
    public static double creditsAdded(int credits) => credits;

    // One page of a usage folder's rows; a null cursor asks for the first page.
    public static async Task<UsageItemsPage> usageItems(string group, string cursor)
    {
        var path = "usage/items?group=" + Uri.EscapeDataString(group)
                   + (cursor != null ? "&cursor=" + Uri.EscapeDataString(cursor) : "");
        return UsageItemsPage.from(await request(path) as Dictionary<string, object>
                                   ?? throw new FormatException("billing/usage/items"));
    }

    // The chat models an assistant can use, once loaded; null before.
    public static ChatModelList chatModelList { get; private set; }

    // Loads the chat model list. A failure keeps the list loaded before, if any.
    public static async Task loadChatModels()
    {
        try
        {
            chatModelList = ChatModelList.from(await request("chat-models") as Dictionary<string, object>
                                               ?? throw new FormatException("billing/chat-models"));
        }
        catch (Exception e)
        {
            Log.print("StripeBilling: chat models not loaded: " + e.Message);
        }
    }

    // Opens an address in the browser.
    private static async Task browse(string text)
    {
        // Only https addresses on these four hosts open; anything else, including a missing url in
        // the response, throws FormatException before the browser is asked.
        if (text == null || !Uri.TryCreate(text, UriKind.Absolute, out var destination)
            || destination.Scheme != Uri.UriSchemeHttps
            || destination.Host is not ("pay.getmitra.com" or "buy.getmitra.com"
                                        or "checkout.stripe.com" or "billing.stripe.com"))
            throw new FormatException("billing destination");
        if (!await Launcher.LaunchUriAsync(destination))
            throw new HttpRequestException("could not open the browser");
        // Runs only after the browser actually opened, so the store can pick up what the checkout
        // changed.
        Observers.appStore.refreshAfterExternalCheckout();
    }

    // Opens a checkout page in the browser — for the bundles.
    public static async Task open(string plan = null, int? credits = null,
                                  int? usage = null, AutoReload card = null, bool manage = false)
    {
        // Every request carries a new requestId, so two taps make two distinct requests.
        var body = new Dictionary<string, string> { ["requestId"] = StringAcheron.uuid() };
        if (plan != null) body["plan"] = plan;
        // Invariant culture keeps numbers free of locale separators.
        if (credits.HasValue) body["credits"] = credits.Value.ToString(CultureInfo.InvariantCulture);
        if (usage.HasValue) body["usage"] = usage.Value.ToString(CultureInfo.InvariantCulture);
        // A card request goes to the card endpoint and ignores plan, credits, usage and manage.
        if (card != null)
        {
            // Paying for a plan: the card checkout saves the plan's settings
            // with it.
            var json = "{\"requestId\":\"" + body["requestId"] + "\"," +
                       "\"autoReload\":" + card.json + "}";
            var response = await request("card", json) as Dictionary<string, object>
                           ?? throw new FormatException("billing destination");
            await browse(AttributesAcheron.@string(response, "url"));
            return;
        }
        // manage picks the portal over checkout; the same fields are sent either way.
        var response2 = await request(manage ? "portal" : "checkout", body) as Dictionary<string, object>
                        ?? throw new FormatException("billing destination");
        await browse(AttributesAcheron.@string(response2, "url"));
    }
}
