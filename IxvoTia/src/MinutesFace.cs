/*
 * Shows a permanent home card with three usage figures and an upgrade button that runs the
 * caller's action. The figures are credits remaining, minutes used today and days until the paid
 * subscription renews. Minutes used today adds up the durations of calls that started today and
 * have ended, then divides by 60 and truncates. The constructor builds and colors the views, load
 * fills the figures from Observers and requests layout, and layoutSubviews sets fonts and places
 * the figures in three equal columns under the title.
 */
using Acheron;
using static Acheron.Units;

namespace IxvoTia;

public class MinutesFace : Face {
	public readonly Label titleLabel;
	readonly StatView remaining;
	readonly StatView usedToday;
	readonly StatView refresh;
	public readonly AEButton upgradeButton;
	readonly Action onUpgrade;

	public MinutesFace(Action onUpgrade) {
		this.titleLabel = new Label();
		this.remaining = new StatView(20, 11);
		this.usedToday = new StatView(20, 11);
		this.refresh = new StatView(20, 11);
		this.upgradeButton = AEButtonMitra.mitraHomeAction();
		this.onUpgrade = onUpgrade;
		this.titleLabel.text = "Minutes".localized;
		this.addSubview(titleLabel);
		foreach (var stat in new[] { remaining, usedToday, refresh }) this.addSubview(stat);
		upgradeButton.addAction(() => onUpgrade());
		this.addSubview(upgradeButton);
		colorSubviews();
	}

	/// <summary>
	/// The sum is top margin, title row, gap, stat row and bottom margin, the same offsets that
	/// layoutSubviews uses.
	/// </summary>
	public override double faceHeight => s(16) + s(32) + s(13) + StatView.height(20, 11) + s(16);
	public override CardZone zone => CardZone.permanent;

	public override void load() {
		upgradeButton.title = "Add Time".localized;
		// The cast truncates, so 12.7 credits shows as "12".
		remaining.load(((int)Observers.user.creditsLeft).ToString(), "Remaining".localized);
		usedToday.load(MinutesUsedToday().ToString(), "Used today".localized);
		var days = DaysUntilRefresh();
		// A null day count shows as a dash instead of a number.
		refresh.load(days != null ? StringAcheron.format("%dd".localized, days.Value) : "—", "Until refresh".localized);
		setNeedsLayout();
	}

	public override void colorSubviews() {
		foreach (var stat in new[] { remaining, usedToday, refresh }) stat.colorSubviews();
		upgradeButton.fillColor = Theme.backControl;
	}

	//--------------------------------------------------

	static int? DaysUntilRefresh() {
		var store = Observers.appStore;
		// Returns null while entitlements are loading, for unpaid users, or when there is no
		// expiration date.
		if (!store.entitlementsLoaded || !store.isPaidSubscriber) return null;
		if (!(store.currentSubscriptionExpirationDate is Date expiration)) return null;
		// This compares local calendar dates, not exact times, so an expiry at 9:00 tomorrow
		// counts as 1 day even when less than 24 hours remain.
		var days = (expiration.instant.LocalDateTime.Date - DateTime.Today).Days;
		return days < 0 ? null : days;
	}

	//--------------------------------------------------

	static int MinutesUsedToday() =>
		(int)(Observers.calls.callViews
			.Sum(call => call.startedAt is Date start && call.endedAt is Date end &&
				start.instant.LocalDateTime.Date == DateTime.Today ? end.timeIntervalSince(start) : 0) / 60);

	public override void layoutSubviews() {
		titleLabel.pen = new Pen(FontDaltalia.medium(19 * Units.S), Theme.textTitle, Alignment.center);
		upgradeButton.pen = new Pen(FontDaltalia.medium(14 * Units.S), Theme.textMonochrome, Alignment.center);
		titleLabel.top(0, s(16), this.width - s(32), s(32));
		upgradeButton.topRight(-s(16), s(16),
			Math.Ceiling(upgradeButton.pen.size(upgradeButton.title ?? "").Width) + s(28), s(32));
		upgradeButton.radius = -1;
		// Each column gets a third of the width left after the two s(16) margins; for example, a
		// width of 360 at scale 1 gives 109.33 per column.
		var width = (this.width - 2 * s(16)) / 3;
		var height = StatView.height(20, 11);
		var y = titleLabel.bottomEdge + s(13);
		remaining.topLeft(s(16), y, width, height);
		usedToday.topLeft(s(16) + width, y, width, height);
		refresh.topLeft(s(16) + 2 * width, y, width, height);
	}
}
