/*
 * Builds the onboarding plan screen inside a scroll view: a logo, title and subtitle, then a
 * free-trial card and a monthly pro card, with terms and privacy links below. setupSubviews
 * attaches itself to the controller before calling load. The controller then calls back into
 * refresh, setBusy and showError as store state changes. Layout is side by side when wide, where
 * both cards share one height and aligned detail blocks, and stacked otherwise.
 */
using System.Globalization;
using Acheron;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;

namespace IxvoTia
{

public sealed class OnboardingPlanViewController : DMViewController
{
	public readonly OnboardingPlanController controller = new OnboardingPlanController();

	private readonly AEScrollView scrollView = new AEScrollView(null);
	private readonly AEView contentView = new AEView();
	private readonly ImageView logoView = new ImageView(Daltalia.brandLogoImage) { contentMode = ImageView.ContentMode.scaleAspectFit };
	private readonly Label titleLabel = new Label(null) { numberOfLines = 0 };
	private readonly Label subtitleLabel = new Label(null) { numberOfLines = 0 };
	private readonly OnboardingPlanCard freeCard = new OnboardingPlanCard(primary: false);
	private readonly OnboardingPlanCard proCard = new OnboardingPlanCard(primary: true);
	private readonly AEButton termsButton = AEButtonMitra.mitraSystem();
	private readonly AEButton privacyButton = AEButtonMitra.mitraSystem();

	public void refresh()
	{
		subtitleLabel.text = "Your personal AI assistant for calls.".localized;
		// Read again on every refresh because billing status can arrive after the first call; when
		// the trial is unavailable, the card shows an explanatory action text on a disabled
		// button.
		var freeAvailable = controller.freeTrialAvailable;
		freeCard.configure(
			"Free Trial".localized,
			"7 days".localized,
			"No credit card needed".localized,
			new List<string>
			{
				CallTime.callHours(120),
				"Up to %d parallel calls".localized.format(3),
			},
			freeAvailable ? "Continue".localized : "Unavailable due to high demand".localized);
		freeCard.unavailable = !freeAvailable;
		// Also disabled while a subscribe call is running, matching setBusy.
		freeCard.button.isEnabled = freeAvailable && !controller.busy;
		var pro = Observers.appStore.subscriptionPrice(SubscriptionPlan.proMonthly);
		// Uses the store price when it is known. A preview shows a fixed en-US whole-dollar figure
		// such as "$30"; otherwise a dash fills the slot until products load.
		var proPrice = pro?.displayed ?? (controller.isPreview ? 30M.ToString("C0", CultureInfo.GetCultureInfo("en-US")) : "—");
		proCard.configure(
			"Daltalia " + SubscriptionPlan.Tier.pro.name,
			proPrice,
			pro?.renewal is {} renewal ? "First month".localized + "\n" + renewal : "Billed monthly".localized,
			new List<string>
			{
				CallTime.callHours(SubscriptionPlan.Tier.pro.monthlyCredits) + " " + SubscriptionPlan.Period.monthly.per,
				"Unlimited parallel calls".localized,
			},
			"Get %@".localized.format(SubscriptionPlan.Tier.pro.name));
		view.setNeedsLayout();
	}

	public void setBusy(bool busy)
	{
		// If the trial is unavailable, the free button stays off even after busy ends.
		freeCard.button.isEnabled = !busy && controller.freeTrialAvailable;
		proCard.button.isEnabled = !busy;
		// The pro button is dimmed by hand to half opacity while busy.
		proCard.button.alpha = busy ? 0.5 : 1;
	}

	/// <summary>
	/// True once the content width (view width less margins, capped at a maximum) reaches the
	/// two-column threshold; layoutSubviews reads it once and uses that copy throughout.
	/// </summary>
	private bool wide => Math.Min(view.width - Units.s(40), Units.s(960)) >= Units.s(680);

	public void showError(string title, string message)
	{
		new Alert(title, message, Alert.Style.alert)
			.addAction("OK".localized, Alert.ActionStyle.@default, null).present(this);
	}

	public override void teardown()
	{
		base.teardown();
		// Cancels the controller's notification subscription so it stops calling refresh or finish
		// on this screen.
		controller.teardown();
	}

	public override void setupSubviews()
	{
		base.setupSubviews();
		// Must come before refresh and controller.load, because load calls back through vc.
		controller.vc = this;
		navigationItem.hidesBackButton = true;
		view.addSubview(scrollView);
		scrollView.contentView.addSubview(contentView);
		foreach (var subview in new UIElement[] { logoView, titleLabel, subtitleLabel, freeCard, proCard, termsButton, privacyButton })
			contentView.addSubview(subview);
		titleLabel.text = "Get Started".localized;
		subtitleLabel.text = "Your personal AI assistant for calls.".localized;
		freeCard.button.addAction(controller.continueFree);
		proCard.button.addAction(controller.subscribe);
		termsButton.title = "Terms of Use".localized;
		termsButton.addAction(() => ApplicationDaltalia.openDaltalia(new Uri("https://www.app-vendor.example/terms-of-use")));
		privacyButton.title = "Privacy Policy".localized;
		privacyButton.addAction(() => ApplicationDaltalia.openDaltalia(new Uri("https://www.app-vendor.example/privacy-policy")));
		// Fills the cards with whatever the store already holds, so they show before load
		// finishes.
		refresh();
		controller.load();
	}

	public override void colorSubviews()
	{
		view.backgroundColor = Theme.backMain;
		logoView.tintColor = Theme.textTitle;
		freeCard.colorSubviews();
		proCard.colorSubviews();
	}

	public override void layoutSubviews()
	{
		var fullWidth = Math.Min(view.width - Units.s(40), Units.s(960));
		var wide = this.wide;
		freeCard.compact = !wide;
		proCard.compact = !wide;
		titleLabel.pen = new Pen(FontDaltalia.medium((wide ? 32 : 26) * Units.S), Theme.textTitle);
		subtitleLabel.pen = new Pen(FontDaltalia.regular(17 * Units.S), Theme.textSubtle);
		termsButton.pen = new Pen(FontDaltalia.regular(13 * Units.S), Theme.textSubtle);
		privacyButton.pen = new Pen(FontDaltalia.regular(13 * Units.S), Theme.textSubtle);
		scrollView.topLeft(0, 0, view.width, view.height);
		// Provisional height; it is set again at the end, once the content bottom is known.
		contentView.top(0, 0, fullWidth, view.height);
		logoView.top(0, Units.s(48), Units.s(32), Units.s(32));
		titleLabel.top(0, logoView.bottomEdge + Units.s(wide ? 20 : 12), fullWidth, titleLabel.textHeight(fullWidth));
		subtitleLabel.top(0, titleLabel.bottomEdge + Units.s(12), fullWidth, subtitleLabel.textHeight(fullWidth));
		var cardWidth = wide ? (fullWidth - Units.s(24)) / 2 : fullWidth;
		// When wide, both detail blocks take the taller one's height so the feature lists start
		// level; when stacked, the minimum is reset to 0. The minimums are set before
		// requiredHeight is measured, so that height includes them.
		var sharedDetailHeight = wide ? Math.Max(freeCard.detailHeight(cardWidth), proCard.detailHeight(cardWidth)) : 0;
		freeCard.minimumDetailHeight = sharedDetailHeight;
		proCard.minimumDetailHeight = sharedDetailHeight;
		// Wide cards share the taller required height; since buttons are anchored to the card
		// bottom, the buttons line up too.
		var sharedCardHeight = Math.Max(freeCard.requiredHeight(cardWidth), proCard.requiredHeight(cardWidth));
		freeCard.topLeft(0, subtitleLabel.bottomEdge + Units.s(wide ? 32 : 20), cardWidth, wide ? sharedCardHeight : freeCard.requiredHeight(cardWidth));
		// When wide, the pro card sits right of the free card after a gap, at the same top;
		// otherwise it stacks below the free card.
		proCard.topLeft(wide ? cardWidth + Units.s(24) : 0, wide ? freeCard.topEdge : freeCard.bottomEdge + Units.s(20), cardWidth, wide ? sharedCardHeight : proCard.requiredHeight(cardWidth));
		var termsWidth = Math.Ceiling(termsButton.pen.size(termsButton.title ?? "").Width) + Units.s(16);
		var privacyWidth = Math.Ceiling(privacyButton.pen.size(privacyButton.title ?? "").Width) + Units.s(16);
		// Centers both legal buttons and the gap between them. For example, a fullWidth of 600
		// with widths 100 and 120 and a gap of 24 leaves 356, so the terms button starts at 178.
		var legalOffset = (fullWidth - termsWidth - Units.s(24) - privacyWidth) / 2;
		termsButton.topLeft(legalOffset, proCard.bottomEdge + Units.s(20), termsWidth, Units.s(28));
		privacyButton.topLeft(legalOffset + termsWidth + Units.s(24), proCard.bottomEdge + Units.s(20), privacyWidth, Units.s(28));
		// Resized to end just below the legal buttons, so the scroll content height covers
		// everything.
		contentView.top(0, 0, fullWidth, privacyButton.bottomEdge + Units.s(24));
		scrollView.contentHeight = contentView.height;
	}
}

/// <summary>
/// One plan card: title, price, detail and a check-marked feature list stacked from the top, with a
/// full-width action button anchored to the bottom.
/// </summary>
internal sealed class OnboardingPlanCard : AEView
{
	private readonly bool primary;
	public readonly AEButton button = AEButtonMitra.mitraSystem();
	private readonly Label titleLabel = new Label(null) { numberOfLines = 0 };
	private readonly Label priceLabel = new Label(null) { numberOfLines = 0 };
	private readonly Label detailLabel = new Label(null) { numberOfLines = 0 };
	private readonly Label featuresLabel = new Label(null) { numberOfLines = 0 };
	private IReadOnlyList<string> features = [];
	private double minimumDetailHeightValue = 0;
	private bool unavailableValue = false;
	private bool compactValue = false;

	public OnboardingPlanCard(bool primary)
	{
		this.primary = primary;
		foreach (var subview in new UIElement[] { titleLabel, priceLabel, detailLabel, featuresLabel, button })
			this.addSubview(subview);
		button.titleLabel.numberOfLines = 0;
	}

	public double minimumDetailHeight
	{
		get => minimumDetailHeightValue;
		set
		{
			// Returns early on an unchanged value to avoid a needless layout pass; the other
			// setters do the same.
			if (minimumDetailHeightValue == value)
				return;
			minimumDetailHeightValue = value;
			setNeedsLayout();
		}
	}

	public bool unavailable
	{
		get => unavailableValue;
		set
		{
			if (unavailableValue == value)
				return;
			unavailableValue = value;
			// An unavailable card keeps its disabled button fully opaque so the explanatory title
			// stays legible; otherwise a disabled button fades to 0.35. The alpha is applied now
			// only if the button is already disabled.
			button.disabledAlpha = value ? 1 : 0.35;
			if (!button.isEnabled)
				button.alpha = button.disabledAlpha;
			setNeedsLayout();
		}
	}

	public bool compact
	{
		get => compactValue;
		set
		{
			if (compactValue == value)
				return;
			compactValue = value;
			// The feature text depends on compact, so it is rebuilt here.
			featuresLabel.text = featuresText;
			setNeedsLayout();
		}
	}

	/// <summary>
	/// Each feature gets a check mark. Compact mode separates features with single line breaks;
	/// otherwise a blank line goes between them.
	/// </summary>
	private string featuresText => string.Join(compact ? "\n" : "\n\n", features.Select(feature => "✓  " + feature));

	public void configure(string title, string price, string detail, IReadOnlyList<string> features, string action)
	{
		titleLabel.text = title;
		priceLabel.text = price;
		detailLabel.text = detail;
		this.features = features;
		featuresLabel.text = featuresText;
		button.title = action;
		setNeedsLayout();
	}

	public void colorSubviews()
	{
		this.backgroundColor = Theme.backMain;
		BorderBrush = new SolidColorBrush(Theme.textSubtle.alpha(0.22));
		button.fillColor = primary ? Theme.textTitle : Theme.textSubtle.alpha(0.08);
		setNeedsLayout();
	}

	private Pen titlePen => new Pen(FontDaltalia.medium(21 * Units.S), Theme.textTitle, Alignment.left);
	private Pen pricePen => new Pen(FontDaltalia.medium((compact ? 28 : 38) * Units.S), Theme.textTitle, Alignment.left);
	private Pen detailPen => new Pen(FontDaltalia.regular(14 * Units.S), Theme.textSubtle, Alignment.left);
	private Pen featuresPen => new Pen(FontDaltalia.regular((compact ? 14 : 16) * Units.S), Theme.textTitle, Alignment.left);

	/// <summary>
	/// Height of the detail text alone, wrapped to the card's inner width; the view controller
	/// compares this value across both cards.
	/// </summary>
	public double detailHeight(double width) =>
		Math.Ceiling(detailPen.size(detailLabel.text ?? "", width - Units.s(48)).Height);

	/// <summary>
	/// Title, price, detail and feature heights, in that order, each wrapped to the inner width and
	/// rounded up; the detail height is raised to minimumDetailHeight.
	/// </summary>
	private double[] heights(double width) => new double[]
	{
		Math.Ceiling(titlePen.size(titleLabel.text ?? "", width - Units.s(48)).Height),
		Math.Ceiling(pricePen.size(priceLabel.text ?? "", width - Units.s(48)).Height),
		Math.Max(detailHeight(width), minimumDetailHeight),
		Math.Ceiling(featuresPen.size(featuresLabel.text ?? "", width - Units.s(48)).Height)
	};

	/// <summary>
	/// The text heights plus fixed space for margins, gaps and the button; this space is larger in
	/// the roomier non-compact form.
	/// </summary>
	public double requiredHeight(double width) => heights(width).Sum() + Units.s(compact ? 150 : 190);

	public override void layoutSubviews()
	{
		// The same heights drive requiredHeight, so the frames fit exactly the height the view
		// controller assigns in stacked layout.
		var heights = this.heights(this.width);
		var innerWidth = this.width - Units.s(48);
		CornerRadius = new CornerRadius(Units.s(24));
		BorderThickness = new Thickness(Units.s(1));
		titleLabel.pen = titlePen;
		priceLabel.pen = pricePen;
		detailLabel.pen = detailPen;
		featuresLabel.pen = featuresPen;
		// The primary button's text uses the main background color against its title-colored fill;
		// an unavailable secondary button uses the subtle color.
		button.pen = new Pen(FontDaltalia.medium(16 * Units.S), primary ? Theme.backMain : (unavailable ? Theme.textSubtle : Theme.textTitle));
		button.radius = Units.s(25);
		titleLabel.topLeft(Units.s(24), Units.s(compact ? 20 : 24), innerWidth, heights[0]);
		priceLabel.topLeft(Units.s(24), titleLabel.bottomEdge + Units.s(compact ? 12 : 24), innerWidth, heights[1]);
		detailLabel.topLeft(Units.s(24), priceLabel.bottomEdge + Units.s(8), innerWidth, heights[2]);
		featuresLabel.topLeft(Units.s(24), detailLabel.bottomEdge + Units.s(compact ? 16 : 24), innerWidth, heights[3]);
		// Because the button is anchored to the bottom, any extra height from a shared wide card
		// height falls between the features and the button.
		button.bottom(0, -Units.s(compact ? 20 : 24), innerWidth, Units.s(54));
	}
}

}
