using Acheron;

namespace IxvoTia {
public static class ChecklistStepDaltalia {
	extension (ChecklistStep step) {
		public string rawValue { get { return step.ToString(); } }
		public bool isAvailable {
			get {
				// With no signed-in user, no step is available.
				if (Observers.user.user == null) {
					return false;
				}
				switch (step) {
					case ChecklistStep.outbound:
					return (Observers.user.phoneNumber.Length > 0);
					case ChecklistStep.callAnswering:
					// This step is available when calls do not forward to an Daltalia number, or
					// when the user already has a VoIP number.
					return !Daltalia.forwardsToDaltaliaNumber || (Observers.user.user?.raw.voip_number ?? "").Length > 0;
					case ChecklistStep.email: {
					// A step that is complete before the user has acted on it should not be available
					DaltaliaUser raw = Observers.user.user?.raw;
					if (raw != null && raw.email_verified_at != null) {
						return false;
					}
					// The email is already trusted: Apple or Google signed it in
					string signupProvider = raw?.signup_provider;
					if (signupProvider == "apple" || signupProvider == "google") {
						return false;
					}
					return true;
				}
				}
				// Any other step is available whenever a user is signed in.
				return true;
			}
		}
		public bool isComplete {
			get {
				if (Observers.user.user == null) {
					return false;
				}
				switch (step) {
					case ChecklistStep.notifications: return (Observers.notifications.status == NotificationsObserver.Status.enabled);
					case ChecklistStep.outbound: return Observers.user.isOnboardingComplete;
					case ChecklistStep.callAnswering: return Observers.userDefaults.isCallForwardingActive;
					case ChecklistStep.introduceDaltalia: return (Observers.user.intro_recording != null || Observers.user.user?.raw.setup?.introduce == true);
					case ChecklistStep.pronunciation: return (Observers.user.user?.raw.setup?.pronunciation == true);
					case ChecklistStep.people: return (Observers.user.user?.raw.setup?.people == true);
					case ChecklistStep.connectors: return ConnectorAPI.hasConnectedApp;
					// The email step and any step not listed above count as complete once the
					// email is verified.
					default: return (Observers.user.user?.raw.email_verified_at != null);
				}
			}
		}
		public bool isConversational { get { return (step == ChecklistStep.pronunciation || step == ChecklistStep.people); } }
		public bool isSkippable { get { return (step == ChecklistStep.introduceDaltalia); } }
		
		// Only the conversational and intro steps have a setup key; every other step returns null.
		public string setupKey {
			get {
				switch (step) {
					case ChecklistStep.pronunciation: return "pronunciation";
					case ChecklistStep.people: return "people";
					case ChecklistStep.introduceDaltalia: return "introduce";
					default: return null;
				}
			}
		}
	}
}

}
