/*
 * Runs the onboarding plan screen: a controller handles entitlement checks and purchase, a view
 * controller shows a Free and a Pro card, and each card lays out its own text. setupSubviews links
 * the controller to the view, wires the buttons, fills the cards and then calls controller.load.
 * load listens for subscription-state notifications, loads entitlements and the user, and finishes
 * at once if the user already has Pro. Otherwise it refreshes the view before and after products
 * load. finish cancels the listener and runs onComplete at most once. Layout puts the cards side
 * by side in a wide view and stacks them in a narrow one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Acheron;

namespace IxvoTia
{
/// <summary>
/// Required paywall. Free has no credit card and cannot buy; Pro uses
/// Apple's monthly subscription.
/// </summary>
public sealed class OnboardingPlanController
{
	/// <summary>
	/// Owns the notification subscription made in load; finish and teardown both cancel it.
	/// </summary>
	readonly Scope scope = new Scope();

	public OnboardingPlanViewController vc;
	/// <summary>
	/// In preview, load only refreshes the view and subscribe finishes at once, without any store
	/// calls.
	/// </summary>
	public bool isPreview;
	public Action onComplete = () => {};
	public bool busy { get; private set; }
	/// <summary>
	/// Guards finish so onComplete runs once, even if both the notification and load see a paid
	/// state.
	/// </summary>
	bool completed;

	public async void load()
	{
		if (isPreview)
		{
			vc?.refresh();
			return;
		}

		// Registered before the awaits, so a subscription change that arrives while entitlements
		// load is still handled.
		NotificationCenter.publisher(NotificationAppStoreObserver.subscriptionStateDidChange).sink(scope, _ =>
		{
			if (Observers.appStore.isPaidSubscriber) finish();
			else vc?.refresh();
		});
		await Observers.appStore.loadEntitlements();
		await Observers.user.refreshUser();
		// Any one of a paid subscription, complimentary Pro or referral Pro skips the screen.
		if (Observers.appStore.isPaidSubscriber || Observers.user.complimentaryProActive || Observers.user.referralProActive)
		{
			finish();
			return;
		}

		// The first refresh shows the cards with the "—" price placeholder; the second, after
		// products load, shows the store price.
		vc?.refresh();
		await Observers.appStore.ensureProductsLoaded();
		vc?.refresh();
	}

	/// <summary>
	/// When billing status is not yet known, the free trial is treated as available.
	/// </summary>
	public bool freeTrialAvailable => Observers.appStore.billingStatus?.freeTrialAvailable ?? true;

	public void continueFree()
	{
		// Ignored while a purchase is running or when the trial is unavailable.
		if (busy || !freeTrialAvailable) return;
		finish();
	}

	public async void subscribe()
	{
		if (busy) return;
		if (isPreview)
		{
			finish();
			return;
		}

		// busy is set before the await, so taps on either card return early until the purchase
		// call comes back.
		busy = true;
		vc?.setBusy(true);
		var result = await Observers.appStore.subscribeTo(SubscriptionPlan.proMonthly);
		busy = false;
		vc?.setBusy(false);
		// Results other than Success and Failed leave the screen as it is.
		switch (result)
		{
		case AppStoreObserver.PurchaseResult.Success _:
			finish();
			break;
		case AppStoreObserver.PurchaseResult.Failed failed:
			vc?.showError("Purchase Failed".localized, failed.message);
			break;
		}
	}

	void finish()
	{
		if (completed) return;
		completed = true;
		// The listener is cancelled before onComplete, so a later notification cannot reach a
		// screen that has already completed.
		scope.cancel();
		onComplete();
	}

	public void teardown() => scope.cancel();
}

public sealed class OnboardingPlanViewController : DMViewController
{
	public readonly OnboardingPlanController controller = new OnboardingPlanController();

	readonly AEScrollView scrollView = new AEScrollView();
	readonly AEView contentView = new AEView();
	readonly ImageView logoView = new ImageView(Daltalia.brandLogoImage){ contentMode = ImageView.ContentMode.scaleAspectFill };
	readonly Label titleLabel = new Label{ numberOfLines = 0 };
	readonly Label subtitleLabel = new Label{ numberOfLines = 0 };
	readonly OnboardingPlanCard freeCard = new OnboardingPlanCard(false);
	readonly OnboardingPlanCard proCard = new OnboardingPlanCard(true);
	readonly Label finePrintLabel = new Label{ numberOfLines = 0 };
	readonly AEButton termsButton = AEButtonMitra.mitraSystem();
	readonly AEButton privacyButton = AEButtonMitra.mitraSystem();

	public void refresh()
	{
		subtitleLabel.text = "Your personal AI assistant for calls.".localized;
		var freeAvailable = controller.freeTrialAvailable;
		// The free trial amount is fixed at 120 credits and feeds both the credit and call-time
		// text.
		var free = 120.0;
		var pro = SubscriptionPlan.Tier.pro.monthlyCredits;
		var freeDetail = StringAcheron.format("%1$@ credits (about %2$@ of calls)".localized,
			CreditBalance.text(free), CallTime.compact(free));
		var proDetail = StringAcheron.format("%1$@ credits a month (about %2$@ of calls)".localized,
			CreditBalance.text(pro), CallTime.compact(pro));
		freeCard.configure("Free Trial".localized, "7 days".localized,
			"No credit card needed".localized, new[] {
				freeDetail,
				StringAcheron.format("Up to %d parallel calls".localized, 3),
			}, freeAvailable ? "Continue".localized : "Unavailable due to high demand".localized);
		freeCard.unavailable = !freeAvailable;
		// The Free button needs the trial to be available and no purchase in progress, the same
		// rule setBusy applies.
		freeCard.button.isEnabled = freeAvailable && !controller.busy;
		var subscription = Observers.appStore.subscriptionPrice(SubscriptionPlan.proMonthly);
		// Uses the store's displayed price. Without it, preview shows 30 formatted as US currency
		// ("$30"), and otherwise a dash.
		var price = subscription?.displayed ?? (controller.isPreview
			? 30m.ToString(
				"C0", System.Globalization.CultureInfo.GetCultureInfo("en-US"))
		: "—");
		proCard.configure("Daltalia " + SubscriptionPlan.Tier.pro.name, price,
			subscription?.renewal is { } renewal ? "First month".localized + "\n" + renewal : "Billed monthly".localized, new[] {
				proDetail,
				"Unlimited parallel calls".localized,
			}, StringAcheron.format("Get %@".localized, SubscriptionPlan.Tier.pro.name));
		finePrintLabel.text =
			"Calls, messages, connectors and the cloud computer all draw from these credits.".localized;
		view.setNeedsLayout();
	}

	public void setBusy(bool busy)
	{
		freeCard.button.isEnabled = !busy && controller.freeTrialAvailable;
		proCard.button.isEnabled = !busy;
		proCard.button.alpha = busy ? 0.5 : 1;
	}

	/// <summary>
	/// Content width is the view width minus 40, capped at 960 (scaled units). The view is wide
	/// when that is at least 680: a view width of 760 gives 720 and is wide, while 700 gives 660
	/// and is narrow.
	/// </summary>
	bool wide => Math.Min(view.width - Units.s(40), Units.s(960)) >= Units.s(680);

	public void showError(string title, string message)
	{
		new Alert(title, message).addAction("OK".localized)
			.present(this);
	}

	public override void teardown()
	{
		base.teardown();
		controller.teardown();
	}

	public override void setupSubviews()
	{
		base.setupSubviews();
		// Set before refresh and load so the controller's callbacks reach this view.
		controller.vc = this;
		navigationItem.hidesBackButton = true;
		view.addSubview(scrollView);
		scrollView.contentView.addSubview(contentView);
		foreach (var v in new View[] { logoView, titleLabel, subtitleLabel, freeCard, proCard, finePrintLabel, termsButton, privacyButton })
			contentView.addSubview(v);
		titleLabel.text = "Get Started".localized;
		subtitleLabel.text = "Your personal AI assistant for calls.".localized;
		freeCard.button.addAction(controller.continueFree);
		proCard.button.addAction(controller.subscribe);
		termsButton.title = "Terms of Use".localized;
		termsButton.addAction(() => ApplicationDaltalia.openDaltalia(new Uri("https://www.callassistant.example/terms-of-use")));
		privacyButton.title = "Privacy Policy".localized;
		privacyButton.addAction(() => ApplicationDaltalia.openDaltalia(new Uri("https://www.callassistant.example/privacy-policy")));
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
		var w = Math.Min(view.width - Units.s(40), Units.s(960));
		var wide = this.wide;
		freeCard.compact = !wide;
		proCard.compact = !wide;
		titleLabel.pen = new Pen(FontDaltalia.medium((wide ? 32 : 26) * Units.S), Theme.textTitle, Alignment.center);
		subtitleLabel.pen = new Pen(FontDaltalia.regular(17 * Units.S), Theme.textSubtle, Alignment.center);
		termsButton.pen = new Pen(FontDaltalia.regular(13 * Units.S), Theme.textSubtle, Alignment.center);
		privacyButton.pen = new Pen(FontDaltalia.regular(13 * Units.S), Theme.textSubtle, Alignment.center);
		scrollView.topLeft(0, 0, view.width, view.height);
		// A provisional height; the content view is resized at the end, once the last button is
		// placed.
		contentView.top(0, 0, w, view.height, false);
		logoView.top(0, Units.s(48), Units.s(32), Units.s(32));
		titleLabel.top(0, logoView.bottomEdge + Units.s(wide ? 20 : 12), w, titleLabel.textHeight(w));
		subtitleLabel.top(0, titleLabel.bottomEdge + Units.s(12), w, subtitleLabel.textHeight(w));
		// Wide cards share the width with a 24 gap: w = 720 gives two cards of 348.
		var cardWidth = wide ? (w - Units.s(24)) / 2 : w;
		// In wide layout, both cards get the taller detail height so their feature lists start at
		// the same y; narrow layout resets this to 0.
		var wideDetail = wide ? Math.Max(freeCard.detailHeight(cardWidth), proCard.detailHeight(cardWidth)) : 0;
		freeCard.minimumDetailHeight = wideDetail;
		proCard.minimumDetailHeight = wideDetail;
		// Measured after the minimums are set, because requiredHeight includes them; wide cards
		// then share the taller height.
		var wideHeight = Math.Max(freeCard.requiredHeight(cardWidth), proCard.requiredHeight(cardWidth));
		freeCard.topLeft(0, subtitleLabel.bottomEdge + Units.s(wide ? 32 : 20), cardWidth,
			wide ? wideHeight : freeCard.requiredHeight(cardWidth));
		proCard.topLeft(wide ? cardWidth + Units.s(24) : 0,
			wide ? freeCard.topEdge : freeCard.bottomEdge + Units.s(20), cardWidth,
			wide ? wideHeight : proCard.requiredHeight(cardWidth));
		finePrintLabel.pen = new Pen(FontDaltalia.regular(12 * Units.S), Theme.textSubtle, Alignment.center);
		finePrintLabel.top(0, proCard.bottomEdge + Units.s(20), w, Math.Ceiling(finePrintLabel.textHeight(w)));
		var termsWidth = Math.Ceiling(termsButton.pen.size(termsButton.title ?? "").Width) + Units.s(16);
		var privacyWidth = Math.Ceiling(privacyButton.pen.size(privacyButton.title ?? "").Width) + Units.s(16);
		// Centers the two link buttons as one group: their widths plus the 24 gap, subtracted from
		// w and halved.
		var x = (w - termsWidth - Units.s(24) - privacyWidth) / 2;
		termsButton.topLeft(x, finePrintLabel.bottomEdge + Units.s(12), termsWidth, Units.s(28));
		privacyButton.topLeft(x + termsWidth + Units.s(24), termsButton.topEdge, privacyWidth, Units.s(28));
		contentView.top(0, 0, w, privacyButton.bottomEdge + Units.s(24), false);
		// The scroll range follows the content view's final height.
		scrollView.contentHeight = contentView.height;
	}
}

sealed class OnboardingPlanCard : AEView
{
	readonly bool primary;
	double detailMinimum;
	/// <summary>
	/// Setting the same value again causes no relayout.
	/// </summary>
	public double minimumDetailHeight
	{
		get => detailMinimum;
		set
		{
			if (detailMinimum == value) return;
			detailMinimum = value;
			setNeedsLayout();
		}
	}
	bool isUnavailable;
	public bool unavailable
	{
		get => isUnavailable;
		set
		{
			if (isUnavailable == value) return;
			isUnavailable = value;
			// An unavailable card keeps its disabled button fully opaque instead of at 0.35 and
			// shows muted text instead. If the button is already disabled, the alpha is applied
			// now.
			button.disabledAlpha = value ? 1 : 0.35;
			if (!button.isEnabled) button.alpha = button.disabledAlpha;
			setNeedsLayout();
		}
	}
	bool isCompact;
	public bool compact
	{
		get => isCompact;
		set
		{
			if (isCompact == value) return;
			isCompact = value;
			// Compact mode changes the spacing between features, so the joined text is rebuilt.
			featuresLabel.text = featuresText;
			setNeedsLayout();
		}
	}

	public readonly AEButton button = AEButtonMitra.mitraSystem();
	readonly Label titleLabel = new Label{ numberOfLines = 0 };
	readonly Label priceLabel = new Label{ numberOfLines = 0 };
	readonly Label detailLabel = new Label{ numberOfLines = 0 };
	readonly Label featuresLabel = new Label{ numberOfLines = 0 };
	IReadOnlyList<string> features = Array.Empty<string>();

	public OnboardingPlanCard(bool primary)
	{
		this.primary = primary;
		foreach (View v in new View[] { titleLabel, priceLabel, detailLabel, featuresLabel, button })
			addSubview(v);
		button.titleLabel.numberOfLines = 0;
	}

	/// <summary>
	/// Each feature gets a check mark; compact mode puts one line break between features, and the
	/// full layout puts a blank line.
	/// </summary>
	string featuresText => string.Join(compact ? "\n" : "\n\n", features.Select(feature => "✓  " + feature));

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
		backgroundColor = Theme.backMain;
		BorderBrush = new Microsoft.UI.Xaml.Media.SolidColorBrush(ColorAcheron.alpha(Theme.textSubtle, 0.22));
		button.fillColor = primary ? Theme.textTitle : ColorAcheron.alpha(Theme.textSubtle, 0.08);
		setNeedsLayout();
	}

	Pen titlePen => new Pen(FontDaltalia.medium(21 * Units.S), Theme.textTitle);
	Pen pricePen => new Pen(FontDaltalia.medium((compact ? 28 : 38) * Units.S), Theme.textTitle);
	Pen detailPen => new Pen(FontDaltalia.regular(14 * Units.S), Theme.textSubtle);
	Pen featuresPen => new Pen(FontDaltalia.regular((compact ? 14 : 16) * Units.S), Theme.textTitle);
	/// <summary>
	/// Text is measured at the card width minus 24 of padding on each side.
	/// </summary>
	public double detailHeight(double width) => Math.Ceiling(detailPen.size(detailLabel.text ?? "", width - Units.s(48)).Height);

	double[] heights(double width) => new[]
	{
		Math.Ceiling(titlePen.size(titleLabel.text ?? "", width - Units.s(48)).Height),
		Math.Ceiling(pricePen.size(priceLabel.text ?? "", width - Units.s(48)).Height),
		Math.Max(detailHeight(width), minimumDetailHeight),
		Math.Ceiling(featuresPen.size(featuresLabel.text ?? "", width - Units.s(48)).Height),
	};
	/// <summary>
	/// The fixed part covers gaps, padding and button. In compact mode, gaps are 20+12+8+16 and the
	/// button with its margin is 54+20, 130 in total, so 150 leaves 20 above the button. The full
	/// layout gives 158 against 190, leaving 32.
	/// </summary>
	public double requiredHeight(double width) => heights(width).Sum() + Units.s(compact ? 150 : 190);

	public override void layoutSubviews()
	{
		// The same measurements requiredHeight uses, so the placed labels match the height the
		// card was given.
		var heights = this.heights(width);
		var textWidth = width - Units.s(48);
		CornerRadius = new Microsoft.UI.Xaml.CornerRadius(Units.s(24));
		BorderThickness = new Microsoft.UI.Xaml.Thickness(Units.s(1));
		titleLabel.pen = titlePen;
		priceLabel.pen = pricePen;
		detailLabel.pen = detailPen;
		featuresLabel.pen = featuresPen;
		button.pen = new Pen(FontDaltalia.medium(16 * Units.S),
			primary ? Theme.backMain : (unavailable ? Theme.textSubtle : Theme.textTitle),
			Alignment.center);
		button.radius = Units.s(25);
		titleLabel.topLeft(Units.s(24), Units.s(compact ? 20 : 24), textWidth, heights[0]);
		priceLabel.topLeft(Units.s(24), titleLabel.bottomEdge + Units.s(compact ? 12 : 24), textWidth, heights[1]);
		detailLabel.topLeft(Units.s(24), priceLabel.bottomEdge + Units.s(8), textWidth, heights[2]);
		featuresLabel.topLeft(Units.s(24), detailLabel.bottomEdge + Units.s(compact ? 16 : 24), textWidth, heights[3]);
		// The button is pinned to the bottom, so extra height from matching the cards in wide
		// layout appears above the button.
		button.bottom(0, -Units.s(compact ? 20 : 24), width - Units.s(48), Units.s(54));
	}
}
}
