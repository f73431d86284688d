/*
 * Builds three home-screen cards: an assistant card, a credits card and a desktop-app notice. The
 * assistant card filters the observed calls down to one assistant. It shows today's incoming,
 * outgoing and minute totals through a StatBox of three StatViews, and speaks today's and lifetime
 * totals for accessibility. The credits card reads the latest usage balance into a level bar,
 * three StatViews and a buy button. The desktop notice decides relevance from snooze and shown-on
 * dates kept in user defaults. Each card fills its data in load(), sets colors in colorSubviews()
 * and positions subviews in layoutSubviews(), and faceHeight sums the same spacings that layout
 * uses.
 */
namespace IxvoTia;


using System;
using System.Collections.Generic;
using Windows.UI;
using Acheron;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using System.Linq;

/// <summary>
/// A pinned assistant's card: avatar, name and topic, then the day's totals.
/// Tapping passes the assistant on.
/// </summary>
public class AssistantFace : Face
{
	public readonly ImageView avatarView = new() { contentMode = ImageView.ContentMode.scaleAspectFill };
	public readonly Label nameLabel = new();
	public readonly Label topicLabel = new();

	private readonly ImageView chevronView = new(ImageDaltalia.daltalia("chevron.forward"))
	{
		contentMode = ImageView.ContentMode.scaleAspectFit
	};

	private readonly ColorView dividerView = new(ColorAcheron.clear);
	private readonly Label todayLabel = new();
	private readonly StatBox todayBox = new();

	/// <summary>
	/// Keys both the call filter in load and the card's identity, and is captured by the tap
	/// action.
	/// </summary>
	private readonly string assistantId;
	private readonly Action<string> onTapped;

	public AssistantFace(string assistantId, Action<string> onTapped)
	{
		this.assistantId = assistantId;
		this.onTapped = onTapped;

		foreach (var view in new UIElement[] { avatarView, nameLabel, topicLabel, chevronView, dividerView })
		{
			this.addSubview(view);
		}

		todayLabel.text = "Today".localized;
		this.addSubview(todayLabel);
		this.addSubview(todayBox);

		// The closure captures assistantId, so every tap reports this card's assistant.
		this.addAction(() => onTapped(assistantId));
		colorSubviews();
	}

	/// <summary>
	/// Mirrors layoutSubviews top to bottom: 16 margin, 44 avatar, 14 gap, 1 divider, 12 gap, 16
	/// "Today" label, 6 gap, the stat row and a 16 bottom margin; change both together.
	/// </summary>
	public override double faceHeight =>
		Units.s(16) + Units.s(44) + Units.s(14) + Units.s(1) + Units.s(12) + Units.s(16) + Units.s(6) + StatBox.height + Units.s(16);

	public override CardZone zone => CardZone.permanent;
	/// <summary>
	/// Uppercasing makes ids that differ only in letter case produce the same identity.
	/// </summary>
	public override string identity => "assistant:" + assistantId.ToUpperInvariant();

	public override void load()
	{
		var assistant = Observers.assistants.assistant(assistantId);
		// A missing assistant, or one with a null or empty name, falls back to the localized app
		// name, which also feeds the avatar and the accessible name.
		var name = assistant?.name is { Length: > 0 } n ? n : "Daltalia".localized;

		nameLabel.text = name;
		topicLabel.text = assistant?.topic;
		avatarView.image = AssistantAvatar.image(assistant?.avatar ?? "", name, Units.s(44));

		// Every observed call for this assistant, whenever it happened; this list is what the
		// lifetime figures are spoken from.
		var calls = Observers.calls.calls.Where(call => call.raw.assistantId == assistantId).Select(call => call.raw).ToList();
		// Compares local calendar days, so a call started yesterday at 23:59 local time is not
		// counted; calls without a start time are left out.
		var today = calls.Where(call => call.startedAt is Date date && date.instant.LocalDateTime.Date == DateTime.Today).ToList();
		todayBox.load(today);

		// The name, topic and counts are the card telling its whole story, not decoration.
		AutomationProperties.SetName(this, name);

		// Help text is spoken in this order: topic when non-empty, then today's figures, then
		// lifetime figures, joined with ". ".
		var spoken = new List<string>();
		if (assistant?.topic is { Length: > 0 } topic) { spoken.Add(topic); }
		spoken.Add(accessibleStats("Today".localized, today));
		spoken.Add(accessibleStats("Lifetime".localized, calls));

		AutomationProperties.SetHelpText(this, string.Join(". ", spoken));

		setNeedsLayout();
	}

	/// <summary>The same three counts the row shows, worded as they will be spoken.</summary>
	private static string accessibleStats(string period, List<ConversationStruct> calls)
	{
		// A call missing either its start or its end adds zero seconds rather than being skipped
		// from the counts.
		var seconds = calls.Sum(call =>
			call.startedAt is Date started && call.endedAt is Date ended ? ended.timeIntervalSince(started) : 0);

		// Minutes are truncated: 150 seconds gives 2. Calls whose direction is neither "inbound"
		// nor "outbound" appear in no count, and the arithmetic matches StatBox.load so spoken and
		// shown figures agree.
		return $"{period}. {"Incoming".localized}: {calls.Count(call => call.direction == "inbound")}. {"Outgoing".localized}: {calls.Count(call => call.direction == "outbound")}. {"Minutes".localized}: {(int)(seconds / 60)}";
	}

	public override void colorSubviews()
	{
		chevronView.tintColor = Theme.textSubtle.alpha(0.65);
		dividerView.backgroundColor = Theme.separator;
		todayBox.colorSubviews();
	}

	public override void layoutSubviews()
	{
		// Pens are rebuilt on every layout, so they pick up the current Theme colors and Units.S
		// scale.
		nameLabel.pen = new(FontDaltalia.medium(15 * Units.S), Theme.textTitle);
		topicLabel.pen = new(FontDaltalia.regular(12 * Units.S), Theme.textSubtle);
		todayLabel.pen = new(FontDaltalia.medium(12 * Units.S), Theme.textSubtle, Alignment.center);

		avatarView.topLeft(Units.s(16), Units.s(16), Units.s(44), Units.s(44));
		avatarView.cornerRadius = Units.s(22);

		chevronView.topRight(-Units.s(16), Units.s(26), Units.s(24), Units.s(24));

		// Width is chevron leading edge minus avatar trailing edge minus 24, so with a 12 start
		// offset the name ends 12 before the chevron.
		nameLabel.topLeft(avatarView.trailingEdge + Units.s(12), avatarView.topEdge + Units.s(1), chevronView.leadingEdge - avatarView.trailingEdge - Units.s(24), Units.s(25));
		// The topic reuses the name label's frame values, so the name must be laid out first.
		topicLabel.topLeft(nameLabel.leadingEdge, nameLabel.bottomEdge + Units.s(1), nameLabel.width, Units.s(18));

		dividerView.topLeft(Units.s(16), avatarView.bottomEdge + Units.s(14), this.width - Units.s(32), Units.s(1));

		todayLabel.topLeft(Units.s(16), dividerView.bottomEdge + Units.s(12), this.width - Units.s(32), Units.s(16));
		todayBox.top(0, todayLabel.bottomEdge + Units.s(6), this.width - Units.s(32), StatBox.height);
	}
}

/// <summary>
/// Three equal statistics — incoming, outgoing, minutes — laid out on the box's own width.
/// </summary>
public class StatBox : AEView
{
	public const double valueSize = 20, captionSize = 11;
	/// <summary>
	/// Fixed sizes 20 and 11 give 20 + 4 + 15 = 39 units, scaled.
	/// </summary>
	public static double statHeight => StatView.height(valueSize, captionSize);
	private readonly StatView[] stats = [new(valueSize, captionSize), new(valueSize, captionSize), new(valueSize, captionSize)];

	public static double height => statHeight;

	public StatBox()
	{
		foreach (var stat in stats)
		{
			this.addSubview(stat);
		}

		colorSubviews();
	}

	public void load(List<ConversationStruct> calls)
	{
		// Same rules as AssistantFace.accessibleStats: incomplete calls add zero seconds and
		// minutes are truncated.
		var seconds = calls.Sum(call =>
			call.startedAt is Date started && call.endedAt is Date ended ? ended.timeIntervalSince(started) : 0);

		stats[0].load(calls.Count(call => call.direction == "inbound").ToString(), "Incoming".localized);
		stats[1].load(calls.Count(call => call.direction == "outbound").ToString(), "Outgoing".localized);
		stats[2].load(((int)(seconds / 60)).ToString(), "Minutes".localized);
	}

	public void colorSubviews()
	{
		this.backgroundColor = ColorAcheron.clear;

		foreach (var stat in stats)
		{
			stat.colorSubviews();
		}
	}

	public override void layoutSubviews()
	{
		// Each stat gets a third of the width less 10 units, so a 300-wide box gives slots of
		// 300/3 − s(10) each, leaving gaps between them.
		var slot = this.width / 3 - Units.s(10);

		// Offsets of −width/3, 0 and +width/3 place the three stats on the left, middle and right
		// thirds.
		stats[0].center(-this.width / 3, 0, slot, statHeight);
		stats[1].center(0, 0, slot, statHeight);
		stats[2].center(this.width / 3, 0, slot, statHeight);
	}
}

/// <summary>A figure with its caption below, sharing pens.</summary>
public class StatView : AEView
{
	public readonly Label valueLabel = new();
	public readonly Label captionLabel = new();
	private readonly double valueSize;
	private readonly double captionSize;

	public StatView(double valueSize = 30, double captionSize = 14)
	{
		this.valueSize = valueSize;
		this.captionSize = captionSize;

		this.addSubview(valueLabel);
		this.addSubview(captionLabel);
	}

	/// <summary>
	/// Value height, a 4-unit gap, then the caption height plus 4; this must match the frames set
	/// in layoutSubviews.
	/// </summary>
	public static double height(double valueSize, double captionSize) =>
		Units.s(valueSize) + Units.s(4) + Units.s(captionSize + 4);

	public void load(string value, string label)
	{
		valueLabel.text = value;
		captionLabel.text = label;
	}

	/// <summary>
	/// Colors live in the pens built during layout, so recoloring only needs a new layout pass.
	/// </summary>
	public void colorSubviews() => setNeedsLayout();

	public override void layoutSubviews()
	{
		valueLabel.pen = new(FontDaltalia.medium(valueSize * Units.S), Theme.textTitle, Alignment.center);
		captionLabel.pen = new(FontDaltalia.regular(captionSize * Units.S), Theme.textSubtle, Alignment.center);

		valueLabel.top(0, 0, this.width, Units.s(valueSize));
		captionLabel.bottom(0, 0, this.width, Units.s(captionSize + 4));
	}
}

/// <summary>
/// How much talking is left, felt at a glance before the numbers — a level graduated by
/// the balance. Tapping opens the store; its button buys a package or, already subscribed, adds to it.
/// </summary>
public class CreditsFace : Face
{
	private readonly Label titleLabel = new();
	private readonly AEView track = new();
	private readonly AEView fill = new();
	private readonly StatView remaining = new(20, 11);
	private readonly StatView talkTime = new(20, 11);
	private readonly StatView outlook = new(20, 11);
	private readonly AEButton buyButton;
	/// <summary>
	/// Fraction of the balance still left, clamped to 0…1; set in load and read in layoutSubviews
	/// to size the fill.
	/// </summary>
	private double ratio;

	public CreditsFace(Action onBuy, Action onOpen)
	{
		titleLabel.text = "Credits".localized;
		track.addSubview(fill);
		buyButton = AEButtonMitra.mitraHomeAction();
		buyButton.addAction(onBuy);

		foreach (var view in new AEView[] { titleLabel, track, remaining, talkTime, outlook, buyButton })
		{
			this.addSubview(view);
		}

		this.addAction(onOpen);
		colorSubviews();
	}

	public override double faceHeight => Units.s(80) + StatView.height(20, 11) + Units.s(16);

	public override CardZone zone => CardZone.permanent;

	// Only once a balance is known.
	public override bool isRelevant => UsageSummary.latest?.balance is not null;

	public override void load()
	{
		// Without a balance the card keeps whatever it showed before.
		if (UsageSummary.latest?.balance is not { } balance)
		{
			return;
		}

		var left = balance.left;
		var total = balance.used + balance.left;
		// With 30 used and 70 left the ratio is 0.7; a negative left clamps to 0, and a zero total
		// gives 0.
		ratio = total > 0 ? Math.Min(1, Math.Max(0, left / total)) : 0;

		buyButton.title = Observers.appStore.isPaidSubscriber ? "Add".localized : "Upgrade".localized;

		remaining.load(CreditBalance.text(left), "Left".localized);
		// A negative balance counts as zero, and partial minutes are floored: 70 left at 3 per
		// minute shows 23.
		talkTime.load(CallTime.compact(Math.Floor(Math.Max(0, left) / balance.creditsPerMinuteNow)), "Call time".localized);

		// The third stat prefers a run-out day, then days until renewal, then credits used.
		if (balance.runsOut is { } runsOut)
		{
			outlook.load(day(runsOut), "Runs out".localized);
		}
		else if (balance.renews is { } renews)
		{
			outlook.load(
				"%dd".localized.format(days(renews)),
				"Until renewal".localized
			);
		}
		else
		{
			outlook.load(CreditBalance.text(balance.used), "Used".localized);
		}

		setNeedsLayout();
	}

	public override void colorSubviews()
	{
		track.backgroundColor = Theme.separator;
		fill.backgroundColor = ColorMitra.mitraAccent;

		foreach (var stat in new[] { remaining, talkTime, outlook })
		{
			stat.colorSubviews();
		}

		buyButton.fillColor = Theme.backControl;

		setNeedsLayout();
	}

	private static string day(Date date) => date.format(DateTemplate.bestPattern("MMMd", Daltalia.appLocale), Daltalia.appLocale);

	/// <summary>
	/// A renewal date already passed shows 0 rather than a negative count.
	/// </summary>
	private static int days(Date date) => Math.Max(0, (date.instant.LocalDateTime.Date - DateTime.Today).Days);

	public override void layoutSubviews()
	{
		titleLabel.pen = new(FontDaltalia.medium(19 * Units.S), Theme.textTitle, Alignment.center);
		titleLabel.top(0, Units.s(16), this.width - Units.s(32), Units.s(32));

		// Sized to the label it carries, and round — a pill in the corner, clear of the bar.
		buyButton.pen = new(FontDaltalia.medium(14 * Units.S), Theme.textMonochrome, Alignment.center);
		// The width is measured from the title with the pen set on the line above, plus 28 units
		// of padding, so the pen must be set first.
		buyButton.topRight(-Units.s(16), Units.s(16), Math.Ceiling(buyButton.pen.size(buyButton.title ?? "").Width) + Units.s(28), Units.s(32));
		buyButton.radius = -1;

		track.top(0, Units.s(60), this.width - Units.s(32), Units.s(6));
		track.cornerRadius = Units.s(3);
		// The fill is a child of the track, so x and y are 0, and the track must be sized first
		// because its width is read here.
		fill.topLeft(0, 0, track.width * ratio, track.height);
		fill.cornerRadius = Units.s(3);

		var third = (this.width - Units.s(32)) / 3;
		var statHeight = StatView.height(20, 11);

		remaining.topLeft(Units.s(16), Units.s(80), third, statHeight);
		talkTime.topLeft(Units.s(16) + third, Units.s(80), third, statHeight);
		outlook.topLeft(Units.s(16) + 2 * third, Units.s(80), third, statHeight);
	}
}

/// <summary>
/// The desktop app's card. Offered for a few days after it first shows, then again after
/// a month's rest; dismissing it puts it away for three months.
/// </summary>
public class DesktopFace : NoticeFace
{
	/// <summary>
	/// Durations in seconds: a 3-day visit, a 30-day rest and a 90-day snooze.
	/// </summary>
	private const double visit = 3 * 24 * 3600, rest = 30 * 24 * 3600, snooze = 90 * 24 * 3600;

	public static Uri downloadURL => Config.macDownloadURL;

	public DesktopFace(Action onDownload) : base(
		"Mac",
		"Get Daltalia for Mac".localized,
		"Link iMessage and WhatsApp so Daltalia can read and send your messages from any device.".localized,
		"Download for Mac".localized,
		onDownload)
	{
		setIcon("💻", "Mac");
	}

	private bool isDue
	{
		get
		{
			// An active snooze hides the card whatever its shown-on date.
			if (Observers.userDefaults.desktopCardSnoozedUntil is { } snoozed && snoozed > Date.now)
			{
				return false;
			}

			// A card never recorded as shown is due at once.
			if (Observers.userDefaults.desktopCardShownOn is not { } shown)
			{
				return true;
			}

			var since = Date.now.timeIntervalSince(shown);

			// Shown 2 days ago, it is still due; at 10 days it is resting; from 33 days on it is
			// due again.
			return since < visit || since >= visit + rest;
		}
	}

	private static bool needsDesktop => false;

	/// <summary>
	/// Stored in user defaults, so the 90-day snooze outlasts this instance.
	/// </summary>
	public void dismissed() => Observers.userDefaults.desktopCardSnoozedUntil = Date.now + snooze;

	public override CardZone zone => CardZone.desktop;
	public override string identity => "desktop";
	public override bool isRelevant => needsDesktop && isDue;
}
