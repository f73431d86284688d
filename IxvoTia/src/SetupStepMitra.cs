/*
 * Maps each SetupStep to a localized title and subtitle and gives the platform's ordered list of
 * setup steps. SetupStepView builds one page of the setup wizard for a step: a scrollable title
 * and subtitle with either a video card or a rounded icon, an Open Settings button, a Skip button
 * and a page indicator. The Settings button calls controller.openSettings, and the Skip button
 * calls controller.advanceStep. When isPromotedToNext is set, the next colorSubviews call restyles
 * Skip as Next, or as Done on the last step.
 */
using WinSize = Windows.Foundation.Size;
using System;
using System.Collections.Generic;
using Acheron;

namespace IxvoTia {
	public static class SetupStepMitra {
		/// <summary>
		/// The default arm covers doNotDisturbAllowlist and any other unlisted step. Localization
		/// is applied to whichever English string the switch selects.
		/// </summary>
		public static string get_title(this SetupStep step) {
			return (step switch {
				SetupStep.liveVoicemail => "Turn Off Live Voicemail",
				SetupStep.silenceUnknownCallers => "Silence Unknown Callers",
				SetupStep.spamFiltering => "Enable Spam Filtering",
				SetupStep.focusModeSetup => "Set Up Focus Mode",
				SetupStep.focusModeWhitelist => "Whitelist Mitra in Focus Mode",
				SetupStep.callScreening => "Turn Off Call Screening",
				SetupStep.doNotDisturbSetup => "Set Up Do Not Disturb",
				_ => "Allow Mitra in Do Not Disturb",
			}).localized;
		}

		public static string get_subtitle(this SetupStep step) {
			return (step switch {
				SetupStep.liveVoicemail => "Apple's Live Voicemail can intercept calls before Mitra gets a chance to answer. Turn it off so Mitra handles your missed calls.",
				SetupStep.silenceUnknownCallers => "Unknown callers won't ring your phone — Mitra answers them for you automatically.",
				SetupStep.spamFiltering => "Spam calls are automatically sent to voicemail where Mitra handles them for you.",
				SetupStep.focusModeSetup => "By default, all calls ring you first. If you want control over which contacts can ring you, set up Focus Mode.",
				SetupStep.focusModeWhitelist => "Add Mitra to your Focus Mode allowlist so callbacks still reach you.",
				SetupStep.callScreening => "Your phone's own assistant can answer calls before Mitra gets a chance to. In the Phone app's settings: on a Pixel, set Call Screen to Basic protection and turn off Take a Message; on a Galaxy, turn off Auto screen calls under Call screening. On other phones, turn off any call screening or automatic answering.",
				SetupStep.doNotDisturbSetup => "By default, all calls ring you first. If you want control over which contacts can ring you, set up Do Not Disturb.",
				_ => "In Do Not Disturb, allow calls from Mitra so callbacks still reach you.",
			}).localized;
		}

		/// <summary>
		/// The step is ignored, so every step gets the same button title.
		/// </summary>
		public static string get_settingsButtonTitle(this SetupStep step) {
			return "Open Settings".localized;
		}

		/// <summary>
		/// Android has three steps and every other phone has five. The list order sets the page
		/// indices and the step that counts as last, and a new list is built on each call.
		/// </summary>
		public static List<SetupStep> get_steps() {
			if (Observers.user.phoneIsAndroid) {
				return [SetupStep.callScreening, SetupStep.doNotDisturbSetup, SetupStep.doNotDisturbAllowlist];
			}
			return [SetupStep.liveVoicemail, SetupStep.silenceUnknownCallers, SetupStep.spamFiltering, SetupStep.focusModeSetup, SetupStep.focusModeWhitelist];
		}
	}

	//--------------------------------------------------------

	public class SetupStepView : AEView {
		public readonly SetupStep step;
		public SetupWizardController controller;
		readonly AEScrollView contentScrollView = new(null);
		public readonly Label titleLabel = new(null, null) { numberOfLines = 0 };
		public readonly Label subtitleLabel = new(null, null) { numberOfLines = 0 };
		public readonly SetupVideoCardView? videoCard;
		public readonly ColorView? iconView;
		readonly ImageView? glyphView;
		public readonly AEButton settingsButton = AEButtonMitra.mitraGlass(DaltaliaGlassStyle.regular);
		readonly Label settingsLabel = new(null, null);
		readonly ImageView settingsIcon = new(null) { contentMode = ImageView.ContentMode.scaleAspectFit };
		public readonly AEButton skipButton = AEButtonMitra.mitraCustom();
		public readonly PageControl pageControl = new();
		/// <summary>
		/// Only colorSubviews reads this flag, so after changing it colorSubviews must run again
		/// before the Skip title and style update.
		/// </summary>
		public bool isPromotedToNext;

		public SetupStepView(SetupStep step, SetupWizardController controller) {
			this.step = step;
			this.controller = controller;
			// Focus Mode setup and call screening get a tinted icon with a white glyph. Every
			// other named step gets a 16:9 video card with light and dark variants, so each step
			// has only one of videoCard or iconView.
			switch (step) {
				case SetupStep.liveVoicemail: videoCard = new("LiveVoicemailLight", "LiveVoicemailDark", 16.0 / 9); break;
				case SetupStep.silenceUnknownCallers: videoCard = new("SilenceUnknownCallersLight", "SilenceUnknownCallersDark", 16.0 / 9); break;
				case SetupStep.spamFiltering: videoCard = new("SpamFilteringLight", "SpamFilteringDark", 16.0 / 9); break;
				case SetupStep.focusModeSetup:
					iconView = new(ColorAcheron.rgb(0x573ade));
					glyphView = new(ImageDaltalia.daltalia("moon.fill")) { contentMode = ImageView.ContentMode.scaleAspectFit, tintColor = ColorAcheron.white };
					iconView.addSubview(glyphView);
					break;
				case SetupStep.callScreening:
					iconView = new(ColorMitra.mitraAccent);
					glyphView = new(ImageDaltalia.daltalia("PhoneIncoming")) { contentMode = ImageView.ContentMode.scaleAspectFit, tintColor = ColorAcheron.white };
					iconView.addSubview(glyphView);
					break;
				case SetupStep.doNotDisturbSetup: videoCard = new("AndroidDoNotDisturbLight", "AndroidDoNotDisturbDark", 16.0 / 9); break;
				case SetupStep.doNotDisturbAllowlist: videoCard = new("AndroidDoNotDisturbAllowlistLight", "AndroidDoNotDisturbAllowlistDark", 16.0 / 9); break;
				case SetupStep.focusModeWhitelist: videoCard = new("FocusModeLight", "FocusModeDark", 16.0 / 9); break;
			}

			addSubview(contentScrollView);
			titleLabel.text = step.get_title();
			contentScrollView.contentView.addSubview(titleLabel);
			subtitleLabel.text = step.get_subtitle();
			contentScrollView.contentView.addSubview(subtitleLabel);
			if (videoCard is { } card) {
				// When the video reports its size, the view is marked for a new layout, so
				// fittedSize is measured again.
				card.onSized = setNeedsLayout;
				contentScrollView.contentView.addSubview(card);
			}
			if (iconView is { } icon) {
				contentScrollView.contentView.addSubview(icon);
			}
			settingsLabel.text = step.get_settingsButtonTitle();
			settingsIcon.image = Image.named("OpenSettings")?.withRenderingMode(true);
			settingsButton.addSubview(settingsLabel);
			settingsButton.addSubview(settingsIcon);
			settingsButton.addAction(() => controller.openSettings());
			addSubview(settingsButton);

			skipButton.addAction(() => controller.advanceStep());
			// The Skip button is hidden on liveVoicemail, the first step of the non-Android list.
			if (step == SetupStep.liveVoicemail) { skipButton.isHidden = true; }
			addSubview(skipButton);

			// The page count and index come from the current platform's list; IndexOf returns -1
			// for a step that is not in it.
			pageControl.numberOfPages = SetupStepMitra.get_steps().Count;
			pageControl.currentPage = SetupStepMitra.get_steps().IndexOf(step);
			pageControl.hidesForSinglePage = true;
			addSubview(pageControl);
			// Pens and colors are set here, before the first layout, because layoutSubviews
			// measures text through settingsLabel.pen.
			colorSubviews();
		}

		public void prepareVideo() {
			videoCard?.prepare();
		}

		public void colorSubviews() {
			titleLabel.pen = new(FontDaltalia.medium(24 * Units.S), Theme.textBold);
			subtitleLabel.pen = new(FontDaltalia.regular(14 * Units.S), Theme.textSubtle);
			settingsButton.fillColor = Theme.backControl;
			settingsLabel.pen = new(FontDaltalia.medium(15 * Units.S), Theme.textBold);
			settingsIcon.tintColor = Theme.textBold;
			// A step is last when it equals the final entry of get_steps.
			bool isLastStep = step == SetupStepMitra.get_steps()[^1];
			skipButton.title = isPromotedToNext ? (isLastStep ? "Done".localized : "Next".localized) : "Skip".localized;
			skipButton.pen = isPromotedToNext
				? new(FontDaltalia.medium(15 * Units.S), ColorMitra.mitraAccentText)
				: new(FontDaltalia.regular(14 * Units.S), Theme.textSubtle);
			pageControl.currentPageIndicatorTintColor = ColorMitra.mitraAccent;
			pageControl.pageIndicatorTintColor = Theme.textSubtle.alpha(0.35);
		}

		public override void layoutSubviews() {
			double fullWidth = width - Units.s(40);
			// The bottom controls stack upward: the page dots are 2 from the bottom, Skip is 32,
			// and the 48-high Settings button is 68, which leaves room for the two controls below
			// it.
			pageControl.bottom(0, -Units.s(2), width, Units.s(20));
			skipButton.bottom(0, -Units.s(32), Units.s(120), Units.s(32));
			settingsButton.bottom(0, -Units.s(68), fullWidth, Units.s(48));
			settingsButton.radius = Units.s(24);
			double labelMax = fullWidth - Units.s(64);
			// The label is sized to its measured text, capped so the label and icon fit inside the
			// button. The pair (label, 6 gap, 16 icon) is centered; with fullWidth 335 and a label
			// of 100, contentWidth is 122 and the label starts at 106.5.
			double labelWidth = Math.Min(settingsLabel.pen.size(settingsLabel.text ?? "").Width, labelMax);
			double contentWidth = labelWidth + Units.s(6) + Units.s(16);
			settingsLabel.left((fullWidth - contentWidth) / 2, 0, labelWidth, Units.s(48));
			settingsIcon.left(settingsLabel.trailingEdge + Units.s(6), 0, Units.s(16), Units.s(16));
			contentScrollView.top(0, Units.s(6), width, settingsButton.topEdge - Units.s(18));
			titleLabel.top(0, 0, fullWidth, titleLabel.textHeight(fullWidth));
			subtitleLabel.top(0, titleLabel.bottomEdge + Units.s(14), fullWidth, subtitleLabel.textHeight(fullWidth));
			if (videoCard is { } card) {
				// This is the space left under the subtitle after the 18 gap and 16 bottom
				// padding, clamped to 80–235. A remainder of 300 gives 235, and a remainder of 50
				// gives 80, which then overflows and is reached by scrolling.
				double remaining = contentScrollView.height - subtitleLabel.bottomEdge - Units.s(18) - Units.s(16);
				double maxVideoHeight = Math.Max(Units.s(80), Math.Min(Units.s(235), remaining));
				WinSize fitted = card.fittedSize(fullWidth, maxVideoHeight);
				card.top(0, subtitleLabel.bottomEdge + Units.s(18), fitted.Width, fitted.Height);
				contentScrollView.contentHeight = card.bottomEdge + Units.s(16);
			}
			if (iconView is { } icon) {
				double iconTop = subtitleLabel.bottomEdge + Units.s(18);
				double remaining = contentScrollView.height - iconTop - Units.s(16);
				// The icon side is clamped to 48–120. The corner radius is 22.37% of the side, and
				// the glyph takes 40% of the side, centered.
				double iconSide = Math.Max(Units.s(48), Math.Min(Units.s(120), remaining));
				icon.top(0, iconTop, iconSide, iconSide);
				icon.cornerRadius = iconSide * 0.2237;
				glyphView?.center(0, 0, iconSide * 0.4, iconSide * 0.4);
				contentScrollView.contentHeight = icon.bottomEdge + Units.s(16);
			}
		}
	}
}
