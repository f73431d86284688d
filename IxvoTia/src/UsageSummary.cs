using System;
using System.Collections.Generic;
using System.Linq;
using Acheron;


		// The account's usage right now: how much of the plan's credits are left,
		// whether the plan covers the current model, whether the plan resets
		// weekly (and when), and whether it's a free trial. $u/billing/usage.
		namespace IxvoTia
	{
		
		public class UsageSummary {
			// Latest known summary, for the warning overlays. Set by any view
			// that fetches usage, so the warnings never query a second time.
			public static UsageSummary latest;
			public double percentLeft { get; init; }
			public bool allowed { get; init; }
			public int credits { get; init; }
			public int resets { get; init; }
			public bool? resetUsable { get; init; }
			/// <summary>
			/// A reset must be on hand. The server's resetUsable decides when it is sent; when it
			/// is absent, a trial account can't use one.
			/// </summary>
			public bool canUseReset => resets > 0 && (resetUsable ?? !trial);
			public bool autoReset { get; init; }
			public bool autoReload { get; init; }
			public const int defaultAutoReloadCredits = 500;
			public int autoReloadCredits { get; init; } = defaultAutoReloadCredits;
			public string reloadFailure { get; init; }
			public int? reloadBelowStored { get; init; }
			/// <summary>
			/// A stored threshold wins; otherwise it is a tenth of the reload amount, rounded up:
			/// 500 credits gives 50, 25 gives 3.
			/// </summary>
			public int reloadBelow => reloadBelowStored ?? (int)Math.Ceiling(autoReloadCredits / 10d);
			public bool callReload { get; init; }
			public const int defaultCallReloadHours = 5;
			public int callReloadHours { get; init; } = defaultCallReloadHours;
			public const int defaultCallReloadBelow = 30;
			public int callReloadBelow { get; init; } = defaultCallReloadBelow;
			// The arguments packed for the purchase card's Turn On.
			public bool autoReloadOn => autoReload;
			public AutoReload autoReloadSettings {
				get {
					// Always an enabled, non-critical setup built from the current values, even
					// while autoReload is off.
					return new AutoReload(chat: true, calls: false, credits: autoReloadCredits, below: reloadBelow, hours: callReloadHours, callBelow: callReloadBelow, monthlyCents: reloadMonthlyCents);
				}
			}
			/// <summary>
			/// This 50 equals what reloadBelow derives from the default 500 credits.
			/// </summary>
			public static readonly AutoReload defaultAutoReload = new AutoReload(chat: true, calls: false, credits: defaultAutoReloadCredits, below: 50, hours: defaultCallReloadHours, callBelow: defaultCallReloadBelow, monthlyCents: null);
			public bool trial { get; init; }
			public string resetsAt { get; init; }
			public List<UsageShare> breakdown { get; init; }
			// The manage card's readouts: what's left of what they paid for,
			// and what Auto Reload spends a month at most. $u/billing/+page.ts.
			public CreditBalance balance { get; init; }
			public int? reloadMonthlyCents { get; init; }
			public PlanGrants grants { get; init; }
			public Acheron.Date? resetDate {
				get {
					string s = resetsAt;
					if (s == null) {
						return null;
					}
					return Acheron.Date.fromISOFormatted(s);
				}
			}

			public static UsageSummary from(Dictionary<string, object> atts) {
				// A missing breakdown stays null rather than becoming an empty list.
				List<Dictionary<string, object>> l = atts.maps("breakdown");
				// Absent fields fall back to false, zero or the named defaults. Numbers arrive as
				// doubles and the int casts drop the fraction, so 12.9 credits reads as 12. A
				// missing reloadBelow stays null so the derived threshold applies. Breakdown
				// entries that UsageShare.from returns null for are dropped.
				return new UsageSummary {
					percentLeft = atts.@double("percentLeft") ?? 0.0,
					allowed = atts.@bool("allowed") ?? false,
					credits = (int)(atts.@double("credits") ?? 0.0),
					resets = (int)(atts.@double("resets") ?? 0.0),
					resetUsable = atts.@bool("resetUsable"),
					autoReset = atts.@bool("autoReset") ?? false,
					autoReload = atts.@bool("autoReload") ?? false,
					autoReloadCredits = (int)(atts.@double("autoReloadCredits") ?? defaultAutoReloadCredits),
					reloadFailure = atts.@string("reloadFailure"),
					reloadBelowStored = (int?)atts.@double("reloadBelow"),
					reloadMonthlyCents = (int?)atts.@double("reloadMonthlyCents"),
					callReload = atts.@bool("callReload") ?? false,
					callReloadHours = (int)(atts.@double("callReloadHours") ?? defaultCallReloadHours),
					callReloadBelow = (int)(atts.@double("callReloadBelow") ?? defaultCallReloadBelow),
					trial = atts.@bool("trial") ?? false,
					resetsAt = atts.@string("resetsAt"),
					breakdown = l == null ? null : (from e in l.Select((Dictionary<string, object> p) => UsageShare.@from(p)).OfType<UsageShare>()
						select e).ToList(),
					balance = CreditBalance.@from((Dictionary<string, object>)atts.map("balance")),
					grants = PlanGrants.@from((Dictionary<string, object>)atts.map("grants"))
				};
			}
		}
	}
