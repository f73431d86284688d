/*
 * Shows a dimmed overlay over the whole container, tied to a message bubble. A glass capsule holds
 * a sideways-scrolling row of emoji reaction buttons and a more button, and an optional glass menu
 * lists action rows. Callers use present, which removes any earlier picker, converts the bubble
 * frame into container coordinates and fades the new picker in. Choosing an emoji, choosing from
 * the emoji sheet, tapping a row or tapping the dim backdrop each ends in dismiss, which fades the
 * overlay out and removes it. layoutSubviews places the capsule and menu from the stored anchor
 * and floor using stack and leadingX.
 */
namespace IxvoTia;

using Acheron;

public class TapbackPicker : AEView
{
	private readonly GlassView capsule;

	private readonly Microsoft.UI.Xaml.Controls.ScrollViewer scroller;

	private readonly TapbackStrip strip;

	private readonly List<string> emojis;

	private readonly List<Acheron.AEButton> buttons;

	private readonly Acheron.AEButton moreButton;

	private EmojiSheet? sheet;

	private readonly GlassView menu;

	private readonly List<Acheron.AEButton> rows;

	private readonly List<Label> rowLabels;

	private readonly List<ImageView> rowIcons;

	private readonly List<AEView> separators;

	private readonly Tapback? chosen;

	private readonly Windows.Foundation.Rect anchor;

	private readonly double floor;

	private readonly Action<Tapback?> onPick;

	private static GlassView surface()
	{
		if(!Theme.isDark) return GlassView.glass(DaltaliaGlassStyle.regular, false, Acheron.ColorAcheron.white);
		return GlassView.glass(DaltaliaGlassStyle.regular, false);
	}

	private TapbackPicker(Tapback? chosen, List<Item> items, Windows.Foundation.Rect anchor, double floor, Action<Tapback?> onPick)
	{
		this.capsule = surface();
		this.scroller = new Microsoft.UI.Xaml.Controls.ScrollViewer()
		{
			HorizontalScrollMode = Microsoft.UI.Xaml.Controls.ScrollMode.Enabled,
			HorizontalScrollBarVisibility = Microsoft.UI.Xaml.Controls.ScrollBarVisibility.Hidden,
			VerticalScrollMode = Microsoft.UI.Xaml.Controls.ScrollMode.Disabled,
			VerticalScrollBarVisibility = Microsoft.UI.Xaml.Controls.ScrollBarVisibility.Disabled,
			ZoomMode = Microsoft.UI.Xaml.Controls.ZoomMode.Disabled
		};
		this.strip = new TapbackStrip();
		this.buttons = new List<Acheron.AEButton>();
		this.moreButton = new Acheron.AEButton(null!, ImageDaltalia.daltalia("plus"));
		this.menu = surface();
		this.rows = new List<Acheron.AEButton>();
		this.rowLabels = new List<Label>();
		this.rowIcons = new List<ImageView>();
		this.separators = new List<AEView>();
		this.chosen = chosen;
		this.anchor = anchor;
		this.floor = floor;
		this.onPick = onPick;

		this.backgroundColor = Acheron.ColorAcheron.black.alpha(0.12);

		capsule.borderColor = Theme.separator;
		this.addSubview(capsule);

		// The order is each classic tapback, then the current choice if it is not classic, then
		// recent ones, then quick ones. Distinct keeps the first copy, so a recent emoji that is
		// also classic stays in its classic slot.
		emojis = Tapback.allCases.Select(tapback => tapback.emoji).Concat(chosen is { isClassic: false } current ? [current.emoji] : []).Concat(Tapback.recent).Concat(Tapback.quick).Distinct().ToList();

		scroller.Content = strip;
		capsule.contentView.addSubview(scroller);

		foreach(var emoji in emojis)
		{
			var tapback = Tapback.fromEmoji(emoji);
			var button = new Acheron.AEButton(emoji, image: null!);
			Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(button, tapback.label);
			// The current reaction is highlighted, since tapping it again removes it.
			if(tapback == chosen) button.backgroundColor = Theme.linkTint.alpha(0.35);
			button.addAction(() => pick(tapback));
			strip.addSubview(button);
			buttons.Add(button);
		}

		moreButton.tintColor = Theme.textSubtle;
		moreButton.backgroundColor = Theme.backControl;
		Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(moreButton, "More Emoji".localized);
		moreButton.addAction(browse);
		strip.addSubview(moreButton);

		menu.borderColor = Theme.separator;
		// With no items the menu stays hidden, and layout gives it zero height.
		menu.isHidden = items.Count == 0;
		this.addSubview(menu);
		for(var i = 0; i < items.Count; i++)
		{
			var item = items[i];
			var label = new Label() { text = item.title, IsHitTestVisible = false };
			var icon = new ImageView(null!) { image = item.image, tintColor = Theme.textAssistant, contentMode = ImageView.ContentMode.scaleAspectFit, IsHitTestVisible = false };
			var row = new Acheron.AEButton(null!);
			row.addSubview(label);
			row.addSubview(icon);
			// Dismiss starts before the handler runs, so anything the handler presents appears
			// while this overlay fades out.
			row.addAction(() => { dismiss(); item.handler(); });
			menu.contentView.addSubview(row);
			rows.Add(row);
			rowLabels.Add(label);
			rowIcons.Add(icon);
			// Dividers go only between rows, one fewer than the rows, so layoutSubviews places
			// divider i just under row i.
			if(i != 0)
			{
				var divider = new AEView { backgroundColor = Theme.separator };
				menu.contentView.addSubview(divider);
				separators.Add(divider);
			}
		}

		// A tap on the dim backdrop closes the picker without a choice.
		this.addAction(dismiss);
	}

	private void pick(Tapback tapback)
	{
		// Tapping the reaction that is already chosen reports null, which clears it. Any other
		// reaction is reported as the new choice.
		onPick(tapback != chosen ? tapback : null);
		dismiss();
	}

	private void browse()
	{
		// An emoji chosen from the sheet is remembered as recent before going through pick, so
		// later pickers list it in the strip.
		sheet = new EmojiSheet(chosen?.emoji, emoji =>
		{
			var tapback = Tapback.fromEmoji(emoji);
			Tapback.remember(tapback);
			pick(tapback);
		});
		this.addSubview(sheet);
		capsule.isHidden = true;
		menu.isHidden = true;
		setNeedsLayout();
		this.sheet.focusSearch();
	}

	private void dismiss()
	{
		Acheron.ViewAnimation.animate(0.15, () =>
		{
			this.alpha = 0;
		}, completion: () =>
		{
			// Removal waits for the 0.15 second fade so the fade stays visible.
			this.removeFromSuperview();
		});
	}

	public override void layoutSubviews()
	{
		base.layoutSubviews();

		var inner = 8.0.s();
		var diameter = 42.0.s();
		var size = 44.0.s();
		// The width fits seven and a half 44-point slots plus the insets, capped at the overlay
		// width less 16.
		var width = Math.Min(inner * 2 + size * 7.5, this.width - 16.0.s());
		var height = inner * 2 + diameter;
		// This is the menu's width. Each row is 48 high, so moreTotal is the menu's full height.
		var rowHeight = 230.0.s();
		var moreTotal = 48.0.s() * rows.Count;

		var (y, menuTop) = stack(anchor.Top, anchor.Bottom, 8.0.s(), floor - 8.0.s(), height, moreTotal, 10.0.s());
		var x = leadingX(width);

		capsule.topLeft(x, y, width, height, animate: true);
		ViewMitraTheme.applyCapsuleCorners(capsule);
		capsule.borderWidth = 0.5.s();
		scroller.topLeft(0, 0, width, height);

		// The extra 40 covers the more button, which sits 2 past the last slot and is 38 wide.
		strip.stripWidth = inner * 2 + size * buttons.Count + 40.0.s();
		strip.InvalidateMeasure();
		for(var i = 0; i < buttons.Count; i++)
		{
			buttons[i].topLeft(inner + size * i, inner, diameter, diameter);
			buttons[i].cornerRadius = diameter / 2;
			buttons[i].pen = new Pen(Font.system(22 * Units.S), Theme.textAssistant, Alignment.center);
		}
		moreButton.topLeft(inner + size * buttons.Count + 2.0.s(), inner + 2.0.s(), 38.0.s(), 38.0.s());
		moreButton.cornerRadius = 19.0.s();
		moreButton.imageSize = 17.0.s();
		sheet?.center(width: Math.Min(400.0.s(), this.width - 32.0.s()), height: Math.Min(460.0.s(), this.height - 32.0.s()));

		menu.topLeft(leadingX(rowHeight), menuTop, rowHeight, moreTotal, animate: true);
		menu.cornerRadius = 14.0.s();
		menu.borderWidth = 0.5.s();
		for(var i = 0; i < rows.Count; i++)
		{
			rows[i].topLeft(0, 48.0.s() * i, rowHeight, 48.0.s());
			rowLabels[i].pen = new Pen(FontDaltalia.regular(15 * Units.S), Theme.textAssistant, Alignment.left);
			// The label leaves 64 at the row's end for the 20-wide icon and its 16 inset.
			rowLabels[i].left(16.0.s(), 0, rowHeight - 64.0.s(), 48.0.s());
			rowIcons[i].right(-16.0.s(), 0, 20.0.s(), 20.0.s());
		}
		for(var i = 0; i < separators.Count; i++)
			separators[i].topLeft(0, 48.0.s() * (i + 1), rowHeight, 0.5.s());
	}

	private double leadingX(double width)
	{
		// In right-to-left layout the trailing edge lines up with the bubble's right edge, and
		// otherwise the leading edge with its left. The result is then clamped to an 8 margin, and
		// the right-hand clamp wins when space runs out.
		var x = Acheron.Screen.layoutIsRTL ? this.anchor.Right - width : this.anchor.Left;
		return Math.Min(Math.Max(x, 8.0.s()), this.width - width - 8.0.s());
	}

	// Puts the menu below the bubble when it fits above the floor and above the bubble otherwise,
	// with the capsule above both, each separated by the gap.
	private static (double Y, double MenuTop) stack(
		double bubbleTop, double bubbleBottom, double top, double floor, double capsuleH, double menuH, double gap)
	{
		var below = bubbleBottom + gap, above = bubbleTop - gap - menuH;
		// Example at scale 1: top 8, floor 592, capsule 58, menu 96, gap 10, bubble 300 to 340.
		// Below is 350, which fits under 496, so menuTop is 350. The lower bound of 76 keeps room
		// for the capsule above.
		var menuTop = Math.Max(top + capsuleH + gap, Math.Min(floor - menuH, below <= floor - menuH ? below : above >= top + capsuleH + gap ? above : floor - menuH));
		// The capsule sits a gap above the higher of bubble and menu. In the example, min(300,
		// 350) - 10 - 58 gives 232, and the result is never above top.
		return (Math.Max(top, Math.Min(bubbleTop, menuTop) - gap - capsuleH), menuTop);
	}

	/// Replaces any picker in the container and anchors the new one to the bubble's frame.
	public static void present(Tapback? chosen, List<Item> items, AEView bubble, double floor, AEView container, Action<Tapback?> onPick)
	{
		// Earlier pickers are removed, so the container holds one overlay at a time.
		foreach(var existing in container.subviews.OfType<TapbackPicker>().ToList())
			existing.removeFromSuperview();
		// These bubble bounds in container coordinates match the picker's own, because the picker
		// fills the container from the origin.
		var picker = new TapbackPicker(chosen, items, bubble.convert(new Windows.Foundation.Rect(0, 0, bubble.width, bubble.height), container), floor, onPick);
		container.addSubview(picker);
		picker.topLeft(0, 0, container.width, container.height);
		picker.alpha = 0;
		Acheron.ViewAnimation.animate(0.15, () => { picker.alpha = 1; });
	}

	public record Item(string title, Image image, Action handler);
}
