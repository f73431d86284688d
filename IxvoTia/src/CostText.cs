using Acheron;
using System;

namespace IxvoTia
{
	/// <summary>
	/// How a cost reads anywhere it appears: the same words and the same number shapes as
	/// posting and the bill, and the same categories and usage kinds, so a row reads like the
	/// line the server puts on the statement.
	/// </summary>
	public static class CostText
	{
		/// <summary>A credit total: a whole count, otherwise a formatted number, then "credits".</summary>
		public static string credits (double value)
		{
			// Whole values use the integer form: 12 gives "12 credits", and 12.5 gives "12.5
			// credits".
			return value == Math.Round (value)
				? StringAcheron.format ("%lld credits".localized, (long)value)
				: StringAcheron.format ("%@ credits".localized, number (value));
		}

		/// <summary>A credit number alone. A positive amount too small to show is "<0.01".</summary>
		public static string number (double value)
		{
			// A positive amount under 0.01 would otherwise round to "0". So 0.004 shows "<0.01",
			// while 1234.567 shows "1,234.57". Zero and negatives are formatted normally.
			return value > 0 && value < 0.01 ? "<" + (0.01).ToString ("#,##0.##", Daltalia.appLocale) : value.ToString ("#,##0.##", Daltalia.appLocale);
		}

		/// <summary>The name of a usage category.</summary>
		public static string category (string key)
		{
			// Any key not listed, null included, reads as "Reading and replying".
			switch (key)
			{
				case "calls":
					return "Phone calls".localized;
				case "calendar":
					return "Calendar".localized;
				case "reminders":
					return "Reminders and alarms".localized;
				case "todos":
					return "To-dos".localized;
				case "memory":
					return "Memory".localized;
				case "contacts":
					return "Contacts".localized;
				case "home":
					return "Home cards".localized;
				case "web":
					return "Web search".localized;
				case "browser":
					return "Web browser".localized;
				case "code":
					return "Running code".localized;
				case "images":
					return "Images".localized;
				case "agents":
					return "Agents".localized;
				case "assistants":
					return "Your other assistants".localized;
				case "history":
					return "Your calls and chats".localized;
				case "account":
					return "Account and settings".localized;
				case "device":
					return "Location and health".localized;
				case "connected":
					return "Connected accounts".localized;
				default:
					return "Reading and replying".localized;
			}
		}

		/// <summary>What one usage point was: a bare store kind, or a kind plus the line of context around it.</summary>
		public static string kind (string kind)
		{
			// Only the text before the first '/' is matched, so "chat:call/…" reads "Call". The
			// kind must not be null, or Split throws.
			switch (kind.Split ('/') [0])
			{
				case "chat:reaction":
					return "Answered a reaction".localized;
				case "chat:background":
					return "Checked in on its own".localized;
				case "chat:scheduled":
					return "Scheduled task".localized;
				case "chat:connectorWake":
					return "Looked at something new".localized;
				case "chat:connectorLearn":
					return "Learned a connected account".localized;
				case "call":
				case "chat:call":
					return "Call".localized;
				default:
					// Any unlisted kind reads as an ordinary reply.
					return "Replied to you".localized;
			}
		}

		/// <summary>What one rule card says.</summary>
		public static string rule (string group)
		{
			// Unlisted groups get the general reply rule.
			switch (group)
			{
				case "calls":
					return "A call costs its minutes at the rate set when it starts, from how much of your context Mitra carries, plus anything Mitra does for you during it.".localized;
				case "connectors":
					return "When something new arrives in a connected account, Mitra reads it and decides whether it needs you. Each look is charged like a reply.".localized;
				case "background":
					return "Mitra checks in on its own when something may need your attention. Each check is charged like a reply, even when it has nothing to tell you.".localized;
				case "scheduled":
					return "A task you scheduled runs like a message you sent, and is charged the same way.".localized;
				case "computer":
					return "The cloud computer is charged for the time it runs for you, and for the model’s work while it does.".localized;
				case "agents":
					return "Coding and research tasks are charged for the model’s work while they run.".localized;
				case "context":
					return "Compacting your context is charged once, for the model’s work summarizing it.".localized;
				default:
					return "Each reply is charged for the work behind it: reading your message and its context, every tool Mitra uses, and writing the answer.".localized;
			}
		}
	}
}
