/*
 * Shows an invitation card with a title, body, invite button and a bottom strip of six image
 * tiles; tapping either the button or the card calls onInvite. Whether it is shown follows a cycle
 * stored in userDefaults. After the card is first shown it stays relevant for 72 hours, then hides
 * for 30 days, then becomes relevant again. Dismissing it snoozes it for 90 days. load records the
 * shown time that starts each new visit window.
 */
using Acheron;

namespace IxvoTia;

public class ReferralFace : Face {
	/// <summary>
	/// All three durations are in seconds because they are compared against timeIntervalSince.
	/// </summary>
	const double visit = 72 * 3600;
	const double rest = 30 * 86400;
	const double snooze = 90 * 86400;

	public readonly Label titleLabel;
	public readonly Label bodyLabel;
	public readonly AEButton inviteButton;
	readonly AEView stripView;
	readonly List<ImageView> tiles;
	readonly Action onInvite;

	public ReferralFace(Action onInvite) {
		this.titleLabel = new Label() { numberOfLines = 0 };
		this.bodyLabel = new Label() { numberOfLines = 0 };
		this.inviteButton = AEButtonMitra.mitraHomeAction();
		this.stripView = new AEView();
		this.tiles = new List<ImageView>();
		this.onInvite = onInvite;
		titleLabel.text = "Invite a Friend".localized;
		addSubview(titleLabel);
		bodyLabel.text = "When a friend you invite subscribes, you get a free chat usage reset. Your Mitras can also talk to each other with Mitra Link.".localized;
		addSubview(bodyLabel);
		inviteButton.title = "Send Invite".localized;
		inviteButton.addAction(() => onInvite());
		addSubview(inviteButton);
		addSubview(stripView);
		for (var i = 1; i <= 6; ++i) {
			var tile = new ImageView(Image.named($"InviteJitter{i}")) { contentMode = ImageView.ContentMode.scaleAspectFill };
			stripView.addSubview(tile);
			tiles.Add(tile);
		}
		addAction(() => onInvite());
		colorSubviews();
	}

	double bodyWidth => cardWidth - s(32) - s(36);
	bool isDue {
		get {
			// An active snooze overrides the visit cycle.
			if (Observers.userDefaults.referralCardSnoozedUntil is Date until && until > Date.now) return false;
			if (!(Observers.userDefaults.referralCardShownOn is Date shown)) return true;
			var elapsed = Date.now.timeIntervalSince(shown);
			// For example, with the card last shown at time t, it is due 10 hours later, not due 5
			// days later, and due again from 33 days (30 days plus 72 hours) onward.
			return elapsed < visit || elapsed >= rest + visit;
		}
	}

	public void dismissed() => Observers.userDefaults.referralCardSnoozedUntil = Date.now + snooze;

	public override CardZone zone => CardZone.referral;
	public override bool isRelevant => isDue;

	public override void load() {
		if (!isDue) return;
		// A new shown time is stamped only outside the current visit window, so repeated loads
		// within 72 hours do not extend the visit. Once the rest period has passed, the next load
		// starts a fresh window.
		if (Observers.userDefaults.referralCardShownOn is Date shown &&
			Date.now.timeIntervalSince(shown) < visit) return;
		Observers.userDefaults.referralCardShownOn = Date.now;
	}


	//--------------------------------------------------

	double inviteButtonHeight => s(44);

	Pen titlePen => new Pen(FontDaltalia.medium(15 * Units.S), Theme.textTitle, Alignment.left);
	Pen bodyPen => new Pen(FontDaltalia.regular(13 * Units.S), Theme.textSubtle, Alignment.left);

	public override double faceHeight {
		get {
			var titleHeight = Math.Ceiling(titlePen.size(titleLabel.text ?? "", bodyWidth, 0).Height);
			var bodyHeight = Math.Ceiling(bodyPen.size(bodyLabel.text ?? "", bodyWidth, 0).Height);
			// The height stacks an 18 top pad, the title, 6, the body, 12, the 44 button, 16, and
			// the 54 image strip.
			return s(18) + titleHeight + s(6) + bodyHeight + s(12) + inviteButtonHeight + s(16) + s(54);
		}
	}

	public override void colorSubviews() {
		inviteButton.fillColor = Theme.backActive;
	}

	public override void layoutSubviews() {
		titleLabel.pen = titlePen;
		bodyLabel.pen = bodyPen;
		inviteButton.pen = new Pen(FontDaltalia.medium(13 * Units.S), Theme.textUser, Alignment.center);
		var width = this.width - s(36);
		titleLabel.topLeft(s(18), s(18), width, Math.Ceiling(titlePen.size(titleLabel.text ?? "", width, 0).Height));
		bodyLabel.topLeft(s(18), titleLabel.bottomEdge + s(6), width, Math.Ceiling(bodyPen.size(bodyLabel.text ?? "", width, 0).Height));
		var buttonWidth = Math.Min(width, Math.Ceiling(inviteButton.pen.size(inviteButton.title ?? "").Width) + s(24));
		inviteButton.topLeft(s(18), bodyLabel.bottomEdge + s(12), buttonWidth, inviteButtonHeight);
		// A radius of half the height rounds the button's ends fully.
		inviteButton.radius = inviteButtonHeight / 2;
		stripView.bottomLeft(0, 0, this.width, s(54));
		// Each tile's width is rounded up, so the six tiles together span at least the full width;
		// for example, 320 / 6 = 53.33 becomes 54.
		for (var i = 0; i < tiles.Count; ++i) tiles[i].topLeft(i * Math.Ceiling(this.width / tiles.Count), 0,
			Math.Ceiling(this.width / tiles.Count), s(54));
	}
}
