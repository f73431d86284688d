/*
 * Drives a multi-screen onboarding flow. Users sign in by phone code or through an external
 * provider, then go through an email step, name capture, server-side account creation, assistant
 * naming, saving the assigned number, notifications, outbound caller verification, plan choice and
 * an acquisition question. One controller owns every step's screen and all shared account state;
 * screens call back into its tap handlers, which run server calls and then push or pop the next
 * screen with a cross-dissolve that also records the step. Each recorded step writes a JSON
 * snapshot to user defaults so a restarted app can resume, and preview mode replaces the network
 * work with short timed fakes. Call teardown when the flow is discarded so observers, polls and
 * screens stop.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Acheron;
using Microsoft.UI.Xaml;

namespace IxvoTia
{
	/// <summary>
	/// Holds one long-lived instance of each onboarding screen. Each is created up front with
	/// isKept set and gets its controller back-reference in the constructor, so returning to a step
	/// reuses the same screen object along with whatever it already shows.
	/// </summary>
	public class OnboardingController
	{
        // MARK: - Shared State

        public string fullName = "";
        /// <summary>
        /// E.164 number, set once the phone step parses the input; provider users who never typed
        /// one get it from the account status. Resend, account creation and caller verification all
        /// read it.
        /// </summary>
        public string phoneNumber = "";
		/// <summary>
		/// Either empty or a normalized code the server accepted. When it is empty,
		/// callCreateAgents falls back to a pending code stored in user defaults.
		/// </summary>
		public string referralCode = "";
		/// <summary>
		/// Backing field for the plan screen; it stays null until planChoiceVC is first read, which
		/// is why teardown filters nulls.
		/// </summary>
		private OnboardingPlanViewController _planChoiceVC;
		/// <summary>
		/// Built on first read and cached. Its completion is wired to onPlanChosen and isPreview is
		/// copied at build time, so preview mode has to be set before anything reads this property
		/// (pushPlanStep or viewController("planChoice")).
		/// </summary>
		public OnboardingPlanViewController planChoiceVC
		{
			get
			{
				if (_planChoiceVC != null)
				{
					return _planChoiceVC;
				}
				_planChoiceVC = new OnboardingPlanViewController { isKept = true };
				_planChoiceVC.controller.onComplete = onPlanChosen;
				_planChoiceVC.controller.isPreview = isPreview;
				return _planChoiceVC;
			}
		}

		// Switches the shared wave video to the themed clip, or to the override's "Mac" variant.
		public void updateSharedWaveVideoIfNeeded(string @override = null)
		{
			// With an override, the name is the override plus "Mac": passing "WaveHybrid" gives
			// "WaveHybridMac", which equals the starting name, so nothing reloads. Without an
			// override, the theme's clip name is used.
			string name = (@override != null ? @override + "Mac" : Theme.videoName);
			// Skipping an unchanged name avoids restarting the clip already playing on the single
			// shared view.
			if (name == currentWaveVideoName)
			{
				return;
			}
			currentWaveVideoName = name;
			sharedWaveView.loadVideo(name);
		}


		// Whether the new account uses a forwarding number; persisted in user defaults.
		public bool usesForwardingNumber
		{
			// Kept in user defaults rather than in a field, so the value outlives this controller;
			// completeAccountCreation sets it and saveState copies it into the snapshot.
			get
			{
				return Observers.userDefaults.usesForwardingNumber;
			}
			set
			{
				Observers.userDefaults.usesForwardingNumber = value;
			}
		}

        // MARK: - View Controllers (created up-front and kept)

        public readonly NotificationsO3ViewController o3VCNotifications = new NotificationsO3ViewController { isKept = true };
        /// <summary>
        /// Each of these screens is created once and kept; the constructor sets every one's
        /// controller before any of them can be shown.
        /// </summary>
        public readonly OutboundO3ViewController o3VCOutbound = new OutboundO3ViewController { isKept = true };
        public readonly CallerCodeO3ViewController o3VCCallerCode = new CallerCodeO3ViewController { isKept = true };
        public readonly O1ViewController o1VC = new O1ViewController { isKept = true };
        public readonly PhoneNumberO2ViewController o2VCPhoneNumber = new PhoneNumberO2ViewController { isKept = true };
        public readonly ValidateO2ViewController o2VCValidate = new ValidateO2ViewController { isKept = true };
        public readonly FullNameO2ViewController o2VCFullName = new FullNameO2ViewController { isKept = true };
        public readonly ContactsO3ViewController o3VCContacts = new ContactsO3ViewController { isKept = true };
        public readonly SaveNumberO3ViewController o3VCSaveNumber = new SaveNumberO3ViewController { isKept = true };
		// A generated assistant name, filled in at construction.
		public string generatedAssistantName { get; private set; } = "";
		/// <summary>
		/// Once this screen's view has loaded, its name field replaces generatedAssistantName in
		/// saveState.
		/// </summary>
		public readonly AssistantO3ViewController o3VCAssistant = new AssistantO3ViewController { isKept = true };
		public readonly EmailO3ViewController o3VCEmail = new EmailO3ViewController { isKept = true };
		public readonly HeardAboutO3ViewController o3VCHeardAbout = new HeardAboutO3ViewController { isKept = true };
		public readonly McpReturnO3ViewController o3VCMcpReturn = new McpReturnO3ViewController { isKept = true };

        // The single, persistent wave video shared by the whole flow.
        public readonly VideoView sharedWaveView = new VideoView("WaveHybridMac", true);
		/// <summary>
		/// Tracks what sharedWaveView is playing. It starts at the name passed to the VideoView
		/// constructor, so the first update asking for that same clip is a no-op.
		/// </summary>
		private string currentWaveVideoName = "WaveHybridMac";

		// account state
		public Firebase.SignInProvider signInProvider = Firebase.SignInProvider.phone;
		public string email = "";
		/// <summary>
		/// "typed" for an address entered on the email step. A provider address carries another
		/// value or stays empty, and completeAccountCreation records it as an auth identity instead
		/// of mailing a verification link.
		/// </summary>
		public string emailSource = "";
		/// <summary>
		/// True once the server account exists, whether found at sign-in or created here. It
		/// decides whether the email step only checks that the address is free or sends a
		/// verification mail, and whether finalizeAccount creates the account.
		/// </summary>
		public bool accountExists = false;
		/// <summary>
		/// Set when an address is rejected after account creation, so that accepting the next
		/// address resumes at continueAfterAccount instead of moving on to the assistant step.
		/// </summary>
		private bool resumeAfterEmail = false;
		/// <summary>
		/// Set by skipContactsStep; once true, continueAfterAccount goes straight to the assistant
		/// step.
		/// </summary>
		private bool contactsStepDone = false;
		/// <summary>
		/// The number assigned to the account; when empty, pushSaveNumberStep skips the save-number
		/// screen.
		/// </summary>
		public string daltaliaVoipNumber = "";
		public bool isNewUser = false;
		/// <summary>
		/// Last account-creation failure shown on the contacts screen. Next retries only when it is
		/// retryable; Skip clears it and restarts sign-in.
		/// </summary>
		private DaltaliaAPI.CreateAgentError? createAgentError = null;
		/// <summary>
		/// Swaps sign-in, verification and server calls for short timed fakes. It also stops
		/// saveStep from persisting and skips the acquisition and heard-about writes.
		/// </summary>
		public bool isPreview = false;
		/// <summary>
		/// Set by a successful code send or resend. While it is null, the validate step refuses to
		/// proceed.
		/// </summary>
		private string verificationID;

		/// <summary>
		/// Runs when onboarding ends: at sign-in for an existing account, at the end of the flow,
		/// or after the return-to-client screen. Defaulting to an empty action spares every caller
		/// a null check.
		/// </summary>
		public System.Action onComplete = () => {};

        /// <summary>
        /// Owns the background-save subscription, so teardown's cancel ends it.
        /// </summary>
        private readonly Scope scope = new Scope();

        // Provider sign-in waits on an external SDK, so a dead or backgrounded one would strand
        // Next on its spinner forever. Armed per attempt.
        private DispatchWorkItem providerWatchdog;

        /// <summary>
        /// Wires each kept screen back to this controller. The plan screen is left out because
        /// planChoiceVC wires itself when first built.
        /// </summary>
        public OnboardingController()
        {
            o1VC.controller = this;
            o2VCPhoneNumber.controller = this;
            o2VCValidate.controller = this;
            o2VCFullName.controller = this;
            o3VCContacts.controller = this;
            o3VCSaveNumber.controller = this;
            o3VCAssistant.controller = this;
			// Until this callback assigns a name, generatedAssistantName stays empty, which is
			// also what saveState stores if the assistant screen hasn't loaded.
			AssistantNamer.generate(name => generatedAssistantName = name);
            o3VCEmail.controller = this;
			o3VCHeardAbout.controller = this;
            o3VCMcpReturn.controller = this;
            o3VCNotifications.controller = this;
            o3VCOutbound.controller = this;
            o3VCCallerCode.controller = this;

			// Save the page state as soon as the app goes to the background, so a killed app
			// can restore the page the user left.
			NotificationCenter.publisher(ApplicationLifecycle.didEnterBackground).sink(scope, _ => saveState());
        }

        public void teardown() {
            // Cancel pending observers and async work so they can't fire into a torn-down controller.
            scope.cancel();
            // Also removes the caller-verification observer and poll, which the scope does not
            // own.
            stopCallerListening();
            // OfType drops null entries, so a plan screen that was never built (null
            // _planChoiceVC) is skipped rather than dereferenced.
            foreach (AEViewController vc in new AEViewController[] {
                o1VC,
                o2VCPhoneNumber,
                o2VCValidate,
                o2VCFullName,
                o3VCContacts,
                o3VCSaveNumber,
                o3VCAssistant,
                o3VCEmail,
                o3VCHeardAbout,
                o3VCMcpReturn,
                o3VCNotifications,
                o3VCOutbound,
                o3VCCallerCode,
                _planChoiceVC,
            }.OfType<AEViewController>()) {
                vc.teardown();
            }
            // The shared sharedWaveView is intentionally left alone here.
        }

        // MARK: - Navigation

        public void onPhoneNumberBackTapped() {
            // All steps share o1VC's navigation controller; with none there is nothing to pop.
            AENavigationController nav = o1VC.navigationController;
            if (nav == null) {
                return;
            }
            // Pops back to the first page through crossDissolvePop, which also records o1 as the
            // saved step.
            crossDissolvePop(o1VC, nav);
        }

		/// Drops the current session so sign-in starts fresh.
		private void resetSession() {
			// Signs out, clears the user id and returns every account flag to its starting value,
			// so the next sign-in takes the phone path as a fresh user. fullName, phoneNumber,
			// daltaliaVoipNumber and referralCode are left as they are.
			Firebase.signOut();
			Daltalia.userId = null;
			signInProvider = Firebase.SignInProvider.phone;
			email = "";
			emailSource = "";
			isNewUser = false;
			accountExists = false;
			resumeAfterEmail = false;
			contactsStepDone = false;
		}

        public void onO1ContinueTapped() {
            AENavigationController nav = o1VC.navigationController;
            if (nav == null) {
                return;
            }
            // Phone sign-in path: the phone number step follows the first page directly.
            crossDissolvePush(o2VCPhoneNumber, nav);
        }

        public void onAppleSignInTapped() {
            // Spins the provider button; the preview, failure, success and timeout paths all turn
            // it off again.
            o1VC.setAuthLoading(true, o1VC.appleButton);
            if (isPreview) {
                previewProviderSignIn(Firebase.SignInProvider.apple);
                return;
            }
            AppleSignIn.start(o1VC, (credentials, error) => {
                // No credential means the sheet failed or was dismissed; handleProviderSignIn
                // tells the two apart and stays silent on a dismissal.
                if (credentials == null) {
                    handleProviderSignIn(Firebase.SignInProvider.apple, null, error);
                    return;
                }
                // The watchdog is armed only once a credential arrives, so time spent in the
                // provider's own sheet doesn't count toward the 30 seconds.
                armProviderWatchdog(() => o1VC.setAuthLoading(false));
                Firebase.signInWithApple(credentials, (result, signInError) => handleProviderSignIn(Firebase.SignInProvider.apple, result, signInError));
            });
        }

        /// Finishes a provider sign-in on the main queue: existing users are done, new ones go on
        /// to the phone number step.
        private void handleProviderSignIn(Firebase.SignInProvider provider, Firebase.SignInResult result, System.Exception error) {
            // Runs on the main queue because it touches screens. Cancelling the watchdog first
            // keeps a late timeout alert from following an attempt that already finished.
            DispatchQueue.main.async(() => {
                providerWatchdog?.cancel();
                o1VC.setAuthLoading(false);
                if (error != null) {
                    if (AppleSignIn.isCancelled(error)) {
                        return; // the user dismissed the sheet; they stay on the first onboarding page
                    }
                    showError(providerSignInErrorMessage(error), o1VC);
                    return;
                }
                if (result == null) {
                    showError(Acheron.StringAcheron.get_localized("Sign-in failed. Please try again."), o1VC);
                    return;
                }
                // Only a successful result changes the provider, so any failure leaves the session
                // on the phone path.
                signInProvider = provider;
                email = result.email ?? "";
                // Take the provider's name only when the user hasn't typed one.
                if (fullName.Trim().Length == 0 && result.displayName != null) {
                    fullName = result.displayName;
                }
                Daltalia.userId = result.uid;
                // An existing account finishes onboarding at once through handleExistingUser; a
                // new one is marked new and sent to the phone step on the main queue. A failed
                // status fetch keeps the user on the first page with an error.
                DaltaliaAPI.fetchUserStatus(
                    status => {
                        if (status.exists) {
                            handleExistingUser(status, result.uid);
                            return;
                        }
                        DispatchQueue.main.async(() => pushPhoneNumberStepForEmailSignup(result.uid));
                    },
                    _ => DispatchQueue.main.async(() => showError(Acheron.StringAcheron.get_localized("Sign-in failed. Please try again."), o1VC)));
            });
        }

        private static string providerSignInErrorMessage(System.Exception error) {
            // Only a credential already linked to another account gets its own text; every other
            // error gets the generic sign-in failure.
            if (Firebase.isCredentialAlreadyInUse(error)) {
                return Acheron.StringAcheron.get_localized("That account is already linked to another Daltalia account.");
            }
            return Acheron.StringAcheron.get_localized("Sign-in failed. Please try again.");
        }

        /// Arms a 30s cap on this attempt once a provider hands back a credential.
        private void armProviderWatchdog(System.Action reset) {
            // Cancels any earlier attempt's timer so that one attempt's timeout can't fire during
            // the next.
            providerWatchdog?.cancel();
            // On expiry, runs the caller's reset and shows the timeout on whichever screen is on
            // top, or on o1VC when there is no navigation controller.
            var work = new DispatchWorkItem(() => {
                reset();
                showError(Acheron.StringAcheron.get_localized("Sign-in timed out. Check your connection — and on dev, that the provider is enabled in Firebase."), o1VC.navigationController?.topViewController ?? o1VC);
            });
            providerWatchdog = work;
            // handleProviderSignIn cancels this work item, so the alert appears only if no result
            // or error arrives within 30 seconds.
            DispatchQueue.main.asyncAfter(30, work.perform);
        }

        private void pushPhoneNumberStepForEmailSignup(string userId) {
            // Marks the provider user as new before any number is known, so markNewUser copies
            // whatever phoneNumber holds at this moment.
            markNewUser(userId);
            AENavigationController nav = o1VC.navigationController;
            if (nav == null) {
                return;
            }
            crossDissolvePush(o2VCPhoneNumber, nav);
        }

        private void previewProviderSignIn(Firebase.SignInProvider provider) {
            // Fakes a successful provider sign-in after half a second with a fixed email and name,
            // then takes the same new-user path as a real one.
            DispatchQueue.main.asyncAfter(0.5, () => {
                o1VC.setAuthLoading(false);
                signInProvider = provider;
                email = "preview@icloud.com";
                fullName = "Preview User";
				pushPhoneNumberStepForEmailSignup("preview-user-id");
            });
        }

        public void onO2NextTapped(O2ViewController tappedVC) {
            // The Next button spins until the chosen handler turns it off on its own success or
            // error path.
            tappedVC.setNextLoading(true);

            switch (tappedVC.mode) {
				case O2ViewController.Mode.phoneNumber: {
					onPhoneNumberInput();
					break;
				}
                case O2ViewController.Mode.validate: {
                    onValidateCodeInput();
                    break;
                }
                case O2ViewController.Mode.fullName: {
                    // Dismisses the keyboard before the name is read and account setup starts.
                    o2VCFullName.fullNameField.resignFirstResponder();
                    onFullNameInput();
                    break;
                }
            }
        }

        public void onO3SkipTapped(O3ViewController tappedVC) {
            AENavigationController nav = o1VC.navigationController;
            if (nav == null) {
                return;
            }
            // A failed account setup restarts sign-in from the phone number step.
            if (tappedVC.mode == O3ViewController.Mode.contacts && o3VCContacts.currentError != null) {
                // Clears the error and the session, cuts the stack back to the first page without
                // animation, then pushes the phone step with the cross-dissolve.
                createAgentError = null;
                resetSession();
                nav.popToViewController(o1VC, false);
                crossDissolvePush(o2VCPhoneNumber, nav);
                return;
            }
			// Skip on the assistant screen asks it for a different name instead of leaving.
			if (tappedVC.mode == O3ViewController.Mode.assistant) {
				o3VCAssistant.changeName();
				return;
			}
            // A skipped Heard About is recorded as such.
			if (tappedVC.mode == O3ViewController.Mode.heardAbout) {
				// Preview mode writes nothing to the server.
				if (!isPreview) {
					DaltaliaAPI.setAcquisitionSource("skipped");
				}
				finishOnboarding();
				return;
			}
            // Skip on the return-to-client screen finishes without opening the client.
            if (tappedVC.mode == O3ViewController.Mode.mcpReturn) {
                finishMcpReturn(false);
                return;
            }
            navigateAfterSkip(tappedVC);
        }

        /// Moves on to the step after the given one, or back when there is none.
        private void navigateAfterSkip(O3ViewController tappedVC) {
            AENavigationController nav = o1VC.navigationController;
            if (nav == null) {
                return;
            }
            // Modes without a case here, such as contacts, heardAbout and mcpReturn, leave next
            // null, and the screen is popped with the standard animation.
            AEViewController next = null;
            switch (tappedVC.mode) {
                case O3ViewController.Mode.addContact: {
                    // After the save-number screen comes notifications, or outbound when
                    // notifications can't be turned on.
                    next = nextVCAfterSaveNumber;
                    break;
                }
                case O3ViewController.Mode.email: {
                    // A fresh signup without an account goes through the contacts step logic,
                    // which asks for a name or creates the account. An existing account goes
                    // straight to naming the assistant.
                    if (!accountExists) {
                        continueAtContactsStep();
                        return;
                    }
                    next = o3VCAssistant;
                    break;
                }
                case O3ViewController.Mode.assistant: {
                    // pushSaveNumberStep may skip the save-number screen entirely when no number
                    // was assigned.
                    pushSaveNumberStep();
                    return;
                }
                case O3ViewController.Mode.notifications: {
                    next = o3VCOutbound;
                    break;
                }
                case O3ViewController.Mode.outbound: {
                    pushPlanStep();
                    return;
                }
                case O3ViewController.Mode.callerCode: {
                    // Leaving the caller code screen asks for confirmation first, because it
                    // abandons the current code.
                    goBackFromCallerCode();
                    return;
                }
            }
            if (next != null) {
                crossDissolvePush(next, nav);
                return;
            }
            nav.popViewController(true);
        }

        public void onO3NextTapped(O3ViewController tappedVC) {
            switch (tappedVC.mode) {
                case O3ViewController.Mode.notifications: {
                    onNotificationsTapped();
                    break;
                }
                case O3ViewController.Mode.outbound: {
                    startCallerVerification();
                    break;
                }
                case O3ViewController.Mode.callerCode: {
                    // Next does nothing on the caller code screen; completion comes from
                    // listenForCallerVerification noticing the verified state.
                    break;
                }
                case O3ViewController.Mode.contacts: {
                    // Only a retryable failure offers a retry: the screen switches back to its
                    // finalizing look and account creation runs again. In any other case Next is
                    // inert here.
                    if (createAgentError is DaltaliaAPI.CreateAgentError error && error.isRetryable) {
                        createAgentError = null;
                        o3VCContacts.configureForFinalizing();
                        callCreateAgents();
                    }
                    break;
                }
                case O3ViewController.Mode.addContact: {
                    // Next on the save-number screen moves on exactly as Skip does, since
                    // navigateAfterSkip keys off that screen's addContact mode.
                    navigateAfterSkip(o3VCSaveNumber);
                    break;
                }
				case O3ViewController.Mode.assistant: {
					onCreateAssistant();
					break;
				}
				case O3ViewController.Mode.heardAbout: {
					onHeardAboutAnswered();
					break;
				}
				case O3ViewController.Mode.email: {
					// The email screen decides which of its stages the button acts on.
					o3VCEmail.onPrimaryTapped();
					break;
				}
				case O3ViewController.Mode.mcpReturn: {
					finishMcpReturn(true);
					break;
				}
            }
        }

        public void onValidateBackTapped() {
            AENavigationController nav = o1VC.navigationController;
            if (nav == null) {
                return;
            }
            // Clears the typed code so the screen starts blank if the user returns to it.
            o2VCValidate.clearCodeEntry();
            crossDissolvePop(o2VCPhoneNumber, nav);
        }

        // MARK: - Step Name Mapping

		public static readonly IReadOnlyList<string> stepOrder = new[] { "o1", "phoneNumber", "validate", "email", "fullName", "assistant", "addContact", "notifications", "outbound", "callerCode", "planChoice", "heardAbout" };

        public string stepName(AEViewController vc) {
            // The plan screen is matched before the O1/O2/O3 checks. An O2 screen in any other
            // mode maps to fullName, and any O3 mode not listed maps to heardAbout. An unmatched
            // type gives null, which saveStep then stores as the step.
            if (vc is OnboardingPlanViewController) return "planChoice";
            if (vc is O1ViewController) return "o1";
            if (vc is O2ViewController o2) {
                switch (o2.mode) {
                    case O2ViewController.Mode.phoneNumber: return "phoneNumber";
                    case O2ViewController.Mode.validate: return "validate";
                    default: return "fullName";
                }
            }
            if (vc is O3ViewController o3) {
                switch (o3.mode) {
                    case O3ViewController.Mode.notifications: return "notifications";
                    case O3ViewController.Mode.outbound: return "outbound";
                    case O3ViewController.Mode.callerCode: return "callerCode";
                    case O3ViewController.Mode.contacts: return "contacts";
                    case O3ViewController.Mode.addContact: return "addContact";
                    case O3ViewController.Mode.assistant: return "assistant";
                    case O3ViewController.Mode.email: return "email";
                    case O3ViewController.Mode.mcpReturn: return null; // never a resume point
                    default: return "heardAbout";
                }
            }
            return null;
        }

        public AEViewController viewController(string step) {
            switch (step) {
                // The inverse of stepName. Notifications resolves to null when notifications can't
                // be offered, and planChoice builds the plan screen on demand. Unknown names,
                // including null (which falls to default), give null.
                case "notifications": return asksForNotifications ? o3VCNotifications : null;
                case "outbound": return o3VCOutbound;
                case "callerCode": return o3VCCallerCode;
                case "planChoice": return planChoiceVC;
                case "o1": return o1VC;
                case "phoneNumber": return o2VCPhoneNumber;
                case "validate": return o2VCValidate;
                case "fullName": return o2VCFullName;
                case "contacts": return o3VCContacts;
                case "addContact": return o3VCSaveNumber;
                case "assistant": return o3VCAssistant;
				case "email": return o3VCEmail;
				case "heardAbout": return o3VCHeardAbout;
				default: return null;
            }
        }

        /// <summary>
        /// Snapshot of the onboarding that survives the app being killed, stored as one JSON string
        /// in user defaults under a single key. Nullable members stay null when a snapshot lacks
        /// them.
        /// </summary>
        public class State {
			private const string key = "onboardingState";

			public string step { get; set; }
			/// <summary>
			/// saveState always writes 2 here; a snapshot without the field loads it as null.
			/// </summary>
			public int? flowVersion { get; set; }
            public string fullName { get; set; } = "";
            public string phoneNumber { get; set; } = "";
            public string daltaliaVoipNumber { get; set; } = "";
            public bool isNewUser { get; set; }
            public bool usesForwardingNumber { get; set; }
			public string referralCode { get; set; }
			public string signInProvider { get; set; }
			public string email { get; set; }
			public string emailSource { get; set; }
			public string assistantName { get; set; }
			public string assistantAvatar { get; set; }
			public string assistantVoice { get; set; }
			public string callerCode { get; set; }

			/// <summary>
			/// Never returns null. An empty State comes back when nothing is stored, when the JSON
			/// is malformed, or when it is the literal null that Deserialize turns into a null
			/// object.
			/// </summary>
			public static State load() {
				string json = UserDefaults.standard.@string(key);
				if (json == null) {
					return new State();
				}
				try {
					return JsonSerializer.Deserialize<State>(json) ?? new State();
				}
				catch (JsonException) {
					return new State();
				}
			}

			public void save() {
				// Replaces the whole previous snapshot.
				UserDefaults.standard.set(JsonSerializer.Serialize(this), key);
			}

			public static void clear() {
				UserDefaults.standard.removeObject(key);
			}
        }

		public void saveState() {
			string name = o2VCFullName.fullNameField.text;
			// The phone field wins only when it has text that parses. Text that doesn't parse
			// (e164PhoneNumber null) falls back to the stored phoneNumber, as does an empty field.
			string phone = o2VCPhoneNumber.phoneNumberField.text.Length > 0 ? o2VCPhoneNumber.e164PhoneNumber ?? phoneNumber : phoneNumber;
			// step is read back from the value saveStep has just written, so the snapshot pairs
			// this data with the latest screen.
			var state = new State {
				step = Observers.userDefaults.currentOnboardingStep,
				flowVersion = 2,
				fullName = name.Length == 0 ? fullName : name,
				phoneNumber = phone,
				daltaliaVoipNumber = daltaliaVoipNumber,
				isNewUser = isNewUser,
                usesForwardingNumber = usesForwardingNumber,
				referralCode = referralCode,
				signInProvider = signInProvider.rawValue,
				email = email,
				emailSource = emailSource,
				// The field's name once the screen has loaded, else the generated one.
				assistantName = o3VCAssistant.isViewLoaded ? o3VCAssistant.assistantName : generatedAssistantName,
				assistantAvatar = o3VCAssistant.avatarId,
				assistantVoice = o3VCAssistant.voiceName,
				callerCode = callerCode,
			};
			state.save();
		}

        private void saveStep(AEViewController vc) {
			// Preview runs never change the saved step. The name is written before the snapshot
			// because saveState reads it back from user defaults.
			if (isPreview) {
				return;
			}
			Observers.userDefaults.currentOnboardingStep = stepName(vc);
			saveState();
		}

        // MARK: - Homemade Animations

        private void crossDissolvePush(AEViewController vc, AENavigationController navController) {
            // Pushing the screen already on top would put it in the stack twice; a repeat call is
            // a no-op and leaves the saved step untouched.
            if (navController.topViewController == vc) {
                return;
            }
            // Saving before the transition means a background save during the 0.3 s animation
            // already points at the new screen.
            saveStep(vc);
            // The push itself is unanimated; the cross-dissolve on the navigation view supplies
            // the motion.
            ViewAnimation.transition(navController.view, 0.3, delegate {
                navController.pushViewController(vc, false);
            });
        }
        private void crossDissolvePop(AEViewController vc, AENavigationController navController) {
            // Pops to a screen that must already be in the stack and records it as the step.
            // returnToEmailStep and showCreateAgentsFailure check membership before choosing this
            // over a push.
            saveStep(vc);
            ViewAnimation.transition(navController.view, 0.3, delegate {
                navController.popToViewController(vc, false);
            });
        }

        // MARK: - Error Display Methods

        private static void showError(string message, AEViewController viewController, string title = null) {
            // One OK button; the title falls back to the localized "Error".
            new Alert(title ?? Acheron.StringAcheron.get_localized("Error"), message, Alert.Style.alert).addAction(Acheron.StringAcheron.get_localized("OK"), Alert.ActionStyle.@default).present(viewController);
        }

        // Forgets the typed email (state included) and asks for a different one.
        private void rejectInUseEmail(AEViewController viewController) {
            // Clearing before the save means the snapshot no longer holds the rejected address.
            email = "";
            emailSource = "";
            saveState();
            showError(Acheron.StringAcheron.get_localized("That email is already in use. Try a different one."), viewController, Acheron.StringAcheron.get_localized("Try again"));
        }

        // The email is taken: return to the email step from anywhere in the flow and ask for
        // another one.
        private void returnToEmailStep() {
            // Accepting the next address must resume the account flow instead of the normal email
            // exit.
            resumeAfterEmail = true;
            // Turns off spinners on the screens the user may be leaving.
            o2VCFullName.setNextLoading(false);
            o2VCValidate.setNextLoading(false);
            AENavigationController nav = o1VC.navigationController;
            if (nav == null) {
                // Without a navigation stack, the alert still appears on the email screen.
                rejectInUseEmail(o3VCEmail);
                return;
            }
            // Resets the email screen to its entry stage before showing it again.
            o3VCEmail.applyStage(EmailO3ViewController.Stage.enterEmail, false);
            // Pops back when the email screen is already in the stack and pushes it otherwise; the
            // alert is presented either way.
            if (nav.viewControllers.Contains(o3VCEmail)) {
                crossDissolvePop(o3VCEmail, nav);
            } else {
                crossDissolvePush(o3VCEmail, nav);
            }
            rejectInUseEmail(o3VCEmail);
        }

        private static string phoneAuthErrorMessage(System.Exception error, string defaultText) {
            // Maps known verification failures to specific advice. Unknown kinds use the caller's
            // text, so the same error reads differently on send, resend and validate.
            switch (Firebase.phoneAuthErrorKind(error)) {
                case Firebase.PhoneAuthErrorKind.network:
                    return Acheron.StringAcheron.get_localized("Network error reaching the verification service. If you're on a VPN, try turning it off (or switching to a different VPN region), then try again.");
                case Firebase.PhoneAuthErrorKind.tooManyRequests:
                    return Acheron.StringAcheron.get_localized("Too many attempts from your network. Please wait a bit. If you're on a VPN, try turning it off (or switching to a different VPN region), then try again.");
                case Firebase.PhoneAuthErrorKind.appNotAuthorized:
                    return Acheron.StringAcheron.get_localized("We couldn't verify this device with the verification service. If you're on a VPN, try turning it off (or switching to a different VPN region), then try again.");
                case Firebase.PhoneAuthErrorKind.sessionExpired:
                    return Acheron.StringAcheron.get_localized("Verification session expired. Please go back and request a new code.");
                case Firebase.PhoneAuthErrorKind.invalidCode:
                    return Acheron.StringAcheron.get_localized("Invalid code. Please try again.");
                default:
                    return defaultText;
            }
        }

        private void handleExistingUser(DaltaliaAPI.UserStatus status, string userId) {
            // Restores the account's identity from the server status and marks onboarding
            // complete, which skips every remaining step.
            isNewUser = false;
            accountExists = true;
            daltaliaVoipNumber = status.voipNumber;
            if (phoneNumber.Length == 0) {
                // Provider sign-ins never asked for a number — fill it in from the account.
                phoneNumber = status.phoneNumber;
            }
            Daltalia.userId = userId;
            Daltalia.userName = status.name;
            Daltalia.phoneNumber = phoneNumber;
            Daltalia.isOnboardingComplete = true;
            // onComplete runs on the main queue because this is reached from status-fetch
            // callbacks.
            DispatchQueue.main.async(() => onComplete());
        }

        private void handleNewUser(string userId) {
            // Phone users land on the email step first; name capture and account creation follow
            // from there.
            markNewUser(userId);
            DispatchQueue.main.async(() => {
                o2VCValidate.setNextLoading(false);
                pushEmailStep();
            });
        }

		private void markNewUser(string userId) {
			// Sets the onboarding-complete flag to false and records the id as the pending
			// registration-tracking user.
			isNewUser = true;
			accountExists = false;
			Daltalia.userId = userId;
			Daltalia.phoneNumber = phoneNumber;
			Daltalia.isOnboardingComplete = false;
            Daltalia.pendingRegistrationTrackingUserId = userId;
        }

		private void continueAtContactsStep() {
			// Routes through skipContactsStep, which marks the step done and then asks for a name,
			// goes to the assistant, or creates the account.
			skipContactsStep();
		}

		private void pushEmailStep() {
			AENavigationController nav = o1VC.navigationController;
			if (nav == null) {
				return;
			}
			// Like every other push, this goes through the first page's navigation controller.
			crossDissolvePush(o3VCEmail, nav);
        }

		private void pushFullNameStep() {
			AENavigationController nav = o1VC.navigationController;
			if (nav == null) {
				return;
			}
			// Prefill a name handed over at sign-in; anything the user already typed wins.
			if (fullName.Length > 0 && o2VCFullName.fullNameField.text.Length == 0) {
				o2VCFullName.fullNameField.text = fullName;
			}
			crossDissolvePush(o2VCFullName, nav);
		}

		// MARK: - Referral code

		// Uppercases the code, strips whitespace and adds the DALTALIA- prefix when it's missing.
		private static string normalizeReferralCode(string raw) {
			// For example, " abc 12 " becomes "DALTALIA-ABC12". Input that already starts with
			// "DALTALIA-" keeps its single prefix.
			string code = new string(raw.ToUpperInvariant().Where(c => !char.IsWhiteSpace(c)).ToArray());
			// Whitespace-only input ends up empty and returns empty rather than a bare prefix.
			if (code.Length == 0) {
				return "";
			}
			return code.StartsWith("DALTALIA-", System.StringComparison.Ordinal) ? code : "DALTALIA-" + code;
		}

		/// Validates an entered code against the server; `quiet` keeps the error alerts away.
		/// An empty code clears the current one.
		public void onReferralCodeEntered(string raw, bool quiet = false) {
			// Normalizing first makes differently typed forms of one code compare equal, so
			// re-entering the current code triggers no second check.
			string code = normalizeReferralCode(raw);
			if (code.Length == 0) {
				// An empty entry clears the code without a server call and refreshes the referral
				// button.
				referralCode = "";
				o2VCPhoneNumber.refreshReferralButton();
				return;
			}
			if (code == referralCode) {
				return;
			}
			// The checking indicator is cleared on the preview, valid, invalid and failed paths
			// alike.
			o2VCPhoneNumber.setReferralChecking(true);
			if (isPreview) {
				DispatchQueue.main.asyncAfter(0.5, () => {
					// Preview accepts any code.
					referralCode = code;
					o2VCPhoneNumber.setReferralChecking(false);
				});
				return;
			}
			DaltaliaAPI.validateReferralCode(
				code,
				valid => DispatchQueue.main.async(() => {
					// An invalid code also clears any previously accepted one rather than keeping
					// it.
					referralCode = valid ? code : "";
					o2VCPhoneNumber.setReferralChecking(false);
					if (!valid && !quiet) {
						showError(Acheron.StringAcheron.format(Acheron.StringAcheron.get_localized("Code not found. Double-check %@ and try again."), code), o2VCPhoneNumber);
					}
				}),
				() => DispatchQueue.main.async(() => {
					// A failed check clears the code too; quiet keeps this one silent as well.
					referralCode = "";
					o2VCPhoneNumber.setReferralChecking(false);
					if (!quiet) {
						showError(Acheron.StringAcheron.get_localized("Couldn't check that code. Please try again."), o2VCPhoneNumber);
					}
				}));
		}

		// MARK: - Onboarding Flow Methods

        public void onPhoneNumberInput() {
            string fullPhoneNumber = o2VCPhoneNumber.e164PhoneNumber;

            // Null means the field's text did not parse as a full international number.
            if (fullPhoneNumber == null) {
                o2VCPhoneNumber.setNextLoading(false);
                showError(Acheron.StringAcheron.get_localized("Please enter a valid phone number."), o2VCPhoneNumber);
                return;
            }

            // Stored before the eligibility check, so resend and saveState see the number even if
            // the check fails.
            phoneNumber = fullPhoneNumber;

            if (isPreview) {
                // Preview mode - skip Firebase
                DispatchQueue.main.asyncAfter(0.5, () => {
                    o2VCPhoneNumber.setNextLoading(false);
                    verificationID = "preview-verification-id";
                    AENavigationController nav = o1VC.navigationController;
                    if (nav != null) {
                        crossDissolvePush(o2VCValidate, nav);
                    }
                });
                return;
            }

            // Check sign-up eligibility first, so an unsupported line never gets a code.
            DaltaliaAPI.checkSignupEligibility(fullPhoneNumber,
                (eligible, reason) => {
                    // An ineligible number stops here with no code sent. The reason
                    // "account_limit" gets its own text; any other reason gets the carrier
                    // message. A failed check also stops, with a retry prompt.
                    if (!eligible) {
                        o2VCPhoneNumber.setNextLoading(false);
                        showError(reason == "account_limit"
                            ? Acheron.StringAcheron.get_localized("This phone number has reached the account creation limit.")
                            : Acheron.StringAcheron.get_localized("This phone number's carrier or line type isn't supported."),
                            o2VCPhoneNumber);
                        return;
                    }
                    sendPhoneVerificationCode(fullPhoneNumber);
                },
                () => {
                    o2VCPhoneNumber.setNextLoading(false);
                    showError(Acheron.StringAcheron.get_localized("Couldn't verify this phone number. Please try again."), o2VCPhoneNumber);
                });
        }

        private void sendPhoneVerificationCode(string fullPhoneNumber) {
            Firebase.verifyPhoneNumber(
                fullPhoneNumber,
                (verificationID, error) => {
                    DispatchQueue.main.async(() => {
                        // The spinner is cleared on every outcome, before the error checks.
                        o2VCPhoneNumber.setNextLoading(false);
                    });
                    if (error != null) {
                        string message = phoneAuthErrorMessage(error, Acheron.StringAcheron.get_localized("Could not send verification code. Please try again later."));
                        DispatchQueue.main.async(() => {
                            showError(message, o2VCPhoneNumber);
                        });
                        return;
                    }

                    if (verificationID == null) {
                        DispatchQueue.main.async(() => {
                            showError(Acheron.StringAcheron.get_localized("Could not send verification code. Please try again."), o2VCPhoneNumber);
                        });
                        return;
                    }

                    // Kept for the validate step and replaced on each resend.
                    this.verificationID = verificationID;

                    DispatchQueue.main.async(() => {
                        AENavigationController nav = o1VC.navigationController;
                        if (nav == null) {
                            return;
                        }
                        crossDissolvePush(o2VCValidate, nav);
                        // The code field gets focus after the push so the user can type straight
                        // away.
                        o2VCValidate.validateField.becomeFirstResponder();
                    });
                }
            );
        }

		public void onResendCode(System.Action<bool> completion) {
			// Resends to the stored phoneNumber. completion gets false on an error or a missing
			// id, and true once the new id is stored and the old typed code is cleared.
			Firebase.verifyPhoneNumber(phoneNumber, (verificationID, error) => {
				if (error != null) {
					string message = phoneAuthErrorMessage(error, Acheron.StringAcheron.get_localized("Couldn't resend the code. Please try again."));
					DispatchQueue.main.async(() => {
						showError(message, o2VCValidate);
						completion(false);
					});
					return;
				}
				if (verificationID == null) {
					DispatchQueue.main.async(() => completion(false));
					return;
				}
				this.verificationID = verificationID;
				DispatchQueue.main.async(() => {
					o2VCValidate.clearCodeEntry();
					completion(true);
				});
			});
		}

        public void onValidateCodeInput() {
            if (isPreview) {
                // Preview mode - skip Firebase sign-in
                DispatchQueue.main.asyncAfter(0.5, () => {
                    fullName = "Preview User";
                    isNewUser = true;
                    o2VCValidate.setNextLoading(false);
                    pushEmailStep();
                });
                return;
            }

			// Guards against a Next tap before any code was sent.
			if (verificationID == null) {
				o2VCValidate.setNextLoading(false);
				showError(Acheron.StringAcheron.get_localized("Verification code not sent. Please try again."), o2VCValidate);
				return;
			}
			string verificationCode = o2VCValidate.validateField.code;

			// Exactly six characters are required; for example "12345" or "1234567" shows the
			// 6-digit prompt without calling the service.
			if (verificationCode.Length != 6) {
				o2VCValidate.setNextLoading(false);
				showError(Acheron.StringAcheron.get_localized("Please enter the 6-digit code"), o2VCValidate);
                return;
			}

            // A provider account adding its number links it to the existing user;
            // everyone else signs in by phone.
            if (signInProvider != Firebase.SignInProvider.phone) {
                linkPhoneToProviderUser(verificationID, verificationCode);
                return;
            }
            Firebase.signIn(
                verificationID,
                verificationCode,
                (uid, error) => {
                    // A rejected code also clears the entry so it can be retyped.
                    if (error != null) {
                        string message = phoneAuthErrorMessage(error, Acheron.StringAcheron.get_localized("Invalid code. Please try again."));
                        DispatchQueue.main.async(() => {
                            o2VCValidate.setNextLoading(false);
                            showError(message, o2VCValidate);
                            o2VCValidate.clearCodeEntry();
                        });
                        return;
                    }

                    if (uid == null) {
                        DispatchQueue.main.async(() => {
                            o2VCValidate.setNextLoading(false);
                            showError(Acheron.StringAcheron.get_localized("Authentication failed. Please try again."), o2VCValidate);
                        });
                        return;
                    }

                    // The user id is set before the status fetch, so the existing-user and
                    // new-user paths both start with it.
                    Daltalia.userId = uid;

					routeSignedInPhoneUser(uid);
				}
			);
		}

		/// Routes a signed-in phone user to the existing-account or new-account path.
		public void routeSignedInPhoneUser(string uid) {
			// Public so the linked-phone switch path can reuse it. On a failed status fetch the
			// validate spinner stops and the user stays on the code screen.
			DaltaliaAPI.fetchUserStatus(
				status => {
					if (status.exists) {
						handleExistingUser(status, uid);
					}
					else {
						handleNewUser(uid);
					}
				},
				_ => DispatchQueue.main.async(() => {
					o2VCValidate.setNextLoading(false);
					showError(Acheron.StringAcheron.get_localized("Something went wrong. Please try again."), o2VCValidate);
				}));
		}

		private void linkPhoneToProviderUser(string verificationID, string code) {
			// Adds the verified number to the user who signed in through a provider. The outcome
			// decides between an error, continuing the new account, or switching to the account
			// that already owns the number.
			Firebase.linkPhone(verificationID, code, outcome => {
				DispatchQueue.main.async(() => {
					switch (outcome) {
						case Firebase.PhoneLinkOutcome.Failed failed: {
							o2VCValidate.setNextLoading(false);
							showError(
								phoneAuthErrorMessage(failed.error, Acheron.StringAcheron.get_localized("Invalid code. Please try again.")),
								o2VCValidate
							);
							o2VCValidate.clearCodeEntry();
							break;
						}
						case Firebase.PhoneLinkOutcome.Linked linked: {
							// The number is recorded and the contacts step logic continues: it
							// asks for a name if none is known and otherwise creates the account.
							Daltalia.phoneNumber = phoneNumber;
							skipContactsStep();
							break;
						}
						// The number belongs to another account: switch to it as a plain
						// phone sign-in, dropping the provider's email and name.
						case Firebase.PhoneLinkOutcome.Switched switched: {
							signInProvider = Firebase.SignInProvider.phone;
							email = "";
							emailSource = "";
							fullName = "";
							Daltalia.userId = switched.uid;
							routeSignedInPhoneUser(switched.uid);
							break;
						}
					}
				});
			});
		}
        

        public void onFullNameInput() {
            // Finalizing from the name screen pushes no finalizing screen; the name screen's own
            // spinner shows the progress.
            fullName = o2VCFullName.fullNameField.text;

            finalizeAccount(true);
        }

        private void finalizeAccount(bool fromNameScreen) {
            // The name is applied locally first, even when no account needs creating.
            Daltalia.userName = fullName;
            if (isPreview) {
                DispatchQueue.main.asyncAfter(0.5, () => {
                    o2VCFullName.setNextLoading(false);
                    o2VCValidate.setNextLoading(false);
                    // Preview treats the account as created and carries on.
                    accountExists = true;
                    continueAfterAccount();
                });
                return;
            }

            // Only a new user without a created account calls the server; otherwise the account
            // exists and the flow goes to the assistant step.
            if (isNewUser && !accountExists) {
                if (!fromNameScreen) {
                    // Show the finalizing screen while the account is created; a failed
                    // call lands on its error state.
                    showFinalizing();
                }
                callCreateAgents();
                return;
            }
            DispatchQueue.main.async(() => {
                o2VCFullName.setNextLoading(false);
                navigateAfterContacts();
            });
        }

        private void showFinalizing() {
            AENavigationController nav = o1VC.navigationController;
            if (nav == null) {
                return;
            }
            // Keeps the contacts screen from being pushed twice when a retry runs from it.
            if (nav.topViewController != o3VCContacts) {
                o2VCValidate.setNextLoading(false);
                crossDissolvePush(o3VCContacts, nav);
            }
            o3VCContacts.configureForFinalizing();
        }

        private void callCreateAgents() {
			string curUserId = Daltalia.userId;
            // Without a user id there is nothing to create the account for, so it reports a server
            // error on the main queue.
            if (curUserId == null) {
				DispatchQueue.main.async(() => showCreateAgentsFailure(DaltaliaAPI.CreateAgentError.serverError));
                return;
            }
			// Only when no code was entered here, a code saved earlier in user defaults is used
			// once and then cleared.
			if (referralCode.Length == 0) {
				string pending = Observers.userDefaults.pendingReferralCode;
				if (pending != null && pending.Length > 0) {
					referralCode = pending;
					Observers.userDefaults.pendingReferralCode = null;
				}
			}
			// The user id captured above is what completion finishes, so a change to the global
			// user id during the call doesn't redirect it.
			DaltaliaAPI.onboardUser(phoneNumber, fullName, Daltalia.deviceLanguage, successType => completeAccountCreation(curUserId, successType), error => {
				DispatchQueue.main.async(() => showCreateAgentsFailure(error));
			}, referralCode);
        }

		private void completeAccountCreation(string userId, string successType) {
			// Only the exact string "Success" leaves forwarding off; any other success type turns
			// it on.
			usesForwardingNumber = successType != "Success";
			accountExists = true;
			if (email.Length == 0) {
				// No email to record.
				finishAccountCreation(userId);
				return;
			}
			if (emailSource != "typed") {
				// Provider-owned address: record it as the account's auth identity.
				string verifiedSource = emailSource.Length == 0 ? signInProvider.rawValue : emailSource;
				// The source falls back to the provider's raw value when emailSource is empty. A
				// rejection sends the user back to the email step, and success finishes creation.
				DaltaliaAPI.setAuthIdentity(email, verifiedSource, signInProvider.rawValue, _ => returnToEmailStep(), () => finishAccountCreation(userId));
				return;
			}
			// Typed addresses get a verification mail. Only an already-in-use failure sends the
			// user back; any other result finishes creation and stamps the address as unverified.
			string address = email;
			DaltaliaAPI.requestEmailVerification(address, result => DispatchQueue.main.async(() => {
				if (result is DaltaliaAPI.EmailVerificationSendResult.Failed failed && Firebase.emailVerificationEmailAlreadyInUse(failed.error)) {
					returnToEmailStep();
					return;
				}
				finishAccountCreation(userId);
				_ = stampUnverifiedEmail(address);
			}));
		}

		// Keeps the typed address on the user's record, marked as not yet verified.
		private static async Task stampUnverifiedEmail(string address) {
			// Writes the address and then its source, in that order. The callers discard the task,
			// and any exception is swallowed here.
			try {
				await DaltaliaAPI.userBodySet(new List<string> { "email" }, address);
				await DaltaliaAPI.userBodySet(new List<string> { "emailSource" }, "onboarding-unverified");
			}
			catch {
				// best effort: a failed stamp doesn't hold up onboarding
			}
		}

		private void finishAccountCreation(string userId) {
			// A null number keeps whatever number was already known.
			DaltaliaAPI.fetchVoipNumber(userId, voip => {
				if (voip != null) {
					daltaliaVoipNumber = voip;
				}
				o2VCFullName.setNextLoading(false);
				o2VCValidate.setNextLoading(false);
				continueAfterAccount();
			});
		}

		private void continueAfterAccount() {
			if (contactsStepDone) {
				// The step was already passed this visit.
				navigateAfterContacts();
				return;
			}
			skipContactsStep();
		}

        private void showCreateAgentsFailure(DaltaliaAPI.CreateAgentError error) {
            o2VCFullName.setNextLoading(false);
			AEViewController current = o1VC.navigationController?.topViewController;
			// A retryable error while still on the name screen is shown in place as an alert, with
			// newlines flattened, so the user can edit and tap Next again. Anything else moves to
			// the contacts screen's error state.
			if (error.isRetryable && current == o2VCFullName) {
				showError(error.message.Replace("\n", " "), current);
				return;
			}
            createAgentError = error;
            // Loading the view first lets the error state apply even if the contacts screen has
            // never been shown.
            o3VCContacts.loadViewIfNeeded();
            o3VCContacts.configureForError(error);
            AENavigationController nav = o1VC.navigationController;
            // When the contacts screen is already on top, configuring it was enough.
            if (nav == null || nav.topViewController == o3VCContacts) {
                return;
            }
            if (nav.viewControllers.Contains(o3VCContacts)) {
                crossDissolvePop(o3VCContacts, nav);
            } else {
                crossDissolvePush(o3VCContacts, nav);
            }
        }

        private void skipContactsStep() {
			contactsStepDone = true;
			// Whitespace-only names count as empty and send the user to the name step.
			if (fullName.Trim().Length == 0) {
				pushFullNameStep();
				return;
			}
            if (accountExists) {
                navigateAfterContacts();
            } else {
                finalizeAccount(false);
            }
        }

        private void navigateAfterContacts() {
            AENavigationController nav = o1VC.navigationController;
            if (nav == null) {
                return;
            }
            // Assistant naming follows account setup.
            crossDissolvePush(o3VCAssistant, nav);
        }

        private void pushSaveNumberStep() {
            AENavigationController nav = o1VC.navigationController;
            if (nav == null) {
                return;
            }
            // The label is set even when the screen is skipped, so it is ready if the screen is
            // shown later.
            configureSaveNumberStep(daltaliaVoipNumber);
            // No number to save — carry on to the step after it.
            crossDissolvePush(daltaliaVoipNumber.Length == 0 ? nextVCAfterSaveNumber : o3VCSaveNumber, nav);
        }

        private AEViewController nextVCAfterSaveNumber {
            get {
                // Outbound takes over when notifications can't be asked for.
                if (!asksForNotifications) {
                    return o3VCOutbound;
                }
                return o3VCNotifications;
            }
        }

        /// Whether onboarding has a notifications screen to put up at all.
        public bool asksForNotifications {
            get {
                // Preview always shows the notifications screen.
                return isPreview || NotificationsObserver.canBeTurnedOn;
            }
        }

        public void configureSaveNumberStep(string voipNumber) {
            // An empty number leaves the label's current text as it is.
            if (voipNumber.Length > 0) {
                o3VCSaveNumber.numberLabel.text = Daltalia.formatPhoneNumber(voipNumber);
            }
            o3VCSaveNumber.configure(false, false);
        }

		public void onChooseAvatarTapped() {
			// A picked avatar is applied to the assistant screen straight away; Done only
			// dismisses the picker.
			AssistantAvatarPickerViewController picker = new AssistantAvatarPickerViewController(o3VCAssistant.avatarId, new List<string>(), (id, _, _) => o3VCAssistant.setAvatar(id));
			picker.navigationItem.rightBarButtonItem = new BarButtonItem(Acheron.StringAcheron.get_localized("Done"), null, null, BarButtonItem.Style.done, () => picker.dismiss());
			o3VCAssistant.present(new AENavigationController(picker));
		}

		public void onChooseVoiceTapped() {
			// Picking a voice updates the assistant screen directly.
			AssistantVoicePickerViewController picker = new AssistantVoicePickerViewController(o3VCAssistant.voiceName, name => o3VCAssistant.setVoice(name));
			o3VCAssistant.present(new AENavigationController(picker));
		}

		private async void onCreateAssistant() {
			string name = o3VCAssistant.assistantName;
			// Empty names are ignored and the screen stays put.
			if (name.Length == 0) {
				return;
			}
			if (isPreview) {
				navigateAfterSkip(o3VCAssistant);
				return;
			}
			string avatar = o3VCAssistant.avatarId;
			string voiceName = o3VCAssistant.voiceName;
			// The finally block clears the spinner on every exit from the try, including the early
			// move-on when no assistant exists.
			o3VCAssistant.setDoButtonLoading(true);
			try {
				// The callback-style fetches are wrapped in TaskCompletionSource so they can be
				// awaited in order: first the assistants, whose first entry is renamed, then the
				// voice list.
				var receptionists = new TaskCompletionSource<List<Assistant>>();
				DaltaliaAPI.fetchAssistants(0, receptionists.SetResult);
				string receptionistId = (await receptionists.Task).FirstOrDefault()?.id;
				if (receptionistId == null) {
					// No assistant to rename — move on rather than strand the user here.
					navigateAfterSkip(o3VCAssistant);
					return;
				}
				var voices = new TaskCompletionSource<List<VoiceStruct>>();
				DaltaliaAPI.fetchVoices(0, voices.SetResult);
				// preferLive resolves the chosen voice name against the fetched list; when it
				// yields nothing, voiceId is null.
				string voiceId = VoicesObserver.preferLive(voiceName, await voices.Task)?.id;
				try {
					await DaltaliaAPI.updateAssistantIdentity(receptionistId, name, avatar, voiceId);
				}
				catch (System.Exception e) {
					// The assistant keeps its old identity; don't strand the user here.
					Log.print($"[Onboarding] naming the assistant failed: {e.Message}");
				}
				navigateAfterSkip(o3VCAssistant);
			}
			finally {
				o3VCAssistant.setDoButtonLoading(false);
			}
		}

		private void navigateAfterEmail() {
			// Always deferred to the main queue because it is called from server callbacks.
			DispatchQueue.main.async(() => navigateAfterSkip(o3VCEmail));
		}

		/// <summary>
		/// True while a send or confirm is in flight, so repeated taps are dropped; every
		/// completion path clears it.
		/// </summary>
		private bool isEmailVerificationBusy;

		public void onSendEmailVerification(string email) {
			// Implausible addresses and taps during a pending request are ignored without
			// feedback.
			if (isEmailVerificationBusy || !EmailO3ViewController.isPlausibleEmail(email)) {
				return;
			}
			isEmailVerificationBusy = true;
			o3VCEmail.setDoButtonLoading(true);
			if (isPreview) {
				DispatchQueue.main.asyncAfter(0.5, () => {
					isEmailVerificationBusy = false;
					o3VCEmail.setDoButtonLoading(false);
					this.email = email;
					emailSource = "typed";
					acceptEmailAndLeaveStep();
				});
				return;
			}
			// A fresh signup only checks that the address is free; an existing account
			// sends the verification email.
			if (!accountExists) {
				DaltaliaAPI.emailInUse(email, inUse => {
					isEmailVerificationBusy = false;
					o3VCEmail.setDoButtonLoading(false);
					if (inUse) {
						rejectInUseEmail(o3VCEmail);
						return;
					}
					this.email = email;
					emailSource = "typed";
					acceptEmailAndLeaveStep();
				});
				return;
			}
			DaltaliaAPI.requestEmailVerification(email, result => {
				switch (result) {
					// AlreadyVerified leaves the busy flag and spinner on; confirmPreparedEmail's
					// callbacks clear them.
					case DaltaliaAPI.EmailVerificationSendResult.AlreadyVerified _:
						// Already verified: go straight to confirming it.
						confirmPreparedEmail();
						break;
					case DaltaliaAPI.EmailVerificationSendResult.Sent _:
						isEmailVerificationBusy = false;
						o3VCEmail.setDoButtonLoading(false);
						// Mid-flow, the address is kept as unverified and the flow moves on.
						if (resumeAfterEmail) {
							this.email = email;
							emailSource = "typed";
							_ = stampUnverifiedEmail(email);
							acceptEmailAndLeaveStep();
							break;
						}
						o3VCEmail.showVerificationStage();
						break;
					// This guarded in-use case must stay above the general Failed case, which
					// would otherwise catch it first.
					case DaltaliaAPI.EmailVerificationSendResult.Failed failed when Firebase.emailVerificationEmailAlreadyInUse(failed.error):
						isEmailVerificationBusy = false;
						o3VCEmail.setDoButtonLoading(false);
						rejectInUseEmail(o3VCEmail);
						break;
					case DaltaliaAPI.EmailVerificationSendResult.Failed failed:
						isEmailVerificationBusy = false;
						o3VCEmail.setDoButtonLoading(false);
						finishEmailVerificationFailure(failed.error.Message);
						break;
				}
			});
		}

		private void acceptEmailAndLeaveStep() {
			// Persists the accepted address before leaving the step.
			saveState();
			if (resumeAfterEmail) {
				// Sent back here after the account was created: carry on from the account step.
				resumeAfterEmail = false;
				continueAfterAccount();
				return;
			}
			navigateAfterEmail();
		}

		/// Resends the verification email; `completion` reports whether it went out.
		public void onResendEmailVerification(System.Action<bool> completion) {
			if (isPreview) {
				DispatchQueue.main.asyncAfter(0.5, () => completion(true));
				return;
			}
			// Sent and AlreadyVerified both count as success; only Failed reports false.
			DaltaliaAPI.requestEmailVerification(o3VCEmail.pendingEmail, result => completion(result is not DaltaliaAPI.EmailVerificationSendResult.Failed));
		}

		public void onConfirmEmailVerification() {
			if (isEmailVerificationBusy) {
				return;
			}
			isEmailVerificationBusy = true;
			o3VCEmail.setDoButtonLoading(true);
			if (isPreview) {
				DispatchQueue.main.asyncAfter(0.5, () => {
					isEmailVerificationBusy = false;
					o3VCEmail.setDoButtonLoading(false);
					// Preview confirms whatever address is pending.
					email = o3VCEmail.pendingEmail;
					navigateAfterEmail();
				});
				return;
			}
			confirmPreparedEmail();
		}

		private void confirmPreparedEmail() {
			DaltaliaAPI.confirmEmailVerification(
				o3VCEmail.pendingEmail,
				verifiedEmail => {
					isEmailVerificationBusy = false;
					o3VCEmail.setDoButtonLoading(false);
					// An empty verified address from the server falls back to the pending one.
					email = verifiedEmail.Length == 0 ? o3VCEmail.pendingEmail : verifiedEmail;
					saveState();
					navigateAfterEmail();
				},
				finishEmailVerificationFailure);
		}

		private void finishEmailVerificationFailure(string reason) {
			isEmailVerificationBusy = false;
			o3VCEmail.setDoButtonLoading(false);
			// The failure text is matched by substring: an unopened link keeps the user on the
			// step to try again.
			if (reason.Contains("not verified yet")) {
				showError(Acheron.StringAcheron.get_localized("That link hasn't been opened yet — check your email, then tap Continue."), o3VCEmail);
				return;
			}
			// When sent back after account creation the step can't be skipped, so the user stays
			// with a generic error.
			if (resumeAfterEmail) {
				showError(Acheron.StringAcheron.get_localized("Something went wrong. Please try again."), o3VCEmail);
				return;
			}
			// The step is skippable: keep the address as unverified, so it can be verified
			// later in Settings, and move on.
			string address = o3VCEmail.pendingEmail;
			// Only a plausible address is stamped and kept. The alert's OK continues the flow
			// either way.
			if (EmailO3ViewController.isPlausibleEmail(address)) {
				_ = stampUnverifiedEmail(address);
				email = address;
				saveState();
			}
			new Alert(Acheron.StringAcheron.get_localized("Error"), Acheron.StringAcheron.get_localized("We couldn't verify your email right now — you can verify it later in Settings."), Alert.Style.alert)
				.addAction(Acheron.StringAcheron.get_localized("OK"), Alert.ActionStyle.@default, navigateAfterEmail)
				.present(o3VCEmail);
		}

		private void pushHeardAboutStep() {
			AENavigationController nav = o1VC.navigationController;
			if (nav == null) {
				return;
			}
			if (!isPreview) {
				// Recorded when the question is shown, before any answer is given.
				Observers.userDefaults.hasPromptedHeardAbout = true;
			}
			crossDissolvePush(o3VCHeardAbout, nav);
		}

		private void onHeardAboutAnswered() {
			// Next without a chosen source does nothing.
			if (!(o3VCHeardAbout.chosenSource is { } source)) {
				return;
			}
			if (!isPreview) {
				DaltaliaAPI.setAcquisitionSource(source.rawValue);
				// Answered here, so the Heard About sheet doesn't ask again.
				HeardAboutSheetViewController.markAnswered();
			}
			finishOnboarding();
		}

		// MARK: - Plan Step

		private void pushPlanStep() {
			AENavigationController nav = o1VC.navigationController;
			// Reading planChoiceVC here builds the plan screen on first use; the top-of-stack
			// check keeps a repeated call from pushing it again.
			if (nav == null || nav.topViewController == planChoiceVC) {
				return;
			}
			crossDissolvePush(planChoiceVC, nav);
		}

		/// <summary>
		/// Wired as the plan screen's completion when planChoiceVC builds it.
		/// </summary>
		private void onPlanChosen() {
			pushHeardAboutStep();
		}

		/// Ends onboarding, first showing the return-to-client screen when an MCP client is
		/// waiting for the user.
		public void finishOnboarding() {
			// Caller listeners are stopped first so none of their callbacks fires after onboarding
			// ends.
			stopCallerListening();
			// In preview, a command-line flag selects a fixed client; otherwise a client recorded
			// in user defaults triggers the return screen.
			string mcpClient = isPreview && System.Environment.GetCommandLineArgs().Contains("--onboarding-mcp")
				? "Claude"
				: Observers.userDefaults.pendingMcpReturnClient;
			if (mcpClient != null && o1VC.navigationController is { } mcpNav) {
				// The screen gets the client, its return URL (empty when none is stored) and the
				// assistant's trimmed name, preferring the live receptionist's name over the typed
				// one.
				o3VCMcpReturn.configure(
					mcpClient,
					isPreview ? "https://claude.ai" : Observers.userDefaults.pendingMcpReturnURL ?? "",
					(Observers.assistants.receptionist?.name ?? o3VCAssistant.assistantName).Trim());
				crossDissolvePush(o3VCMcpReturn, mcpNav);
				return;
			}
			onComplete();
		}

		/// Leaves the McpReturn screen; the client is opened only when the user asked for it.
		private void finishMcpReturn(bool openingApp) {
			// The pending client and URL are cleared on both paths so the screen isn't offered
			// again.
			Observers.userDefaults.pendingMcpReturnClient = null;
			Observers.userDefaults.pendingMcpReturnURL = null;
			if (openingApp && !isPreview && o3VCMcpReturn.returnURL is System.Uri returnURL) {
				// The launch is not awaited; onComplete runs immediately after starting it.
				_ = Windows.System.Launcher.LaunchUriAsync(returnURL);
			}
			onComplete();
		}

        public void restoreAssistant(State state) {
            if (state.assistantAvatar is { } avatar) {
                o3VCAssistant.setAvatar(avatar);
            }
            if (state.assistantVoice is { } voice) {
                o3VCAssistant.setVoice(voice);
            }
			// The name is handed to the screen and its view is loaded so the field fills from it;
			// a missing or empty name is ignored.
			if (state.assistantName is { Length: > 0 } name) {
				o3VCAssistant.restoredName = name;
				o3VCAssistant.loadViewIfNeeded(); // viewDidLoad consumes it — the field fills
			}
        }

        /// <summary>
        /// Simulated permission state, used only in preview mode.
        /// </summary>
        public NotificationsO3ViewController.Authorization previewNotificationStatus;

        public void refreshNotificationStep() {
            if (isPreview) {
				o3VCNotifications.configure(previewNotificationStatus);
                return;
            }
			// Outside preview, the screen shows authorized or denied from the OS permission alone.
			bool osOn = NotificationsObserver.osAuthorized;
			o3VCNotifications.configure(osOn ? NotificationsO3ViewController.Authorization.authorized : NotificationsO3ViewController.Authorization.denied);
        }

        private void onNotificationsTapped() {
            if (isPreview) {
                // In preview, the first tap flips the simulated permission on and refreshes the
                // screen; the next tap moves on.
                if (previewNotificationStatus == NotificationsO3ViewController.Authorization.authorized) {
                    // Already on — no need to replay the enable flow.
                    navigateAfterSkip(o3VCNotifications);
                    return;
                }
                previewNotificationStatus = NotificationsO3ViewController.Authorization.authorized;
                refreshNotificationStep();
                return;
            }
            bool osOn = NotificationsObserver.osAuthorized;
            if (osOn) {
                // Already on when this step appeared — just continue.
                Observers.notifications.toggle(true);
                navigateAfterSkip(o3VCNotifications);
                return;
            }
            // Without OS permission, this opens the app's notification settings and stays on this
            // step.
            ApplicationDaltalia.openAppSettings(AppSettingsTarget.notifications);
        }

        // MARK: - CallerID + FMF

        public string callerCode;
        /// <summary>
        /// Live user-document observer for caller verification; stopCallerListening removes it.
        /// </summary>
        private Firebase.UserDocListener callerListener;
        /// <summary>
        /// 3-second poll that backs up the observer; stopCallerListening stops it.
        /// </summary>
        private AETimer callerPoll;

		// The attempt that currently owns the validate call or the listeners. An answer that
		// arrives for any other attempt is ignored.
		private string callerAttempt = null;
		// Single-fire guard across the observer and the poll.
		private bool completingCaller = false;

        private void startCallerVerification() {
            // Only one attempt at a time, and only with a navigation stack to push onto.
            if (callerAttempt != null || o1VC.navigationController is not { } navigation) {
                return;
            }
            if (isPreview) {
                // Preview uses a fixed code and skips the server.
                callerCode = "4826";
                o3VCCallerCode.configure("4826", false);
                crossDissolvePush(o3VCCallerCode, navigation);
                return;
            }
			// A fresh id marks this attempt; callbacks compare against it, so a stale answer that
			// arrives after stopCallerListening or a newer attempt is dropped.
			string attempt = callerAttempt = Acheron.StringAcheron.uuid();
			o3VCOutbound.setDoButtonLoading(true);
			// Skip is disabled while the request runs so the user can't leave mid-request.
			o3VCOutbound.skipButton.isEnabled = false;

			// Releases the attempt and restores the buttons. callerAttempt goes back to null,
			// which lets listenForCallerVerification start an attempt of its own.
			void stopCallerVerificationWait() {
				callerAttempt = null;
				o3VCOutbound.setDoButtonLoading(false);
				o3VCOutbound.skipButton.isEnabled = true;
			}

			DaltaliaAPI.validatePhoneNumberForOutbound(
				fullName,
				phoneNumber,
				result => DispatchQueue.main.async(() => {
					if (callerAttempt != attempt) {
						return; // no longer the current attempt
					}
					stopCallerVerificationWait();
					switch (result) {
						case CallerIdVerification.Code code: {
							callerCode = code.value;
							o3VCCallerCode.configure(code.value, false);
							crossDissolvePush(o3VCCallerCode, navigation);
							break;
						}
						// Already verified: the code screen is shown in its done state and
						// completion starts right away.
						case CallerIdVerification.AlreadyVerified _: {
							callerCode = null;
							o3VCCallerCode.configure(null, true);
							crossDissolvePush(o3VCCallerCode, navigation);
							completeCallerVerification();
							break;
						}
					}
				}),
				() => DispatchQueue.main.async(() => {
					if (callerAttempt != attempt) {
						return;
					}
					stopCallerVerificationWait();
					showError(Acheron.StringAcheron.get_localized("Verification failed. Please try again."), o3VCOutbound);
				}));
        }

        /// While the caller code screen is up, watches the user doc and polls every 3 seconds —
        /// the doc each tick, the account status every other tick — until verification lands.
        public void listenForCallerVerification() {
            if (completingCaller) {
                return; // the finish is already queued
            }
			// Refreshes the screen with the current code in its waiting state.
			o3VCCallerCode.configure(callerCode, false);
            if (isPreview) {
				// Holds on the code screen for testing.
				if (System.Environment.GetCommandLineArgs().Contains("--onboarding-hold-verification")) {
					return;
				}
                // Preview completes after 3 seconds, but only if the attempt is unchanged and the
                // code screen is still on top.
                string previewAttempt = callerAttempt = StringAcheron.uuid();
                DispatchQueue.main.asyncAfter(3, () => {
					if (callerAttempt != previewAttempt || o1VC.navigationController?.topViewController != o3VCCallerCode) {
                        return;
                    }
					callerAttempt = null;
                    completeCallerVerification();
                });
                return;
            }
            // Nothing is watched without a code, as in the already-verified case, or without a
            // signed-in user.
            if (callerCode != null && Firebase.userId is string uid) {
                // Clearing any earlier observer and poll before arming new ones keeps a single set
                // running.
                stopCallerListening();
                string attempt = callerAttempt = StringAcheron.uuid();
                System.Action<Dictionary<string, object>> onUserDoc = data => DispatchQueue.main.async(() => {
                    // Completes only when the document's isOnboarded flag is true; a missing flag
                    // counts as false.
                    if (callerAttempt != attempt || data == null || !AttributesAcheron.@bool(data, "isOnboarded").GetValueOrDefault()) {
                        return;
                    }
                    completeCallerVerification();
                });
                callerListener = Firebase.observeUserDoc(uid, onUserDoc);
				bool asksTwilio = false;
                AETimer poll = new AETimer();
                // Every 3 seconds the document is fetched from the server. Because the flag starts
                // false and flips after each tick, the account status is fetched on ticks 2, 4, 6,
                // that is every 6 seconds.
                poll.configure(3, () => {
                    Firebase.fetchUserDocFromServer(uid, onUserDoc);
                    if (asksTwilio) {
                        DaltaliaAPI.fetchUserStatus(status => DispatchQueue.main.async(() => {
                            if (callerAttempt != attempt || !status.verified) {
                                return;
                            }
                            completeCallerVerification();
                        }), _ => { } /* transient: the next tick retries */);
                    }
					asksTwilio = !asksTwilio;
                });
                callerPoll = poll;
                poll.start();
                // An immediate fetch catches a verification that landed before the first tick.
                Firebase.fetchUserDocFromServer(uid, onUserDoc);
            }
        }

        public void stopCallerListening() {
            callerListener?.remove();
            callerListener = null;
            callerPoll?.stop();
            callerPoll = null;
			// Clearing the attempt makes any callback still in flight for it return early.
			callerAttempt = null;
        }

        private void completeCallerVerification() {
            // The observer, the poll and the already-verified path can all reach this; the flag
            // lets only the first through until the delayed push resets it.
            if (completingCaller) {
                return;
            }
            completingCaller = true;
            stopCallerListening();
            o3VCCallerCode.configure(callerCode, true);
            o3VCCallerCode.skipButton.isEnabled = false;
            // The 0.7 s delay leaves the done state visible before the plan step appears.
            DispatchQueue.main.asyncAfter(0.7, () => {
                callerCode = null; // don't show again
                completingCaller = false;
                o3VCCallerCode.skipButton.isEnabled = true;
                pushPlanStep();
            });
        }

        private void goBackFromCallerCode() {
            new Alert(Acheron.StringAcheron.get_localized("Go Back?"), Acheron.StringAcheron.get_localized("Going back will generate a new verification code and the current one will expire. If you haven't received a call yet, please wait a minute before going back."), Alert.Style.alert)
                .addAction(Acheron.StringAcheron.get_localized("Nevermind"), Alert.ActionStyle.cancel)
                .addAction(Acheron.StringAcheron.get_localized("Go Back"), Alert.ActionStyle.destructive, () => {
                    AENavigationController nav = o1VC.navigationController;
                    if (nav == null) {
                        return;
                    }
                    // Confirming stops listening, drops the code and returns to the outbound
                    // screen, where Next requests a new code.
                    stopCallerListening();
                    callerCode = null;
                    crossDissolvePop(o3VCOutbound, nav);
                })
                .present(o3VCCallerCode);
        }
	}
}
