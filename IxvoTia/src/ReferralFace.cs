using System;
using System.Collections.Generic;
using Acheron;

namespace IxvoTia {
/// Home card inviting a friend, with a strip of image tiles along its bottom edge.
public class ReferralFace : Face {
	/// How long the card keeps answering after it was last shown.
	const double visit = 3 * 86400; // three days
	/// Due again once this plus `visit` has passed since the card was last shown.
	const double rest = 30 * 86400;
	/// How long the card stays away once dismissed.
	const double snooze = 90 * 86400;

	public readonly Label titleLabel = new Label() { numberOfLines = 0 };
	public readonly Label bodyLabel = new Label() { numberOfLines = 0 };
	public readonly AEButton inviteButton = AEButtonMitra.mitraHomeAction();
	readonly AEView stripView = new AEView();
	readonly List<ImageView> tiles = new List<ImageView>();
	readonly Action onInvite;

	/// <summary>
	/// `onInvite` must not be null, because both the button and the whole card call it without a
	/// check.
	/// </summary>
	public ReferralFace (Action onInvite) {
		this.onInvite = onInvite;
		titleLabel.text = "Invite a Friend".localized;
		addSubview(titleLabel);
		addSubview(bodyLabel);
		inviteButton.title = "Send Invite".localized;
		inviteButton.addAction(() => { onInvite(); });
		addSubview(inviteButton);
		addSubview(stripView);
		// Six tiles. `layoutSubviews` splits the width by 6.0, so the two counts must match.
		for (int i = 1; i <= 6; i++) {
			ImageView tile = new ImageView(Image.named("InviteJitter" + i)) { contentMode = ImageView.ContentMode.scaleAspectFill };
			stripView.addSubview(tile);
			tiles.Add(tile);
		}
		addAction(() => { onInvite(); });
		colorSubviews();
	}

	double bodyWidth { get { return cardWidth - Units.s(32) - Units.s(36); } }
	double inviteButtonHeight { get { return Units.s(44); } }

	/// Never while snoozed; otherwise due if never shown, within `visit` of its last showing,
	/// or once `rest` plus `visit` has passed since then.
	bool isDue {
		get {
			Date? snoozedUntil = Observers.userDefaults.referralCardSnoozedUntil;
			// A snooze that ends exactly now no longer blocks the card.
			if (snoozedUntil != null && snoozedUntil > Date.now) {
				return false;
			}
			Date? shownOn = Observers.userDefaults.referralCardShownOn;
			if (shownOn == null) {
				return true;
			}
			double sinceLastShown = Date.now.timeIntervalSince(shownOn.Value);
			// For a card shown on day 0, it is due until day 3, hidden from day 3 to day 33, and
			// due again from day 33 on.
			return (sinceLastShown < visit || sinceLastShown >= (rest + visit));
		}
	}

	/// Snoozes the card for `snooze`.
	public void dismissed () {
		// This leaves `referralCardShownOn` as it is, so once the snooze ends the visit and rest
		// rule applies again.
		Observers.userDefaults.referralCardSnoozedUntil = Date.now + snooze;
	}

	public override CardZone zone { get { return CardZone.referral; } }
	public override bool isRelevant { get { return isDue; } }
	/// <summary>
	/// The body text is set on every load. `referralCardShownOn` is only restamped when a new visit
	/// begins, so repeated loads within three days do not extend the visit.
	/// </summary>
	public override void load () {
		bodyLabel.text = "When a friend you invite joins, you each get a credit reset. Your Mitras can also talk to each other with Daltalia Link.".localized;
		if (!isDue) {
			return;
		}
		Date? shownOn = Observers.userDefaults.referralCardShownOn;
		if (shownOn != null && Date.now.timeIntervalSince(shownOn.Value) < visit) {
			return;
		}
		Observers.userDefaults.referralCardShownOn = Date.now;
	}
	
	private Pen titlePen { get { return new Pen(FontDaltalia.medium(15 * Units.S), Theme.textTitle); } }
	private Pen bodyPen { get { return new Pen(FontDaltalia.regular(13 * Units.S), Theme.textSubtle); } }
	public override double faceHeight {
		get {
			double titleHeight = Math.Ceiling(titlePen.size(titleLabel.text ?? "", bodyWidth).Height);
			double bodyHeight = Math.Ceiling(bodyPen.size(bodyLabel.text ?? "", bodyWidth).Height);
			// From top to bottom: 18 margin, title, 6, body, 12, a 44-unit button, a 16 gap, and
			// the 54-unit strip.
			return (Units.s(18) + titleHeight + Units.s(6) + bodyHeight + Units.s(12) + inviteButtonHeight + Units.s(16) + Units.s(54));
		}
	}

	public override void colorSubviews() {
		inviteButton.fillColor = Theme.backActive;
	}

	public override void layoutSubviews() {
		titleLabel.pen = titlePen;
		bodyLabel.pen = bodyPen;
		inviteButton.pen = new Pen(FontDaltalia.medium(13 * Units.S), Theme.textUser, alignment: Alignment.center);
		double contentWidth = width - Units.s(36);
		titleLabel.topLeft(Units.s(18), Units.s(18), contentWidth, Math.Ceiling(titlePen.size(titleLabel.text ?? "", contentWidth).Height));
		bodyLabel.topLeft(Units.s(18), titleLabel.bottomEdge + Units.s(6), contentWidth, Math.Ceiling(bodyPen.size(bodyLabel.text ?? "", contentWidth).Height));
		double buttonWidth = Math.Min(contentWidth, Math.Ceiling(inviteButton.pen.size(inviteButton.title ?? "").Width) + Units.s(24));
		inviteButton.topLeft(Units.s(18), bodyLabel.bottomEdge + Units.s(12), buttonWidth, inviteButtonHeight);
		inviteButton.radius = inviteButtonHeight / 2;
		stripView.bottomLeft(0, 0, width, Units.s(54));
		for (int i = 0; i < tiles.Count; i++) {
			// Each tile is ceil(width / 6) wide. At a width of 343 that gives six 58-unit tiles
			// totalling 348, so the last tile overhangs rather than leaving a gap.
			tiles[i].topLeft(i * Math.Ceiling(width / 6.0), 0, Math.Ceiling(width / 6.0), Units.s(54));
		}
	}
}

/// Home card asking for a review, on the same cadence as `ReferralFace`.
public class ReviewFace : NoticeFace {
	/// How long the card keeps answering after it was last shown.
	const double visit = 3 * 86400; // three days
	/// Due again once this plus `visit` has passed since the card was last shown.
	const double rest = 30 * 86400;

	/// How long the card stays away once dismissed.
	const double snooze = 90 * 86400;

	/// <summary>
	/// The base constructor maps "ThumbsUp" to 👍, and the `setIcon` call below then replaces it.
	/// </summary>
	public ReviewFace (Action onReview)
	: base(
		"ThumbsUp",
		"How are we doing?".localized,
		"If Daltalia has been useful, a review helps more people find it.".localized,
		"Write a Review".localized,
		onReview
	) {
		// This draws the HomeIconStar photo when it loads, otherwise the ⭐️ emoji. The "ThumbsUp"
		// fallback is only used when no emoji is drawn.
		setIcon("⭐️", fallback: "ThumbsUp");
	}

	/// Never while snoozed; otherwise due if never shown, within `visit` of its last showing,
	/// or once `rest` plus `visit` has passed since then.
	bool isDue {
		get {
			Date? snoozedUntil = Observers.userDefaults.reviewCardSnoozedUntil;
			if (snoozedUntil != null && snoozedUntil > Date.now) {
				return false;
			}
			Date? shownOn = Observers.userDefaults.reviewCardShownOn;
			if (shownOn == null) {
				return true;
			}
			double sinceLastShown = Date.now.timeIntervalSince(shownOn.Value);
			return (sinceLastShown < visit || sinceLastShown >= (rest + visit));
		}
	}

	/// Snoozes the card for `snooze`.
	public void dismissed () {
		// Uses the same cadence as `ReferralFace`, with separate review keys so each card keeps
		// its own schedule.
		Observers.userDefaults.reviewCardSnoozedUntil = Date.now + snooze;
	}

	public override CardZone zone { get { return CardZone.review; } }
	public override string identity { get { return "review"; } }
	public override bool isRelevant { get { return isDue; } }
	public override void load () {
		if (!isDue) {
			return;
		}
		Date? shownOn = Observers.userDefaults.reviewCardShownOn;
		if (shownOn != null && Date.now.timeIntervalSince(shownOn.Value) < visit) {
			return;
		}
		Observers.userDefaults.reviewCardShownOn = Date.now;
	}
}
}
