/*
 * The first onboarding screen shows a logo, a tagline, two sign-in buttons and legal text with
 * links, over a full-screen background video that the controller owns. Button taps are forwarded
 * to controller, which must be set before the view loads because waveView reads it. setAuthLoading
 * disables both buttons while a sign-in runs. It also swaps the tapped button's title and keeps
 * the old one so it can be restored. Layout stacks everything in one centered column whose width
 * is min(340 scaled units, view width − 48 scaled units).
 */
using Acheron;
using System;
using Windows.UI;

namespace IxvoTia;

public class O1ViewController : AEViewController
{
	public OnboardingController controller;

	readonly ImageView titleView;
	readonly AttributedLabel taglineLabel;
	readonly AttributedLabel legalLabel;

	public readonly AEButton appleButton;
	readonly ImageView appleIcon;
	public readonly AEButton continueButton;
	readonly ImageView phoneIcon;
	AEButton loadingAuthButton;
	string savedAuthTitle;

	/// <summary>
	/// The video view belongs to the controller, so viewWillAppear re-inserts it each time at index
	/// 0, behind the other subviews, instead of adding it once in viewDidLoad.
	/// </summary>
	VideoView waveView => controller.sharedWaveView;

	static AttributedString tagline()
	{
		AttributedString s = new AttributedString();
		// Splitting on '*' makes text between asterisks italic: even-indexed pieces use the
		// regular book font and odd-indexed pieces use italic. For example, "a *b* c" splits into
		// "a ", "b" and " c", and only "b" is italic. A string with no asterisks yields a single
		// plain piece.
		string[] parts = "Calls handled\nyour way".localized.Split('*');
		for (int i = 0; i < parts.Length; i++)
		{
			s.append(parts[i], new TextAttributes
			{
				font = i % 2 == 0 ? FontDaltalia.book(36 * Units.S) : FontDaltalia.bookItalic(36 * Units.S),
				color = ColorMitra.mitraBlack,
				paragraph = new ParagraphStyle { alignment = Alignment.center }
			});
		}
		return s;
	}

	static AttributedString legalText()
	{
		// Both link runs copy these attributes with `with` and add only a link and an underline,
		// so just those two phrases are tappable and the rest stays plain.
		TextAttributes a = new TextAttributes
		{
			font = FontDaltalia.regular(13 * Units.S),
			color = ColorMitra.mitraWhite,
			paragraph = new ParagraphStyle { alignment = Alignment.center }
		};
		AttributedString s = new AttributedString("By continuing, you agree to the ".localized, a);
		s.append("Terms of Use".localized, a with { link = new Uri("https://www.app-legal.example/terms-of-use"), underline = true });
		s.append(" & ".localized, a);
		s.append("Privacy Policy".localized, a with { link = new Uri("https://www.app-legal.example/privacy-policy"), underline = true });
		return s;
	}

	public O1ViewController()
	{
		titleView = new ImageView(Daltalia.brandLogoImage) { contentMode = ImageView.ContentMode.scaleAspectFit, tintColor = ColorAcheron.black };
		taglineLabel = new AttributedLabel { numberOfLines = 3 };
		legalLabel = new AttributedLabel { numberOfLines = 0 };
		appleButton = AEButtonMitra.mitraGlass();
		appleIcon = new ImageView(ImageDaltalia.daltalia("apple.logo"))
		{
			contentMode = ImageView.ContentMode.scaleAspectFit,
			tintColor = ColorMitra.mitraWhite,
			IsHitTestVisible = false
		};
		continueButton = AEButtonMitra.mitraGlass();
		phoneIcon = new ImageView(ImageDaltalia.daltalia("PhoneUp")?.withRenderingMode(true))
		{
			contentMode = ImageView.ContentMode.scaleAspectFit,
			tintColor = ColorMitra.mitraWhite,
			IsHitTestVisible = false
		};
	}

	/// <summary>Spins any auth button (Apple or phone) with a loading title; restores on
	/// failure/cancel.</summary>
	public void setAuthLoading(bool loading, AEButton on = null)
	{
		foreach (AEButton b in new[] { appleButton, continueButton }) b.isEnabled = !loading;
		// A target button is needed to swap a title. Calling with loading true and no button only
		// disables both buttons.
		if (loading && on != null)
		{
			loadingAuthButton = on;
			savedAuthTitle = on.title;
			ViewAnimation.transition(on, 0.25, () => on.title = "Continuing...".localized);
		}
		else if (!loading && loadingAuthButton is { } og && savedAuthTitle is { } t)
		{
			ViewAnimation.transition(og, 0.25, () => og.title = t);
			loadingAuthButton = null;
		}
	}

	public override void viewDidLoad()
	{
		base.viewDidLoad();
		view.RequestedTheme = Microsoft.UI.Xaml.ElementTheme.Dark;
		// Input is turned off so the full-screen video does not take touches meant for the
		// controls.
		waveView.isUserInteractionEnabled = false;
		view.addSubview(titleView);
		taglineLabel.attributedText = tagline();
		view.addSubview(taglineLabel);
		appleButton.title = "Continue with Apple".localized;
		appleButton.fillColor = Theme.darkTheme.backControl;
		appleButton.addSubview(appleIcon);
		view.addSubview(appleButton);
		appleButton.addAction(() => controller.onAppleSignInTapped());
		continueButton.title = "Continue with Phone".localized;
		continueButton.fillColor = Theme.darkTheme.backControl;
		continueButton.addSubview(phoneIcon);
		view.addSubview(continueButton);
		continueButton.addAction(() => controller.onO1ContinueTapped());
		legalLabel.attributedText = legalText();
		// Link taps in the legal text are sent to the app's opener, with the label passed along as
		// the source.
		legalLabel.onLink = (url) => ApplicationDaltalia.openDaltalia(url, legalLabel);
		view.addSubview(legalLabel);
	}

	public override void viewWillAppear(bool animated)
	{
		base.viewWillAppear(animated);
		// This screen's clip name is passed to the controller before the shared view is
		// re-inserted and sized to fill the screen.
		controller.updateSharedWaveVideoIfNeeded("WaveHybrid");
		view.insertSubview(waveView, 0);
		waveView.topLeft(0, 0, view.width, view.height);
	}

	public override void viewDidLayoutSubviews()
	{
		base.viewDidLayoutSubviews();
		// For example, a view 400 units wide gives min(340, 352) = 340, while a view 360 wide
		// gives min(340, 312) = 312, so the column never comes within 24 scaled units of either
		// side.
		double inset = Math.Min(Units.s(340.0), view.width - Units.s(48.0));
		appleButton.pen = new Pen(FontDaltalia.medium(14 * Units.S), ColorMitra.mitraWhite);
		continueButton.pen = new Pen(FontDaltalia.medium(14 * Units.S), ColorMitra.mitraWhite);
		waveView.topLeft(0, 0, view.width, view.height);
		titleView.top(0, Units.s(48.0), Units.s(32.0), Units.s(32.0));
		taglineLabel.top(0, titleView.bottomEdge + Units.s(24.0), inset, Units.s(100.0));
		appleButton.top(0, taglineLabel.bottomEdge + Units.s(88.0), inset, Units.s(44.0));
		continueButton.top(0, appleButton.bottomEdge + Units.s(10.0), inset, Units.s(44.0));
		appleIcon.left(Units.s(16.0), 0, Units.s(18.0), Units.s(18.0));
		phoneIcon.left(Units.s(16.0), 0, Units.s(18.0), Units.s(18.0));
		// The legal label's height comes from sizeThatFits at the column width, so the wrapped
		// legal text is shown in full.
		legalLabel.top(0, continueButton.bottomEdge + Units.s(20.0), inset, legalLabel.sizeThatFits(inset).Height);
	}
}
