/*
 * Drives switching call answering between off, missed and all by having the user dial carrier
 * forwarding codes one at a time, or, on the manual path, by saving the mode and showing
 * instructions. Each tap handler refreshes the carrier, may ask the user to pick a sub-carrier,
 * shows any carrier notes, and then calls handle, which builds a code queue from forwardingCodes.
 * dial works through that queue recursively: it opens the dialer and resumes when the app becomes
 * active again. The mode is written to user defaults only once the queue is empty.
 * modeBeforeDialing holds the prior mode so cancelDialing can put it back.
 */
using Acheron;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxvoTia;

public class CallAnsweringController {
	public CallAnsweringUI vc;
	/// <summary>
	/// True from the first code until the queue empties or dialing is cancelled; it blocks new taps
	/// and stops pending continuations.
	/// </summary>
	public bool isDialing;
	/// <summary>
	/// Runs only when a queue finishes, not on cancel or abort.
	/// </summary>
	public System.Action? onDialingFinished;
	/// <summary>
	/// Holds the app-active subscription between opening the dialer and the user returning.
	/// </summary>
	private IDisposable? dialObserver;
	public AnsweringMode currentMode = AnsweringMode.off;
	/// <summary>
	/// Persisted mode string captured before a change, so a cancel can restore it.
	/// </summary>
	private string modeBeforeDialing = "off";
	const string googleFiVerifiedKey = "googleFiNumberVerified";
	const string googleFiVoipPurchasedKey = "googleFiVoipNumberPurchased";

	public void tearDown() {
		dialObserver?.Dispose();
		dialObserver = null;
	}

	void beginModeChange() {
		// Captures the stored mode before any prompt appears, so cancelDialing restores it even if
		// the user backs out before dialing starts.
		modeBeforeDialing = Observers.userDefaults.callAnsweringMode;
	}

	public void cancelDialing() {
		dialObserver?.Dispose();
		dialObserver = null;
		isDialing = false;
		// currentMode is left as it was; only the persisted string is restored.
		Observers.userDefaults.callAnsweringMode = modeBeforeDialing;
		vc?.refreshSelection();
	}

	void abortPurchase() {
		cancelDialing();
		// The error is presented from the hideLoading callback so it appears after the loading
		// view is gone.
		vc?.hideLoading(() => vc?.presentError(
			"Something Went Wrong".localized,
			"Couldn't get a forwarding number. Please try again."));
	}

	void persistCurrentMode() {
		// Any mode other than missed or off is stored as "all".
		Observers.userDefaults.callAnsweringMode = currentMode switch {
			AnsweringMode.missed => "missed",
			AnsweringMode.off => "off",
			_ => "all"
		};
		DaltaliaAPI.syncCallAnsweringMode();
	}

	void dial(List<string> queue, Func<string, ForwardingDialPrompt?>? promptForCode = null) {
		// The recursion ends here: the mode is persisted only after every code has been offered,
		// and follow-up screens are shown half a second later.
		if (queue.Count == 0) {
			isDialing = false;
			persistCurrentMode();
			vc?.refreshSelection();
			switch (currentMode) {
				case AnsweringMode.missed:
					DispatchQueue.main.asyncAfter(0.5, () => vc?.presentSetupWizard(() => vc?.presentCallAnsweringTest()));
					break;
				case AnsweringMode.all:
					DispatchQueue.main.asyncAfter(0.5, () => vc?.presentCallAnsweringTest());
					break;
			}
			onDialingFinished?.Invoke();
			return;
		}
		var star = queue[0];
		// Each step hands a shorter copy to the next call, so the caller's list is never changed.
		var remaining = queue.Skip(1).ToList();
		isDialing = true;
		// ForwardingDialPrompt is a record, so whatever prompt is chosen, with sets the code field
		// to the string about to be dialed; a null from promptForCode falls back to the default
		// prompt.
		var prompt = (promptForCode?.Invoke(star) ?? defaultDialPrompt()) with { code = star };
		vc?.presentDialCodePrompt(prompt, launchDialer => {
			// A false answer skips this code without dialing it and moves on to the next one.
			if (!launchDialer) {
				dial(remaining, promptForCode);
				return;
			}
			// Progress resumes only when the app becomes active again, which is when the user
			// returns from the dialer.
			dialObserver = NotificationCenter.publisher(ApplicationLifecycle.didBecomeActive).subscribe(_ => {
				dialObserver?.Dispose();
				dialObserver = null;
				// The delayed step checks isDialing again, so a cancelDialing during the delay
				// stops the queue.
				DispatchQueue.main.asyncAfter(0.4, () => { if (isDialing) dial(remaining, promptForCode); });
			});
			// Escaping keeps characters such as # from being read as a URI fragment.
			if (Uri.TryCreate("tel:" + Uri.EscapeDataString(star), UriKind.Absolute, out var uri))
				ApplicationDaltalia.openDaltalia(uri);
			else
				isDialing = false;
		});
	}

	public void handle(AnsweringMode option, ForwardingCodes codes) {
		if (isDialing) return;
		var previousMode = Observers.userDefaults.callAnsweringMode;
		// This is set again here because handle can be reached without a tap handler.
		modeBeforeDialing = previousMode;
		// Off codes depend on the mode being left, so the previous stored string is passed in.
		var queue = option == AnsweringMode.off ? codes.offCodes(previousMode) : codes.codes(option);
		// Moving directly between missed and all first clears the old forwarding, so its off codes
		// go ahead of the new codes.
		bool switchingBetweenActive = (option == AnsweringMode.missed && previousMode == "all") ||
									  (option == AnsweringMode.all && previousMode == "missed");
		var offCodeSet = new HashSet<string>();
		if (switchingBetweenActive) {
			var offCodes = codes.offCodes(previousMode);
			offCodeSet = offCodes.ToHashSet();
			queue = [.. offCodes, .. queue];
		}
		bool showTMobilePrompts = shouldShowDialPrompt(option);
		if (switchingBetweenActive || showTMobilePrompts) {
			bool shownOffPrompt = false;
			bool shownNewModePrompt = false;
			// Prompt choice per code: the first off code gets the turn-off prompt. When the
			// carrier prompts apply, every later code goes to promptForTMobileMissedCode and the
			// set-up-new-mode prompt is never reached. Otherwise, only the first new-mode code
			// gets that prompt, and all other codes get the default.
			dial(queue, code => {
				if (!shownOffPrompt && offCodeSet.Contains(code)) { shownOffPrompt = true; return turnOffForwardingPrompt(); }
				if (showTMobilePrompts) return promptForTMobileMissedCode(code);
				if (switchingBetweenActive && !shownNewModePrompt && !offCodeSet.Contains(code)) { shownNewModePrompt = true; return turnOnNewModePrompt(); }
				return null;
			});
		} else {
			dial(queue);
		}
	}

	ForwardingDialPrompt defaultDialPrompt() => new(
		step: "",
		title: "Dial This Code".localized,
		description: "Continue opens the Phone app with the code filled in. Just press call. Your carrier sends it straight back; nothing rings.".localized,
		imageAssetName: "PhoneForwarding",
		showsNevermind: true);

	ForwardingDialPrompt turnOffForwardingPrompt() => new(
		step: "",
		title: "Turn Off Call Answering".localized,
		description: "To switch modes, your current call answering needs to be turned off first. We'll reset it and then set up the new mode.".localized,
		imageAssetName: "PhoneForwarding",
		showsNevermind: true);

	ForwardingDialPrompt turnOnNewModePrompt() => new(
		step: "",
		title: "Set Up New Mode".localized,
		description: "Your previous call answering has been turned off. Now we'll set up your new call answering mode.".localized,
		imageAssetName: "PhoneForwarding",
		showsNevermind: true);

	string getDestination() {
		string number = Observers.user.voip_number;
		// Only a leading "+1" is stripped: "+15550100" becomes "5550100", and other prefixes are
		// kept as they are.
		return number.StartsWith("+1", StringComparison.Ordinal) ? number[2..] : number;
	}

	public ForwardingCodes getForwardingCodes() => forwardingCodes(Observers.user.carrier_name, getDestination());

	/// <summary>
	/// Step prompts are used only for missed mode on the isTMobileNetwork family.
	/// </summary>
	bool shouldShowDialPrompt(AnsweringMode option) =>
		option == AnsweringMode.missed && isTMobileCarrierFamily(Observers.user.carrier_name);

	/// <summary>
	/// Matches by substring, so the destination digits after each pattern don't matter; any other
	/// code returns null and gets the default prompt.
	/// </summary>
	ForwardingDialPrompt? promptForTMobileMissedCode(string code) {
		if (code.Contains("**61*1")) return new ForwardingDialPrompt(
			step: "Step 1/3".localized,
			title: "If You Don't Pick Up".localized,
			description: "We'll set up call answering for calls you miss because you didn't answer in time.".localized,
			imageAssetName: "CallAnsweringNoPickup",
			showsNevermind: true);
		if (code.Contains("**62*1")) return new ForwardingDialPrompt(
			step: "Step 2/3".localized,
			title: "If Your Phone Can't Be Reached".localized,
			description: "We'll set up call answering for times your phone is off, has no signal, or is in airplane mode.".localized,
			imageAssetName: "CallAnsweringNoSignal",
			showsNevermind: true);
		if (code.Contains("**67*1")) return new ForwardingDialPrompt(
			step: "Step 3/3".localized,
			title: "If You're Already On a Call".localized,
			description: "We'll set up call answering for calls that come in while you're talking to someone else.".localized,
			imageAssetName: "CallAnsweringOnCall",
			showsNevermind: true);
		return null;
	}

	bool isTMobileCarrierFamily(string carrier) => isTMobileNetwork(carrier.ToLowerInvariant());

	/// <summary>
	/// Plain substring checks on an already lowercased name, so callers must lowercase first, as
	/// isTMobileCarrierFamily and forwardingCodes do.
	/// </summary>
	public static bool isTMobileNetwork(string c) =>
		c.Contains("t-mobile") || c.Contains("tmobile") || c.Contains("metro") ||
		c.Contains("mint") || c.Contains("ultra mobile") || c.Contains("assurance") ||
		c.Contains("connect by t-mobile") || c.Contains("simple mobile") || c.Contains("tello") ||
		c.Contains("google fi") || c.Contains("q link") || c.Contains("ting") || c.Contains("lycamobile") ||
		c.Contains("lyca") || c.Contains("consumer cellular") || c.Contains("walmart family") || c.Contains("family mobile") ||
		c.Contains("boost") || c.Contains("textnow") || c.Contains("red pocket") || c.Contains("us mobile") ||
		c.Contains("good2go") || c.Contains("gotalk") || c.Contains("go talk") || c.Contains("reach mobile") ||
		c.Contains("kroger") || c.Contains("gen mobile") || c.Contains("optimum") || c.Contains("freeup") ||
		c.Contains("free up");

	static ForwardingCodes forwardingCodes(string carrier, string destination) {
		var c = carrier.ToLowerInvariant();
		// Checks run in order and the first match wins; names that match nothing get the last,
		// generic set.
		if (c.Contains("verizon") || c.Contains("u.s. cellular") || c.Contains("usc")) return new ForwardingCodes(
			allOn: [$"*72{destination}"],
			busyOn: [$"*71{destination}"],
			allOff: ["*73"]);
		if (c.Contains("jio")) return new ForwardingCodes(
			allOn: [$"*401*{destination}"],
			busyOn: [$"*403*{destination}", $"*405*{destination}", $"*409*{destination}"],
			allOff: ["*402", "*404", "*406", "*410", "*413"]);
		if (c.Contains("airtel")) return new ForwardingCodes(
			allOn: [$"*21*{destination}#"],
			busyOn: [$"*61*{destination}#", $"*62*{destination}#", $"*67*{destination}#"],
			allOff: ["##21#", "##61#", "##62#", "##67#"]);
		if (c.Contains("vodafone") || c.Contains("idea") || c.Trim() == "vi") return new ForwardingCodes(
			allOn: [$"*21*{destination}#"],
			busyOn: [$"*61*{destination}#", $"*62*{destination}#", $"*67*{destination}#"],
			allOff: ["##002#", "##21#", "##61#", "##62#", "##67#"]);
		if (c.Contains("bsnl") || c.Contains("mtnl")) return new ForwardingCodes(
			allOn: [$"*21*{destination}#"],
			busyOn: [$"*61*{destination}#", $"*62*{destination}#", $"*67*{destination}#"],
			allOff: ["##002#", "##21#", "##61#", "##62#", "##67#"]);
		// Matches the exact name "au" or any name containing "au " followed by a space, not every
		// name containing those two letters.
		if (c.Contains("kddi") || c == "au" || c.Contains("au ")) return new ForwardingCodes(
			allOn: ["1424"],
			busyOn: ["1422"],
			allOff: ["1420"]);
		if (c.Contains("telstra")) return new ForwardingCodes(
			allOn: [$"**21*{destination}*10#"],
			busyOn: [$"**004*{destination}*10#"],
			allOff: ["##002#"]);
		// This family test runs only after every earlier carrier check has failed.
		if (isTMobileNetwork(c)) {
			var codes = new ForwardingCodes(
				allOn: [$"**21*1{destination}#"],
				busyOn: [$"**61*1{destination}#", $"**62*1{destination}#", $"**67*1{destination}#"],
				allOff: ["##21#", "##004#"]) {
			// The constructor's off-for-all list is overridden. On this family, turning off all uses
			// "##21#" alone and turning off missed uses "##004#" alone.
			offForAll = ["##21#"],
			offForMissed = ["##004#"] };
			return codes;
		}
		return new ForwardingCodes(
			allOn: [$"**21*{destination}#"],
			busyOn: [$"**004*{destination}#"],
			allOff: ["##002#"]);
	}

	bool needsCarrierDisambiguation() {
		var c = Observers.user.carrier_name.ToLowerInvariant();
		// A "(" means a suffix was already added by updateCarrierIfNeeded, so the question is not
		// asked again: "T-Mobile" needs it, "T-Mobile (Standard)" does not.
		bool isTMobileFamily = c.Contains("t-mobile") || c.Contains("tmobile");
		bool hasMVNO = c.Contains('(');
		return isTMobileFamily && !hasMVNO;
	}

	void updateCarrierIfNeeded(string selectedMVNO) {
		var current = Observers.user.carrier_name;
		// Leaves names that already have a suffix unchanged, so repeated selections never stack
		// suffixes.
		if (current.Contains('(')) return;
		var c = selectedMVNO.ToLowerInvariant();
		// Picking the base family stores " (Standard)"; any other pick is stored as given, for
		// example "Carrier" plus "Other" becomes "Carrier (Other)".
		string suffix = (c.Contains("t-mobile") || c.Contains("tmobile")) ? "Standard" : selectedMVNO;
		var newName = current + " (" + suffix + ")";
		// On success the user is reloaded from the first fetched record; failure is ignored, and
		// the flow goes on with the selection either way.
		DaltaliaAPI.setCarrierName(newName, () => {
			DaltaliaAPI.fetchUsers(raws => {
				if (raws.Count == 0) return;
				var user = new User(raws[0]);
				Observers.user.loadObserveds([user]);
			});
		}, () => { });
	}

	bool isGoogleFi(string carrier) => carrier.ToLowerInvariant().Contains("google fi");

	void proceedWithMissedCalls() {
		// currentMode must be set before handle, because dial persists currentMode when the queue
		// ends.
		currentMode = AnsweringMode.missed;
		handle(AnsweringMode.missed, getForwardingCodes());
	}

	void showGoogleFiFlow(System.Action onContinue) {
		// Once the verification flag is stored, later runs go straight to the note.
		if (UserDefaults.standard.@bool(googleFiVerifiedKey)) {
			showVerificationNote();
			return;
		}
		vc?.presentGoogleFiVerification(
			onNext: () => {
				UserDefaults.standard.set(true, googleFiVerifiedKey);
				showVerificationNote();
			},
			onCancel: cancelDialing);
		return;
		void showVerificationNote() {
			vc?.presentCarrierNote(
				"On Google Fi, if you decline an incoming call, it will go to your regular voicemail instead of Daltalia. To let Daltalia answer, silence the call and let it keep ringing instead of declining it.".localized,
				onContinue,
				cancelDialing);
		}
	}

	void startMissedFlow(string selectedCarrier) {
		if (!isGoogleFi(selectedCarrier)) {
			withCarrierNote(selectedCarrier, proceedWithMissedCalls);
			return;
		}
		// The purchase runs only once per install, tracked by a user-defaults flag.
		if (UserDefaults.standard.@bool(googleFiVoipPurchasedKey)) {
			showGoogleFiFlow(proceedWithMissedCalls);
			return;
		}
		vc?.showLoading("Configuring forwarding number…".localized);
		DaltaliaAPI.purchaseUSCAVOIPNumber(selectedCarrier, Observers.user.phoneNumber, () => {
			// The flag is set before the user fetch, so an empty fetch that aborts still skips the
			// purchase next time.
			UserDefaults.standard.set(true, googleFiVoipPurchasedKey);
			DaltaliaAPI.fetchUsers(raws => {
				if (raws.Count == 0) {
					abortPurchase();
					return;
				}
				Observers.user.loadObserveds([new User(raws[0])]);
				vc?.hideLoading(() => showGoogleFiFlow(proceedWithMissedCalls));
			});
		}, abortPurchase);
	}

	void withCarrierNote(string carrier, System.Action proceed) {
		// Only names containing "metro" get the note; any other carrier proceeds at once.
		if (!carrier.ToLowerInvariant().Contains("metro")) {
			proceed();
			return;
		}
		vc?.presentCarrierNote(
			"Metro by T-Mobile may need call forwarding added to your plan before these codes work. Add it in the MyMetro app or by calling 611, then continue.".localized,
			proceed,
			cancelDialing);
	}

	void withCurrentCarrier(System.Action proceed) {
		if (!DaltaliaAPI.canSyncCarrier) {
			proceed();
			return;
		}
		vc?.showLoading("Setting up…".localized);
		// Both outcomes hide loading and proceed, so a failed lookup continues with the stored
		// carrier name.
		DaltaliaAPI.lookupCarrier(
			success: () => Observers.user.refreshUser(() => vc?.hideLoading(proceed)),
			failure: () => DispatchQueue.main.async (() => vc?.hideLoading(proceed)));
	}

	public void onMissedTapped() {
		if (isDialing) return;
		beginModeChange();
		// The manual path saves the mode at once, with no codes dialed, and opens the setup wizard
		// after the instructions.
		if (Daltalia.usesManualCallForwarding) {
			currentMode = AnsweringMode.missed;
			persistCurrentMode();
			vc?.refreshSelection();
			vc?.presentCarrierForwardingInstructions(AnsweringMode.missed, () => vc?.presentSetupWizard(null));
			return;
		}
		withCurrentCarrier(() => {
			if (needsCarrierDisambiguation()) {
				// The picked name, not the stored carrier, decides which missed-call path follows.
				vc?.presentCarrierSelection(Observers.user.carrier_name, selectedMVNO => {
					updateCarrierIfNeeded(selectedMVNO);
					startMissedFlow(selectedMVNO);
				});
			} else {
				startMissedFlow(Observers.user.carrier_name);
			}
		});
	}

	public void onOffTapped() {
		// The isDialing guard runs after the carrier lookup, so a tap while codes are still being
		// dialed leaves the mode that is being set.
		beginModeChange();
		// As with the other taps, the manual path persists immediately and dials nothing.
		if (Daltalia.usesManualCallForwarding) {
			currentMode = AnsweringMode.off;
			persistCurrentMode();
			vc?.refreshSelection();
			vc?.presentCarrierForwardingInstructions(AnsweringMode.off, null);
			return;
		}
		withCurrentCarrier(() => {
			if (isDialing) return;
			currentMode = AnsweringMode.off;
			handle(AnsweringMode.off, getForwardingCodes());
		});
	}

	public void onAllTapped() {
		if (isDialing) return;
		beginModeChange();
		// The manual path skips the carrier lookup; start checks the flag again, so it also skips
		// disambiguation.
		if (Daltalia.usesManualCallForwarding) { start(); return; }
		withCurrentCarrier(start);
		return;

		void start() {
			if (!Daltalia.usesManualCallForwarding && needsCarrierDisambiguation()) {
				vc?.presentCarrierSelection(Observers.user.carrier_name, selectedMVNO => {
					updateCarrierIfNeeded(selectedMVNO);
					proceed(selectedMVNO);
				});
			} else {
				proceed(Observers.user.carrier_name);
			}
		}

		void proceed(string carrier) {
			// currentMode changes only after the user accepts the warning; declining leaves the
			// mode untouched.
			vc?.presentAnswerAllWarning(() => {
				currentMode = AnsweringMode.all;
				if (Daltalia.usesManualCallForwarding) {
					persistCurrentMode();
					vc?.refreshSelection();
					vc?.presentCarrierForwardingInstructions(AnsweringMode.all, null);
					return;
				}
				// The carrier note uses the picked name, but getForwardingCodes still reads the
				// stored carrier name.
				withCarrierNote(carrier, () => handle(AnsweringMode.all, getForwardingCodes()));
			});
		}
	}
}
