/*
 * Asks the user for a review, built on NoticeFace with a thumbs-up icon; tapping the card or its
 * button runs onReview. It uses the same 72-hour visit, 30-day rest and 90-day snooze cycle as the
 * referral card. Its state is kept under separate review keys in userDefaults, so the two cycles
 * run independently.
 */
namespace IxvoTia;

public class ReviewFace : NoticeFace {
	const double visit = 72 * 3600;
	const double rest = 30 * 86400;
	const double snooze = 90 * 86400;

	public ReviewFace(Action onReview)
		: base("ThumbsUp", "How are we doing?".localized, "If Mitra has been useful, a review helps more people find it.".localized, "Write a Review".localized, onReview) {
	}

	//--------------------------------------------------
	bool isDue {
		get {
			if (Observers.userDefaults.reviewCardSnoozedUntil is Date until && until > Date.now) return false;
			if (!(Observers.userDefaults.reviewCardShownOn is Date shown)) return true;
			var elapsed = Date.now.timeIntervalSince(shown);
			return elapsed < visit || elapsed >= rest + visit;
		}
	}

	public void dismissed() => Observers.userDefaults.reviewCardSnoozedUntil = Date.now + snooze;

	//--------------------------------------------------

	public override CardZone zone => CardZone.review;
	public override string identity => "review";
	public override bool isRelevant => isDue;

	public override void load() {
		if (!isDue) return;
		if (Observers.userDefaults.reviewCardShownOn is Date shown &&
			Date.now.timeIntervalSince(shown) < visit) return;
		// The stamp is written only when no visit window is open, so a window lasts 72 hours from
		// its first load.
		Observers.userDefaults.reviewCardShownOn = Date.now;
	}
}
