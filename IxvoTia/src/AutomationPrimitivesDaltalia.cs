namespace IxvoTia;

using System;
using System.Collections.Generic;
using System.Linq;
using Acheron;
using Windows.Foundation;
using Windows.UI;

// MARK: - OutboundCallingModeDaltalia

/// <summary>Wire- and layout-facing extensions over the codegen <see cref="OutboundCallingMode"/>.</summary>
public static class OutboundCallingModeDaltalia
{
    extension(OutboundCallingMode mode)
    {
        public string rawValue
        {
            get
            {
                return mode.ToString();
            }
        }

        public string title
        {
            get
            {
                return mode switch
                {
                    OutboundCallingMode.never => "Never".localized,
                    OutboundCallingMode.ask => "Ask each time".localized,
                    _ => "Always".localized,
                };
            }
        }
    }

    extension(OutboundCallingMode)
    {
        // A null result means "not recognised". Callers treat it as unset and apply their default.
        public static OutboundCallingMode? from(string rawValue)
        {
            // Matches on the enum member's ToString text, which is also what gets stored. Renaming
            // a member orphans values already saved under the old name. Unknown or empty input
            // returns null.
            return Enum.GetValues<OutboundCallingMode>().Cast<OutboundCallingMode?>().FirstOrDefault(mode => mode!.Value.rawValue == rawValue);
        }

        public static IReadOnlyList<OutboundCallingMode> allCases => Enum.GetValues<OutboundCallingMode>();

        /// <summary>Combined summary for the phone element's own placeholder — outbound mode plus answer mode.</summary>
        public static string phoneSummary
        {
            get
            {
                var outbound = Observers.userDefaults.effectiveOutboundCallingMode;
                var answering = Observers.userDefaults.callAnsweringMode;
                // The answering side here is a raw string read from defaults, not a
                // DesktopAnsweringMode. Any value other than "missed" or "all" counts as off, both
                // here and in the switch below.
                if (outbound == OutboundCallingMode.never && answering == "off")
                {
                    return "Never".localized;
                }
                var outboundTitle = outbound switch
                {
                    OutboundCallingMode.never => "Never make".localized,
                    OutboundCallingMode.ask => "Ask when making".localized,
                    _ => "Always make".localized,
                };
                var answeringTitle = answering switch
                {
                    "missed" => "Answer missed".localized,
                    "all" => "Answer all".localized,
                    _ => "Never answer".localized,
                };
                // The format is localized as a whole so translations can reorder the two halves
                // through the positional %1$@ and %2$@ placeholders.
                return StringAcheron.format("%1$@ & %2$@".localized, outboundTitle, answeringTitle);
            }
        }

        /// <summary>Rounded-square tile behind the phone symbol.</summary>
        public static Image renderPhoneIcon(double size)
        {
            // The last argument is the symbol's scale relative to the tile, here 0.48 of the size.
            // Other tiles use 0.52 and 0.6.
            return PermissionTiles.tile(size, ColorAcheron.rgb(0x33C759), ImageDaltalia.daltalia("phone.fill"), ColorAcheron.white, 0.48);
        }
    }
}

// MARK: - BrowserPermissionModeDaltalia

/// <summary>Wire- and layout-facing extensions over the codegen <see cref="BrowserPermissionMode"/>.</summary>
public static class BrowserPermissionModeDaltalia
{
    extension(BrowserPermissionMode mode)
    {
        public string rawValue
        {
            get
            {
                return mode.ToString();
            }
        }

        public string title
        {
            get
            {
                return mode switch
                {
                    BrowserPermissionMode.never => "Never".localized,
                    BrowserPermissionMode.ask => "Ask each time".localized,
                    _ => "Always".localized,
                };
            }
        }
    }

    extension(BrowserPermissionMode)
    {
        public static BrowserPermissionMode? from(string rawValue)
        {
            return Enum.GetValues<BrowserPermissionMode>().Cast<BrowserPermissionMode?>().FirstOrDefault(mode => mode!.Value.rawValue == rawValue);
        }

        public static IReadOnlyList<BrowserPermissionMode> allCases => Enum.GetValues<BrowserPermissionMode>();
    }
}

// MARK: - BrowserPermissionStepDaltalia

/// <summary>
/// Extensions over the codegen <see cref="BrowserPermissionStep"/> — adds the per-step persistence keys,
/// the defaults-table accessors, and the element's summary/icon surface.
/// </summary>
public static class BrowserPermissionStepDaltalia
{
    extension(BrowserPermissionStep step)
    {
        // MARK: Wire + Layout

        public string rawValue
        {
            // These strings double as user-defaults keys. Changing one makes previously stored
            // choices unreachable, and those steps revert to defaultMode.
            get
            {
                return step switch
                {
                    BrowserPermissionStep.browsing => "browser_browsing_mode",
                    BrowserPermissionStep.signIn => "browser_sign_in_mode",
                    _ => "browser_paying_mode",
                };
            }
        }

        public string title
        {
            get
            {
                return step switch
                {
                    BrowserPermissionStep.browsing => "Browsing".localized,
                    BrowserPermissionStep.signIn => "Signing in".localized,
                    _ => "Paying".localized,
                };
            }
        }

        public BrowserPermissionMode defaultMode
        {
            get
            {
                // Every browser step starts at never until the user stores a choice.
                return BrowserPermissionMode.never;
            }
        }

        // MARK: User defaults accessors

        /// <summary>The raw stored explicit value, or null when this device has never stored one.</summary>
        public BrowserPermissionMode? mode
        {
            get
            {
                // A missing key reads as "", which no mode matches, so the getter yields null
                // rather than throwing.
                return BrowserPermissionModeDaltalia.from(UserDefaults.standard.@string(step.rawValue) ?? "");
            }
            set
            {
                // Setting null stores null under the key, which callers treat as unset, so
                // effectiveMode returns to the default.
                UserDefaults.standard.@set(value?.rawValue, step.rawValue);
            }
        }

        /// <summary>Effective mode — stored value, or the shared default when none has been stored.</summary>
        public BrowserPermissionMode effectiveMode
        {
            get
            {
                return step.mode ?? step.defaultMode;
            }
        }
    }

    extension(BrowserPermissionStep)
    {
        public static BrowserPermissionStep? from(string rawValue)
        {
            // The match is against the defaults key, such as "browser_sign_in_mode", not against
            // the enum member's name.
            return Enum.GetValues<BrowserPermissionStep>().Cast<BrowserPermissionStep?>().FirstOrDefault(step => step!.Value.rawValue == rawValue);
        }

        public static IReadOnlyList<BrowserPermissionStep> allCases => Enum.GetValues<BrowserPermissionStep>();

        // MARK: Summary

        /// <summary>
        /// Element summary — each step's effective mode coalesced into a single value.
        /// <see cref="BrowserPermissionMode.always"/> means the step proceeds without asking;
        /// <see cref="BrowserPermissionMode.ask"/> means the step asks first.
        /// </summary>
        public static string summary
        {
            get
            {
                var steps = BrowserPermissionStep.allCases;
                // Checked first so the all-off state reads "Never" instead of an empty ask or
                // always list.
                if (steps.All(step => step.effectiveMode == BrowserPermissionMode.never))
                {
                    return "Never".localized;
                }
                var asking = string.Join(",", steps.Where(step => step.effectiveMode == BrowserPermissionMode.ask));
                // Each case name is the enum member's ToString in allCases order, joined by
                // commas. Example: browsing=ask, signIn=never, paying=ask gives "browsing,paying".
                // Renaming or reordering enum members silently sends combinations to the default
                // branch.
                switch (asking)
                {
                    case "browsing": return "Ask before browsing".localized;
                    case "signIn": return "Ask before signing in".localized;
                    case "paying": return "Ask before paying".localized;
                    case "browsing,signIn": return "Ask before browsing & signing in".localized;
                    case "browsing,paying": return "Ask before browsing & paying".localized;
                    case "signIn,paying": return "Ask before signing in & paying".localized;
                    // With nobody asking and not all never, at least one step is always. Fall
                    // through to the always breakdown.
                    case "": break;
                    // Three asking steps fall here. Any ask outranks always, so a mix of ask and
                    // always reports only the asking side.
                    default: return "Ask each time".localized;
                }

                // Reached only when no step asks. Steps left out of this join are never, so
                // "browsing" alone means the other two are off.
                switch (string.Join(",", steps.Where(step => step.effectiveMode == BrowserPermissionMode.always)))
                {
                    case "browsing": return "Always browsing".localized;
                    case "signIn": return "Always signing in".localized;
                    case "paying": return "Always paying".localized;
                    case "browsing,signIn": return "Always browsing & signing in".localized;
                    case "browsing,paying": return "Always browsing & paying".localized;
                    case "signIn,paying": return "Always signing in & paying".localized;
                    // Covers all three steps being always. An empty join cannot reach here,
                    // because the all-never case already returned.
                    default: return "Always".localized;
                }
            }
        }

        /// <summary>Rounded-square tile behind the browser symbol (a flat blue).</summary>
        public static Image renderIcon(double size)
        {
            return PermissionTiles.tile(size, ColorAcheron.rgb(0x127AF5), ImageDaltalia.daltalia("safari"), ColorAcheron.white, 0.52);
        }
    }
}

// MARK: - DaltaliaLinkStepDaltalia

/// <summary>Extensions over the codegen <see cref="DaltaliaLinkStep"/> carrying defaults wire keys and mode plumbing for the panel and layout.</summary>
public static class DaltaliaLinkStepDaltalia
{
    extension(DaltaliaLinkStep step)
    {
        // MARK: Wire + Layout

        public string rawValue
        {
            get
            {
                // Stored as user-defaults keys, so these strings must stay stable for saved
                // choices to be read back.
                return step switch
                {
                    DaltaliaLinkStep.sending => "daltalia_messaging_mode",
                    _ => "daltalia_inbound_mode",
                };
            }
        }

        public string title
        {
            get
            {
                return step switch
                {
                    DaltaliaLinkStep.sending => "Allow messages from my Daltalia".localized,
                    _ => "Allow messages to my Daltalia".localized,
                };
            }
        }

        /// <summary>Default when no explicit value is stored — the send step asks, the receive step NEVER.</summary>
        public BrowserPermissionMode defaultMode
        {
            get
            {
                // Sending starts at ask and receiving at never. The summary below reflects these
                // defaults when nothing is stored.
                return step switch
                {
                    DaltaliaLinkStep.sending => BrowserPermissionMode.ask,
                    _ => BrowserPermissionMode.never,
                };
            }
        }

        public BrowserPermissionMode? mode
        {
            get
            {
                return BrowserPermissionModeDaltalia.from(UserDefaults.standard.@string(step.rawValue) ?? "");
            }
            set
            {
                UserDefaults.standard.@set(value?.rawValue, step.rawValue);
            }
        }

        /// <summary>Active mode for this step.</summary>
        public BrowserPermissionMode effectiveMode
        {
            get
            {
                return step.mode ?? step.defaultMode;
            }
        }
    }

    extension(DaltaliaLinkStep)
    {
        public static DaltaliaLinkStep? from(string rawValue)
        {
            // The match is against the defaults key, such as "daltalia_messaging_mode", not against
            // the enum member's name.
            return Enum.GetValues<DaltaliaLinkStep>().Cast<DaltaliaLinkStep?>().FirstOrDefault(step => step!.Value.rawValue == rawValue);
        }

        public static IReadOnlyList<DaltaliaLinkStep> allCases => Enum.GetValues<DaltaliaLinkStep>();

        /// <summary>Combined summary string, e.g. "Always sends & Asks before answering" or "Always".</summary>
        public static string summary
        {
            get
            {
                var send = DaltaliaLinkStep.sending.effectiveMode;
                var receiving = DaltaliaLinkStep.receiving.effectiveMode;
                // Covers all nine combinations of the two effective modes. In the always branch
                // the default arm stands for receiving = ask.
                return send switch
                {
                    BrowserPermissionMode.never => receiving switch
                    {
                        BrowserPermissionMode.never => "Off".localized,
                        BrowserPermissionMode.ask => "Asks before answering".localized,
                        _ => "Always answers".localized,
                    },
                    BrowserPermissionMode.ask => receiving switch
                    {
                        BrowserPermissionMode.never => "Asks before sending".localized,
                        BrowserPermissionMode.ask => "Asks before sending and answering".localized,
                        _ => "Asks before sending & Always answers".localized,
                    },
                    _ => receiving switch
                    {
                        BrowserPermissionMode.never => "Always sends".localized,
                        BrowserPermissionMode.always => "Always".localized,
                        _ => "Always sends & Asks before answering".localized,
                    },
                };
            }
        }

        /// <summary>Rounded-square tile behind the Daltalia-to-Daltalia symbol.</summary>
        public static Image renderIcon(double size)
        {
            return PermissionTiles.tile(size, ColorAcheron.rgb(0x735CED), Image.named("DaltaliaToDaltalia"), ColorAcheron.white, 0.6);
        }
    }
}

// MARK: - DesktopAnsweringModeDaltalia

/// <summary>Wire- and layout-facing extensions over the codegen <see cref="DesktopAnsweringMode"/>.</summary>
public static class DesktopAnsweringModeDaltalia
{
    extension(DesktopAnsweringMode mode)
    {
        public string rawValue
        {
            get
            {
                return mode.ToString();
            }
        }

        public string title
        {
            get
            {
                return mode switch
                {
                    DesktopAnsweringMode.never => "Never".localized,
                    DesktopAnsweringMode.missed => "Missed calls only".localized,
                    _ => "Always".localized,
                };
            }
        }
    }

    extension(DesktopAnsweringMode)
    {
        public static DesktopAnsweringMode? from(string rawValue)
        {
            return Enum.GetValues<DesktopAnsweringMode>().Cast<DesktopAnsweringMode?>().FirstOrDefault(mode => mode!.Value.rawValue == rawValue);
        }

        public static IReadOnlyList<DesktopAnsweringMode> allCases => Enum.GetValues<DesktopAnsweringMode>();
    }
}

// MARK: - DesktopCallApp

/// <summary>
/// Extensions over the codegen <see cref="DesktopCallApp"/> — the per-app calling/answering wire keys,
/// the stored modes, the element summary and the Settings tile.
/// </summary>
public static class DesktopCallAppDaltalia
{
    extension(DesktopCallApp app)
    {
        // MARK: Wire + Layout

        public string rawValue
        {
            get
            {
                // Only one value exists, so every DesktopCallApp maps to the same key prefix.
                // Adding an enum member would share its keys until this is changed.
                return "whatsapp";
            }
        }

        public string title
        {
            get
            {
                return "WhatsApp Calls".localized;
            }
        }

        public ConnectorSurface carrier
        {
            get
            {
                return ConnectorSurface.whatsapp;
            }
        }

        // MARK: Per-app user-defaults accessors

        /// <summary>Defaults key for this app's calling mode.</summary>
        public string callingKey
        {
            get
            {
                // For example, "whatsapp" becomes "whatsapp_calling_mode". The synced permissions
                // dictionary in adopt is looked up with the same key.
                return app.rawValue + "_calling_mode";
            }
        }

        /// <summary>Defaults key for this app's answering mode.</summary>
        public string answeringKey
        {
            get
            {
                return app.rawValue + "_answering_mode";
            }
        }

        /// <summary>The raw stored explicit calling mode — null when unset.</summary>
        public OutboundCallingMode? callingMode
        {
            get
            {
                return OutboundCallingModeDaltalia.from(UserDefaults.standard.@string(app.callingKey) ?? "");
            }
            set
            {
                UserDefaults.standard.@set(value?.rawValue, app.callingKey);
            }
        }

        /// <summary>The raw stored explicit answering mode — null when unset.</summary>
        public DesktopAnsweringMode? answeringMode
        {
            get
            {
                return DesktopAnsweringModeDaltalia.from(UserDefaults.standard.@string(app.answeringKey) ?? "");
            }
            set
            {
                UserDefaults.standard.@set(value?.rawValue, app.answeringKey);
            }
        }

        /// <summary>Effective calling mode — stored value, or the <see cref="OutboundCallingMode.ask"/> default when unset.</summary>
        public OutboundCallingMode effectiveCallingMode
        {
            get
            {
                // An app that has never stored a choice is treated as ask for outbound calls.
                return app.callingMode ?? OutboundCallingMode.ask;
            }
        }

        /// <summary>Effective answering mode — stored value, or <see cref="DesktopAnsweringMode.never"/> default when unset.</summary>
        public DesktopAnsweringMode effectiveAnsweringMode
        {
            get
            {
                return app.answeringMode ?? DesktopAnsweringMode.never;
            }
        }

        /// <summary>
        /// Adopt the synced permissions snapshot into local defaults over this app's
        /// calling/answering keys; a missing entry clears the stored mode.
        /// </summary>
        public void adopt(Dictionary<string, object> permissions)
        {
            // The setters are extension properties on a value receiver, so the assignments go
            // through a local copy. Each setter writes user defaults keyed by the app, so nothing
            // is lost.
            var app1 = app;
            // A key that is missing, non-string or unrecognised parses to null. Assigning null
            // then removes the stored value, so the effective mode falls back to its default
            // instead of keeping a stale local choice.
            var calling = OutboundCallingModeDaltalia.from(permissions.GetValueOrDefault(app.callingKey) as string ?? "");
            app1.callingMode = calling;

            var answering = DesktopAnsweringModeDaltalia.from(permissions.GetValueOrDefault(app.answeringKey) as string ?? "");
            app1.answeringMode = answering;
        }

        /// <summary>The element summary — both stored modes combined ("Never make & Never answer", "Ask when making & Answer all").</summary>
        public string summary
        {
            get
            {
                var outbound = app.effectiveCallingMode;
                var answering = app.effectiveAnsweringMode;
                // Both off collapses to a single "Never" instead of "Never make & Never answer".
                if (outbound == OutboundCallingMode.never && answering == DesktopAnsweringMode.never)
                {
                    return "Never".localized;
                }

                var outboundTitle = outbound switch
                {
                    OutboundCallingMode.never => "Never make".localized,
                    OutboundCallingMode.ask => "Ask when making".localized,
                    _ => "Always make".localized,
                };

                var answeringTitle = answering switch
                {
                    DesktopAnsweringMode.never => "Never answer".localized,
                    DesktopAnsweringMode.missed => "Answer missed".localized,
                    _ => "Answer all".localized,
                };

                return StringAcheron.format("%1$@ & %2$@".localized, outboundTitle, answeringTitle);
            }
        }

        // MARK: Icon

        /// <summary>Rounded-square tile clipped from the app's logo asset.</summary>
        public Image renderIcon(double size)
        {
            return ImageRenderer.render(new Size(size, size), context =>
            {
                var rect = new Rect(0.0, 0.0, size, size);
                var logo = Image.named(ConnectorProvider.whatsapp.logoAssetName);
                // With no logo asset, the tile renders as an empty transparent square rather than
                // failing.
                if (logo != null)
                {
                    // The corner radius is 0.22 of the side. For example, a 40-point tile gets an
                    // 8.8-point radius.
                    ImageContextTint.clip(context, rect, size * 0.22, () => context.draw(logo, rect, 1.0));
                }
                return;
            });
        }
    }

    extension(DesktopCallApp)
    {
        public static DesktopCallApp? from(string rawValue)
        {
            // This must accept exactly the string rawValue produces. Any other input, including an
            // empty string, gives null.
            if (rawValue != "whatsapp")
            {
                return null;
            }
            return DesktopCallApp.whatsApp;
        }

        // Returns every enum member, even though rawValue and from handle only "whatsapp".
        public static IReadOnlyList<DesktopCallApp> allCases => Enum.GetValues<DesktopCallApp>();
    }
}
