/*
 * Two stages share one view, each in its own container that fills it, and the calling stage starts
 * hidden. Start asks the API to check the user's number. A code result shows the code, attaches a
 * listener to the user's Firebase document and crossfades to the calling stage. An
 * already-verified result skips ahead. When the document reports isOnboarded as true, or the
 * number is already verified, finishVerified stops listening, refreshes the user data, then
 * dismisses and runs onVerified. The listener is also removed on teardown. Fonts are set in every
 * layout pass, and backgrounds and tints are set on load and on theme change.
 */
using Acheron;
namespace IxvoTia;

/// <summary>
/// Sheet that verifies the user's number as caller ID. It explains what changes, shows the code to enter
/// on the incoming call, and then watches for the server to flag the user.
/// </summary>
public class VerifyCallerIdViewController : AEViewController
{
	/// <summary>
	/// The listener is non-null only while watching, and handleVerified uses that as its guard.
	/// </summary>
	Firebase.UserDocListener listener;
	public System .Action onVerified;

	AEView verifyContainer = new AEView();
	AEScrollView verifyScrollView = new AEScrollView(null);
	Label verifyTitleLabel = new Label(null, null);
	Label verifyNoteLabel = new Label(null, null);
	VerifyItemView checkItem1 = new VerifyItemView(StringAcheron.localized("People see your number when Daltalia calls"));
	VerifyItemView checkItem2 = new VerifyItemView(StringAcheron.localized("Your own calls are never affected"));
	/// <summary>
	/// The third item starts with empty text and is filled only when a restriction note exists.
	/// Otherwise it is hidden and takes no space in layout.
	/// </summary>
	VerifyItemView checkItem3 = new VerifyItemView("");
	AEButton startButton = AEButtonMitra.mitraGlass(DaltaliaGlassStyle.regular);
	AEButton cancelButton = AEButtonMitra.mitraSystem();

	AEView callingContainer = new AEView();
	AEScrollView callingScrollView = new AEScrollView(null);
	Label callingTitleLabel = new Label(null, null);
	Label callingNoteLabel = new Label(null, null);
	AEView codeDisplayBg = new AEView();
	Label codeLabel = new Label(null, null);

	public static VerifyCallerIdViewController sheet(AEViewController presenter)
	{
		// A fresh controller set to page-sheet style is returned, and the caller presents it.
		return new VerifyCallerIdViewController { modalPresentationStyle = ModalPresentationStyle.pageSheet };
	}

	public override void viewDidLoad()
	{
		base.viewDidLoad();
		/// stage 1 ///
		ViewAcheron.addSubview(view, verifyContainer);
		ViewAcheron.addSubview(verifyContainer, verifyScrollView);
		verifyTitleLabel.text = StringAcheron.localized("Verify Caller ID");
		verifyTitleLabel.numberOfLines = 0;
		ViewAcheron.addSubview(verifyScrollView.contentView, verifyTitleLabel);
		verifyNoteLabel.text = StringAcheron.localized("Daltalia can dial out to anyone from your number so people actually pick up. You'll get a quick call — enter the code and you're done.");
		verifyNoteLabel.numberOfLines = 0;
		ViewAcheron.addSubview(verifyScrollView.contentView, verifyNoteLabel);
		// A null note fails this pattern, so the third item is hidden.
		if (Daltalia.callerIdRestrictionNote is string restrictionNote) {
			checkItem3.label.text = restrictionNote;
		} else {
			ViewAcheron.set_isHidden(checkItem3, true);
		}
		foreach (VerifyItemView checkItem in new VerifyItemView[] { checkItem1, checkItem2, checkItem3 }) {
			ViewAcheron.addSubview(verifyScrollView.contentView, checkItem);
		}
		startButton.title = StringAcheron.localized("Start Verification");
		startButton.titleLabel.numberOfLines = 2;
		startButton.addAction(onStartTapped);
		ViewAcheron.addSubview(verifyContainer, startButton);
		/// stage 2 ///
		ViewAcheron.set_isHidden(callingContainer, true);
		ViewAcheron.addSubview(view, callingContainer);
		ViewAcheron.addSubview(callingContainer, callingScrollView);
		callingTitleLabel.text = StringAcheron.localized("We're calling you");
		callingTitleLabel.numberOfLines = 0;
		ViewAcheron.addSubview(callingScrollView.contentView, callingTitleLabel);
		callingNoteLabel.text = StringAcheron.localized("When prompted, enter this code on your dialpad.\nStay on the call until you hear the confirmation.");
		callingNoteLabel.numberOfLines = 0;
		ViewAcheron.addSubview(callingScrollView.contentView, callingNoteLabel);
		ViewAcheron.addSubview(callingScrollView.contentView, codeDisplayBg);
		ViewAcheron.addSubview(codeDisplayBg, codeLabel);
		/// both stages share one Later button, anchored at the bottom ///
		cancelButton.title = StringAcheron.localized("Later");
		ViewAcheron.addSubview(view, cancelButton);
		// Later dismisses with no completion, so onVerified does not run.
		cancelButton.addAction(() => dismiss(true, null));
		colorSubviews();
	}

	public override void themeDidChange()
	{
		colorSubviews();
	}

	public override void viewDidLayoutSubviews()
	{
		base.viewDidLayoutSubviews();
		ViewAcheron.topLeft(verifyContainer, 0, 0, ViewAcheron.get_width(view), ViewAcheron.get_height(view));
		ViewAcheron.topLeft(callingContainer, 0, 0, ViewAcheron.get_width(view), ViewAcheron.get_height(view));
		// Fonts and text colours are rebuilt on every layout pass from Units.S and Theme.
		// colorSubviews only sets backgrounds and tints.
		verifyTitleLabel.pen = new Pen(FontDaltalia.book(22 * Units.S), Theme.textTitle, Alignment.center);
		verifyNoteLabel.pen = new Pen(FontDaltalia.regular(14 * Units.S), Theme.textSubtle, Alignment.center);
		startButton.pen = new Pen(FontDaltalia.medium(17 * Units.S), Theme.textTitle, Alignment.center);
		cancelButton.pen = new Pen(FontDaltalia.medium(16 * Units.S), Theme.textSubtle, Alignment.center);
		callingTitleLabel.pen = new Pen(FontDaltalia.book(22 * Units.S), Theme.textTitle, Alignment.center);
		callingNoteLabel.pen = new Pen(FontDaltalia.regular(14 * Units.S), Theme.textSubtle, Alignment.center);
		codeLabel.pen = new Pen(FontDaltalia.medium(42 * Units.S), Theme.textTitle, Alignment.center);
		// The Later button is placed first because both stages measure against it. Its top sits 52
		// units above the bottom inset. The Start button's bottom is 64 above, leaving a 12-unit
		// gap between them.
		ViewAcheron.bottom(cancelButton, 0, -(safeAreaInsets.bottom + Units.s(8)), ViewAcheron.get_width(view) - Units.s(64), Units.s(44));
		/// stage 1: button stacked above Later ///
		ViewAcheron.bottom(startButton, 0, -(safeAreaInsets.bottom + Units.s(64)), ViewAcheron.get_width(view) - Units.s(64), Units.s(50));
		// The scroll view starts 16 units down and is 24 units shorter than the start button's
		// top, so it ends 8 units above that button.
		ViewAcheron.top(verifyScrollView, 0, Units.s(16), ViewAcheron.get_width(view), ViewAcheron.get_topEdge(startButton) - Units.s(24));
		// Text heights are rounded up to whole units before use as frame heights.
		ViewAcheron.top(verifyTitleLabel, 0, Units.s(16), ViewAcheron.get_width(view) - Units.s(64), Math.Ceiling(verifyTitleLabel.textHeight(ViewAcheron.get_width(view) - Units.s(64))));
		ViewAcheron.top(verifyNoteLabel, 0, ViewAcheron.get_bottomEdge(verifyTitleLabel) + Units.s(8), ViewAcheron.get_width(view) - Units.s(64), Math.Ceiling(verifyNoteLabel.textHeight(ViewAcheron.get_width(view) - Units.s(64))));
		// Each check item gets a fixed 306-unit width, centred, and its height comes from fitting
		// to that width.
		ViewAcheron.top(checkItem1, 0, ViewAcheron.get_bottomEdge(verifyNoteLabel) + Units.s(16), Units.s(306), checkItem1.fittingHeight(Units.s(306)));
		ViewAcheron.top(checkItem2, 0, ViewAcheron.get_bottomEdge(checkItem1) + Units.s(8), Units.s(306), checkItem2.fittingHeight(Units.s(306)));
		// A hidden third item gets neither the 8-unit gap nor any height, so the content ends just
		// below checkItem2.
		ViewAcheron.top(checkItem3, 0, ViewAcheron.get_bottomEdge(checkItem2) + (ViewAcheron.get_isHidden(checkItem3) ? 0 : Units.s(8)), Units.s(306), ViewAcheron.get_isHidden(checkItem3) ? 0 : checkItem3.fittingHeight(Units.s(306)));
		// The content height is the last item's bottom edge plus 16, so the content scrolls when
		// it is taller than the scroll view.
		verifyScrollView.contentHeight = ViewAcheron.get_bottomEdge(checkItem3) + Units.s(16);
		/// stage 2 ///
		ViewAcheron.top(callingScrollView, 0, Units.s(16), ViewAcheron.get_width(view), ViewAcheron.get_topEdge(cancelButton) - Units.s(24));
		ViewAcheron.top(callingTitleLabel, 0, Units.s(16), ViewAcheron.get_width(view) - Units.s(64), Math.Ceiling(callingTitleLabel.textHeight(ViewAcheron.get_width(view) - Units.s(64))));
		ViewAcheron.top(callingNoteLabel, 0, ViewAcheron.get_bottomEdge(callingTitleLabel) + Units.s(8), ViewAcheron.get_width(view) - Units.s(64), Math.Ceiling(callingNoteLabel.textHeight(ViewAcheron.get_width(view) - Units.s(64))));
		ViewAcheron.top(codeDisplayBg, 0, ViewAcheron.get_bottomEdge(callingNoteLabel) + Units.s(20), ViewAcheron.get_width(view) - Units.s(64), Units.s(90));
		ViewAcheron.set_cornerRadius(codeDisplayBg, Units.s(20));
		// The code label fills its rounded background, and its centred pen keeps the code
		// horizontally centred.
		ViewAcheron.topLeft(codeLabel, 0, 0, ViewAcheron.get_width(codeDisplayBg), ViewAcheron.get_height(codeDisplayBg));
		callingScrollView.contentHeight = ViewAcheron.get_bottomEdge(codeDisplayBg) + Units.s(16);
	}


	public override void teardown()
	{
		base.teardown();
		stopListening();
	}

	void showCallingStage()
	{
		// The alpha is set to zero before the container is unhidden, so it fades in instead of
		// flashing in.
		ViewAcheron.set_alpha(callingContainer, 0);
		ViewAcheron.set_isHidden(callingContainer, false);
		// Over 0.3 seconds the two stages crossfade. The completion then hides the verify stage
		// and resets its alpha to 1, so it is opaque again if it is ever unhidden.
		ViewAnimation.animate(0.3, crossfadeToCallingStage, hideVerifyStage);
	}

	void crossfadeToCallingStage()
	{
		ViewAcheron.set_alpha(verifyContainer, 0);
		ViewAcheron.set_alpha(callingContainer, 1);
	}

	void hideVerifyStage()
	{
		ViewAcheron.set_isHidden(verifyContainer, true);
		ViewAcheron.set_alpha(verifyContainer, 1);
	}

	void onStartTapped()
	{
		// The button is disabled while the request runs, and both the result callback and the
		// failure callback turn it back on.
		startButton.isEnabled = false;
		startButton.title = StringAcheron.localized("Verifying…");
		DaltaliaAPI.validatePhoneNumberForOutbound(Observers.user.name, Observers.user.phoneNumber,
			result =>
			{
				// Both callbacks move to the main queue before they touch any views.
				DispatchQueue.main.async(() =>
				{
					startButton.isEnabled = true;
					startButton.title = StringAcheron.localized("Start Verification");
					// Any result other than these two cases leaves the sheet on stage 1 with the
					// button restored.
					switch (result) {
						case CallerIdVerification.Code code:
							codeLabel.text = code.value;
							// The listener is attached before the stage changes, so a flag set
							// while the animation runs is still seen.
							startListening();
							showCallingStage();
							break;
						case CallerIdVerification.AlreadyVerified:
							finishVerified();
							break;
					}
				});
			},
			() => DispatchQueue.main.async(showVerificationFailed));
	}

	void showVerificationFailed()
	{
		startButton.isEnabled = true;
		startButton.title = StringAcheron.localized("Start Verification");
		new Alert(StringAcheron.localized("Error"), StringAcheron.localized("Verification failed. Please try again."), Alert.Style.alert)
			.addAction(StringAcheron.localized("OK"), Alert.ActionStyle.@default, null)
			.present(this);
	}

	void startListening()
	{
		stopListening();
		var uid = Firebase.userId;
		// Without a signed-in user id, no listener is attached.
		if (uid == null) return;
		listener = Firebase.observeUserDoc(uid,
			(Dictionary<string, object> data) =>
			{
				if (data == null) return;
				// Only an explicit true value finishes verification. A missing or false flag does
				// nothing.
				if (AttributesAcheron.@bool(data, "isOnboarded") == true) handleVerified();
			});
	}

	void handleVerified()
	{
		// finishVerified clears listener, so any snapshot that arrives afterwards is ignored and
		// cannot dismiss the sheet a second time.
		if (listener == null) return;
		finishVerified();
	}

	void finishVerified()
	{
		// Listening stops first, so the listener field is null before any later snapshot could
		// arrive.
		stopListening();
		DispatchQueue.main.async(() =>
		{
			// User data is refreshed first, and the dismiss happens in its callback. onVerified is
			// passed as the dismiss completion, so it runs after the sheet is gone.
			Observers.user.fetchFirebaseUserData(() => dismiss(true, onVerified));
		});
	}

	void stopListening()
	{
		// Clearing the field after removal lets this be called again with no effect, as
		// startListening and teardown both do.
		listener?.remove();
		listener = null;
	}

	void colorSubviews()
	{
		ViewAcheron.set_backgroundColor(view, Theme.backMain);
		// The check icons use the accent colour instead of a theme colour.
		foreach (VerifyItemView item in new VerifyItemView[] { checkItem1, checkItem2, checkItem3 })
			item.imageView.tintColor = ColorMitra.mitraAccent;
		startButton.fillColor = Theme.backControl;
		startButton.tintColor = Theme.textTitle;
		ViewAcheron.set_backgroundColor(codeDisplayBg, Theme.backControl);
	}
}
