/*
 * Turns the usage-warning JSON map into a UsageWarning, and wraps it in a UsageWarningState with
 * the separate chat-out flag. A map with no kind gives no warning. The level decides whether text
 * says credits are out or shows the formatted credit count.
 */
using System;
using System.Collections.Generic;
using Acheron;


// The out-of-credits warning, fetched from $u/{account}/usage-warning: left
// nil, nothing shows. $u/warning.ts.
namespace IxvoTia
	{
		public record UsageWarning(string kind, string level, double? percentLeft, string resetsAt, int? resets, int? minutesLeft, double? creditsLeft = null) {
			public System.Boolean isChat => kind == "chat";
			public System.Boolean isOut => level == "out";
			public System.String text {
				get {
					if (!isOut) {
						// A null creditsLeft formats as 0; 1234.5 becomes "1,234.5" with the app
						// locale's separators.
						return "%@ credits left.".localized.format(creditsLeft.GetValueOrDefault().ToString("#,##0.##", Daltalia.appLocale));
					}
					return "You’re out of credits.".localized;
				}
			}

			public static UsageWarning from(Dictionary<string, object> atts) {
				var kind = atts?.@string("kind");
				if (kind == null) {
					return null;
				}
				// A missing level becomes "low", so isOut is false and text shows the credits-left
				// form.
				var level = atts.@string("level") ?? "low";
				var percentLeft = atts.@double("percentLeft");
				var resetsAt = atts.@string("resetsAt");
				// These doubles are cast to int below, which truncates: 2.9 resets becomes 2.
				var resets = atts.@double("resets");
				var minutesLeft = atts.@double("minutesLeft");
				return new UsageWarning(
					kind,
					level,
					percentLeft,
					resetsAt,
					resets: resets == null ? null : (int)resets.Value,
					minutesLeft: minutesLeft == null ? null : (int)minutesLeft.Value,
					creditsLeft: atts.@double("creditsLeft")
				);
			}
		}

		// Warning state: the chat's out flag travels apart from the warning.
		public record UsageWarningState(UsageWarning warning, bool chatOut) {
			public static UsageWarningState from(Dictionary<string, object> json) {
				// A missing or non-map "warning" passes null, and from returns null for it.
				var warning = UsageWarning.@from(json.GetValueOrDefault("warning") as Dictionary<string, object>);
				// Only a boolean true counts; an absent or non-boolean value gives false.
				return new UsageWarningState(warning, json.GetValueOrDefault("chatOut") is true);
			}
		}
	}
