using System;
using Acheron;

namespace IxvoTia;

/// A home-screen card offering the Mac download. It shows for a few days, rests for a month,
/// then shows again, unless it has been snoozed.
public class DesktopFace : NoticeFace
{
    public static Uri? downloadURL => Config.macDownloadURL;
    const double visit = 3 * 86400;
    const double rest = 30 * 86400;
    const double snooze = 90 * 86400;

    public DesktopFace(Action onDownload) : base("Mac", "Get Daltalia for Mac".localized,
        "Link iMessage and WhatsApp so Daltalia can read and send your messages from any device.".localized,
        "Download for Mac".localized, onDownload) { }

    bool isDue
    {
        get
        {
            // An active snooze always hides the card, whatever the show/rest cycle says.
            if (Observers.userDefaults.desktopCardSnoozedUntil is { } until && until > Date.now) return false;
            if (Observers.userDefaults.desktopCardShownOn is not { } last) return true;
            var age = Date.now.timeIntervalSince(last);
            // The card shows for the first 3 days after desktopCardShownOn, then hides for 30
            // days. From day 33 onward it is due again until that date is updated.
            return age < visit || age >= visit + rest;
        }
    }

    static bool needsDesktop => false;

    public void dismissed() => Observers.userDefaults.desktopCardSnoozedUntil = Date.now + snooze;

    public override CardZone zone => CardZone.desktop;
    public override string identity => "desktop";
    /// <summary>
    /// needsDesktop is always false here, so isRelevant is never true whatever isDue returns.
    /// </summary>
    public override bool isRelevant => needsDesktop && isDue;
}
