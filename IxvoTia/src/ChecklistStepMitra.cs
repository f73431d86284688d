/*
 * Adds computed properties to each ChecklistStep that decide whether the step is offered, whether
 * it is done, whether it is conversational or skippable, and which setup flag it maps to.
 * isAvailable and isComplete both read the signed-in user from Observers and return false when
 * there is none. The other properties depend only on the step value.
 */
using Acheron;

namespace IxvoTia;

public static class ChecklistStepMitra {
	extension(ChecklistStep step) {
		public string rawValue => step.ToString();

		public bool isAvailable {
			get {
				if (Observers.user.user == null) return false;
				switch (step) {
				case ChecklistStep.outbound:
					return Observers.user.phoneNumber.Length > 0;
				case ChecklistStep.callAnswering:
					// The step is offered when forwarding does not target the assistant's number,
					// or when the user has a non-empty voip_number; a missing user record counts
					// as empty.
					return !Daltalia.forwardsToMitraNumber || (Observers.user.user?.raw.voip_number ?? "").Length > 0;
				case ChecklistStep.email: {
					var user = Observers.user.user?.raw;
					// The email step disappears once the address is verified, and also for
					// accounts created through Apple or Google sign-in.
					if (user?.email_verified_at.HasValue == true) return false;
					var provider = user?.signup_provider;
					if (provider == "apple" || provider == "google") return false;
					return true;
				}
				default:
					return true;
				}
			}
		}

		public bool isComplete {
			get {
				if (Observers.user.user == null) return false;
				switch (step) {
				case ChecklistStep.notifications:
					return Observers.notifications.status == NotificationsObserver.Status.enabled;
				case ChecklistStep.outbound:
					return Observers.user.isOnboardingComplete;
				case ChecklistStep.callAnswering:
					return Observers.userDefaults.isCallForwardingActive;
				case ChecklistStep.introduceDaltalia:
					return Observers.user.intro_recording != null || (Observers.user.user?.raw.setup?.introduce ?? false);
				case ChecklistStep.pronunciation:
					return Observers.user.user?.raw.setup?.pronunciation ?? false;
				case ChecklistStep.people:
					return Observers.user.user?.raw.setup?.people ?? false;
				case ChecklistStep.connectors:
					return ConnectorAPI.hasConnectedApp;
				// Any step not listed above falls here and is judged by email verification alone.
				default: // .email
					return Observers.user.user?.raw.email_verified_at.HasValue ?? false;
				}
			}
		}

		public bool isConversational {
			get {
				switch (step) {
				case ChecklistStep.pronunciation:
				case ChecklistStep.people:
					return true;
				default:
					return false;
				}
			}
		}

		public bool isSkippable => step == ChecklistStep.introduceDaltalia;

		// The step's key in DaltaliaUser.setup, or null when it has none.
		public string? setupKey {
			get {
				// These strings match the setup fields that isComplete reads for the same three
				// steps.
				switch (step) {
				case ChecklistStep.pronunciation:
					return "pronunciation";
				case ChecklistStep.people:
					return "people";
				case ChecklistStep.introduceDaltalia:
					return "introduce";
				default:
					return null;
				}
			}
		}
	}
}
