using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Acheron;
using PhoneNumbers;
using Windows.System.UserProfile;

namespace IxvoTia;

/// <summary>
/// The application root: the window and its root shell, the boot, the sync loop, the signed-in
/// identity kept in the user defaults, languages, phone number formatting and the app's art.
/// </summary>
public static class Daltalia
{
    // MARK: - Window and shell

    public static AEWindow? window { get; private set; }

    /// <summary>
    /// The dashboard while it is the window's root; null during onboarding, a force upgrade or
    /// the splash.
    /// </summary>
    public static DaltaliaRootShell? rootShell => window?.rootViewController as DaltaliaRootShell;

    public static DashboardViewController? dashboardController { get; set; }

    public static OnboardingController? onboardingController { get; set; }

    static readonly List<Action> windowWaiters = [];

    /// <summary>
    /// Runs work once the window exists: at once when it does, else when createWindowIfNeeded
    /// takes it.
    /// </summary>
    public static void whenWindowReady(Action work)
    {
        if (window != null)
        {
            work();
            return;
        }
        windowWaiters.Add(work);
    }

    /// <summary>
    /// Takes the application's window the first time and shows the splash in it until the boot
    /// puts onboarding or the dashboard in its place.
    /// </summary>
    public static void createWindowIfNeeded(AEWindow window)
    {
        if (Daltalia.window != null) return;
        Daltalia.window = window;
        Theme.applyUserInterfaceStyle();
        window.rootViewController = new SplashViewController();
        var waiting = windowWaiters.ToList();
        windowWaiters.Clear();
        foreach (var work in waiting) work();
    }

    // MARK: - Boot

    public static readonly DeltaPoller deltaPoller = new();

    static BootPond? boot;

    /// <summary>
    /// Starts the updater and the boot state machine. The boot waits for the window (see the
    /// Start pebble), so launch may run before createWindowIfNeeded.
    /// </summary>
    public static void launch()
    {
        Updater.start();
        startBoot();
    }

    /// <summary>
    /// Boots again from the start, for example after a load failure. Observers are reset first,
    /// which bumps Observers.generation, so work of the earlier boot is dropped when it lands.
    /// The same user stays signed in, so the finished onboarding and the open assistant, which the
    /// reset clears from the user defaults, are kept.
    /// </summary>
    public static void restartBoot()
    {
        var onboarded = isOnboardingComplete;
        var assistantId = currentAssistantId;
        endSession();
        isOnboardingComplete = onboarded;
        currentAssistantId = assistantId;
        startBoot();
    }

    /// <summary>
    /// Local sign-out: the session ends, user-scoped state is cleared and the boot runs again,
    /// which finds no signed-in user and shows onboarding. The observers are reset while the old
    /// user is still signed in, since the reset reads the old user id.
    /// </summary>
    public static void logout()
    {
        endSession();
        Firebase.signOut();
        SharedConstants.clearUserScopedData();
        startBoot();
    }

    static void endSession()
    {
        MitraDelegate.markAppNotReady();
        deltaPoller.stop();
        DaltaliaAPI.resetInitialDataLoadFailed();
        Observers.reset();
        dashboardController = null;
    }

    static void startBoot()
    {
        boot = new BootPond();
        boot.start();
    }

    /// <summary>
    /// Postman handed a message to the AI service; the reply comes back through the delta, so the
    /// poller bursts.
    /// </summary>
    public static void onSent(string assistantId)
    {
        deltaPoller.burst();
    }

    /// <summary>
    /// CallKit reports VoIP calls to the phone's system call interface. A Linux desktop has no
    /// such interface: in-app calls run through VOIPObserver and the live call pane, so there is
    /// nothing to register here.
    /// </summary>
    public static void registerCallKit()
    {
    }

    // MARK: - Identity (kept in the user defaults)

    public static string? userId
    {
        get => Observers.userDefaults.userId;
        set => Observers.userDefaults.userId = value;
    }

    public static string? userName
    {
        get => Observers.userDefaults.userName;
        set
        {
            Observers.userDefaults.userName = value;
            // Shown until the server's user record carries the name.
            Observers.user.updateName(value ?? "");
        }
    }

    public static string? phoneNumber
    {
        get => Observers.userDefaults.phoneNumber;
        set => Observers.userDefaults.phoneNumber = value;
    }

    public static bool isOnboardingComplete
    {
        get => Observers.userDefaults.isOnboardingComplete;
        set => Observers.userDefaults.isOnboardingComplete = value;
    }

    public static string? currentAssistantId
    {
        get => Observers.userDefaults.currentAssistantId;
        set => Observers.userDefaults.currentAssistantId = value;
    }

    public static string? pendingRegistrationTrackingUserId
    {
        get => Observers.userDefaults.pendingRegistrationTrackingUserId;
        set => Observers.userDefaults.pendingRegistrationTrackingUserId = value;
    }

    // MARK: - Call forwarding

    /// <summary>
    /// The region of the user's own number, or null when it does not parse.
    /// </summary>
    static string? phoneRegion
    {
        get
        {
            var number = Observers.user.phoneNumber.Length > 0 ? Observers.user.phoneNumber : phoneNumber ?? "";
            try
            {
                return phoneNumberKit.GetRegionCodeForNumber(phoneNumberKit.Parse(number, RegionInfo.CurrentRegion.TwoLetterISORegionName));
            }
            catch (NumberParseException)
            {
                return null;
            }
        }
    }

    /// <summary>
    /// Calls are forwarded to a Daltalia number (one the service provides) only for US and
    /// Canadian numbers; elsewhere the user forwards to a virtual number of their own that points
    /// at the SIP address.
    /// </summary>
    public static bool forwardsToDaltaliaNumber => phoneRegion is "US" or "CA";

    /// <summary>
    /// The carrier forwarding codes the app knows are those of US and Canadian carriers; anywhere
    /// else the user sets forwarding up in the carrier's own app or settings.
    /// </summary>
    public static bool usesManualCallForwarding => !forwardsToDaltaliaNumber;

    /// <summary>
    /// A note shown where caller ID is set up when the user's number comes from a region where
    /// the service cannot present it; null when there is no restriction.
    /// </summary>
    public static string? callerIdRestrictionNote => phoneRegion is null or "US" or "CA"
        ? null
        : "Your number shows as caller ID on calls to the US and Canada; other calls show a Daltalia number.".localized;

    // MARK: - Languages

    public static CultureInfo appLocale => Localization.locale;

    /// <summary>
    /// The language tag the app's texts are in, e.g. "en" or "pt-BR".
    /// </summary>
    public static string appLanguage => Localization.language;

    /// <summary>
    /// The two-letter code of the first language in the system preferences.
    /// </summary>
    public static string deviceLanguage
    {
        get
        {
            var tag = GlobalizationPreferences.Languages.FirstOrDefault() ?? "en";
            return tag.Split('-', '_')[0].ToLowerInvariant() is { Length: > 0 } language ? language : "en";
        }
    }

    /// <summary>
    /// The language tag dictation listens in, chosen in settings or else the system's.
    /// </summary>
    public static string microphoneLanguage => Observers.userDefaults.microphoneLanguage;

    /// <summary>
    /// The English language names the voice and language pickers offer, with their ISO 639-1 codes.
    /// </summary>
    static readonly Dictionary<string, string> isoByLanguage = new(StringComparer.OrdinalIgnoreCase)
    {
        ["Afrikaans"] = "af", ["Albanian"] = "sq", ["Arabic"] = "ar", ["Azerbaijani"] = "az", ["Basque"] = "eu",
        ["Belarusian"] = "be", ["Bengali"] = "bn", ["Bosnian"] = "bs", ["Bulgarian"] = "bg", ["Catalan"] = "ca",
        ["Chinese"] = "zh", ["Croatian"] = "hr", ["Czech"] = "cs", ["Danish"] = "da", ["Dutch"] = "nl",
        ["English"] = "en", ["Estonian"] = "et", ["Finnish"] = "fi", ["French"] = "fr", ["Galician"] = "gl",
        ["Georgian"] = "ka", ["German"] = "de", ["Greek"] = "el", ["Gujarati"] = "gu", ["Hebrew"] = "he",
        ["Hindi"] = "hi", ["Hungarian"] = "hu", ["Indonesian"] = "id", ["Italian"] = "it", ["Japanese"] = "ja",
        ["Kannada"] = "kn", ["Kazakh"] = "kk", ["Korean"] = "ko", ["Latvian"] = "lv", ["Lithuanian"] = "lt",
        ["Macedonian"] = "mk", ["Malay"] = "ms", ["Malayalam"] = "ml", ["Marathi"] = "mr", ["Norwegian"] = "no",
        ["Persian"] = "fa", ["Polish"] = "pl", ["Portuguese"] = "pt", ["Punjabi"] = "pa", ["Romanian"] = "ro",
        ["Russian"] = "ru", ["Serbian"] = "sr", ["Slovak"] = "sk", ["Slovenian"] = "sl", ["Spanish"] = "es",
        ["Swahili"] = "sw", ["Swedish"] = "sv", ["Tagalog"] = "tl", ["Tamil"] = "ta", ["Telugu"] = "te",
        ["Thai"] = "th", ["Turkish"] = "tr", ["Ukrainian"] = "uk", ["Urdu"] = "ur", ["Vietnamese"] = "vi",
        ["Welsh"] = "cy",
    };

    /// <summary>
    /// The two-letter language of a tag, with the older and regional codes folded into the ones
    /// the table uses ("nb" gives "no", "iw" gives "he", "fil" gives "tl").
    /// </summary>
    static string baseLanguage(string tag) => tag.Trim().Split('-', '_')[0].ToLowerInvariant() switch
    {
        "nb" or "nn" => "no",
        "iw" => "he",
        "in" => "id",
        "fil" => "tl",
        var other => other,
    };

    /// <summary>
    /// "English" gives "en". A value that is already a code gives its language part; anything
    /// else gives "en".
    /// </summary>
    public static string getIsoFromLanguage(string language)
    {
        if (isoByLanguage.TryGetValue(language.Trim(), out var iso)) return iso;
        var code = baseLanguage(language);
        return isoByLanguage.ContainsValue(code) ? code : "en";
    }

    /// <summary>
    /// "en" or "en-US" gives "English"; an empty or unknown code gives "English".
    /// </summary>
    public static string getLanguageFromIso(string iso)
    {
        var code = baseLanguage(iso ?? "");
        return isoByLanguage.FirstOrDefault(pair => pair.Value == code).Key ?? "English";
    }

    /// <summary>
    /// A language's name for showing, from its English name or its code; the input itself when
    /// the system knows no name for it.
    /// </summary>
    public static string localizedLanguageName(string language)
    {
        var text = language?.Trim() ?? "";
        if (text.Length == 0) return text;
        var code = isoByLanguage.TryGetValue(text, out var iso) ? iso : baseLanguage(text);
        try
        {
            var culture = CultureInfo.GetCultureInfo(code);
            // An unknown code still builds a culture whose name is the code itself.
            if (culture.DisplayName.Length == 0 || string.Equals(culture.DisplayName, code, StringComparison.OrdinalIgnoreCase)) return text;
            return appLocale.TextInfo.ToTitleCase(culture.DisplayName);
        }
        catch (CultureNotFoundException)
        {
            return text;
        }
    }

    // MARK: - Phone numbers

    static readonly Lazy<PhoneNumberUtil> lazyPhoneNumberKit = new(PhoneNumberUtil.GetInstance);

    public static PhoneNumberUtil phoneNumberKit => lazyPhoneNumberKit.Value;

    /// <summary>
    /// Formats a number for reading: in the national form when it belongs to the device's region,
    /// else in the international form. Text that is no phone number comes back unchanged.
    /// </summary>
    public static string formatPhoneNumber(string number)
    {
        if (string.IsNullOrWhiteSpace(number)) return number ?? "";
        var region = RegionInfo.CurrentRegion.TwoLetterISORegionName;
        try
        {
            var parsed = phoneNumberKit.Parse(number, region);
            var format = phoneNumberKit.GetRegionCodeForNumber(parsed) == region ? PhoneNumberFormat.NATIONAL : PhoneNumberFormat.INTERNATIONAL;
            return phoneNumberKit.Format(parsed, format);
        }
        catch (NumberParseException)
        {
            return number;
        }
    }

    // MARK: - About

    static string? _version;

    /// <summary>
    /// The version the build was stamped with, without any source revision suffix.
    /// </summary>
    public static string version => _version ??=
        typeof(Daltalia).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion.Split('+')[0]
        ?? typeof(Daltalia).Assembly.GetName().Version?.ToString(3)
        ?? "1.0.0";

    /// <summary>
    /// The blank square shown where the art has no file.
    /// </summary>
    static Image blank(int size) => Image.svg($"<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"{size}\" height=\"{size}\" viewBox=\"0 0 {size} {size}\"/>", false);

    static Image? _appIconImage;
    static Image? _brandLogoImage;

    /// <summary>
    /// The app icon from the bundle's images, or a blank placeholder when the art is missing.
    /// </summary>
    public static Image appIconImage => _appIconImage ??= Image.named("AppIcon") ?? blank(512);

    /// <summary>
    /// The brand logo (a template image tinted by its view), or a blank placeholder when the art is
    /// missing.
    /// </summary>
    public static Image brandLogoImage => _brandLogoImage ??= Image.named("BrandLogo") ?? blank(256).withRenderingMode(true);
}
