using System;
using System.Threading.Tasks;
using Acheron;

namespace IxvoTia
{
		// Drives the warning ribbon: refresh from $u/{account}/usage-warning,
	// dismiss one a person closed so later ones can still surface.
	// $u/warning.ts, .../dismiss-warning.
	public class UsageWarningObserver {
		private bool fetching;
		public readonly Published<UsageWarning> warningFlow = new Published<UsageWarning>(null);
		public UsageWarning warning {
			get {
				return warningFlow.value;
			}
			private set {
				warningFlow.value = value;
			}
		}
		public bool chatOut { get; private set; }
		private DateTime fetchedAt = DateTime.MinValue;
		public async void refresh(double within = 0.0) {
			// Skips while a fetch is in flight, or while the last success is under `within`
			// seconds old. The default 0 only guards against overlap. Failures leave fetchedAt
			// alone, so they don't delay retries.
			if (fetching || (DateTime.UtcNow - fetchedAt).TotalSeconds < within) {
				return;
			}
			fetching = true;
			try {
				apply(await DaltaliaAPI.fetchUsageWarning());
			} catch (Exception) {
			}
			fetching = false;
		}

		// Asks for the truth before the chat says it's out: the observer
		// rarely holds the chat warning, and the ribbon mustn't mask it.
		public async Task<bool> confirmChatOut() {
			try {
				apply(await DaltaliaAPI.fetchUsageWarning());
			} catch (Exception) {
				// A failed check never reports out.
				return false;
			}
			return chatOut;
		}

		public void markChatOut() {
			chatOut = true;
		}

		private void apply(UsageWarningState state) {
			// Every kind is kept: the ribbon shows chat and calls warnings alike.
			warning = state.warning;
			chatOut = state.chatOut;
			fetchedAt = DateTime.UtcNow;
		}

		public async void dismiss() {
			UsageWarning closing = warning;
			if (closing == null) {
				return;
			}
			// Hidden at once and put back if the dismissal fails; otherwise the server's reply
			// replaces it.
			warning = null;
			try {
				apply(await StripeBilling.dismissUsageWarning(closing.kind));
			} catch (Exception) {
				warning = closing;
			}
		}
	}
}
