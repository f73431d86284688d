/*
 * A twelve-key dialpad with digits, star and hash that shows the keys tapped so far and sends them
 * in batches. Each tap reports its key at once through onDigitTapped, adds it to both the display
 * string and a pending list, and restarts a one-second timer on the main queue. When that timer
 * fires, or the view is about to disappear, the pending keys are joined and passed to
 * onSendDigits, and the display is cleared. Backspace removes the last key from both and restarts
 * or drops the timer. Layout sizes the keys to fit the view and places them in a three-by-four
 * grid.
 */
using Acheron;
using Microsoft.UI.Xaml.Automation;
namespace IxvoTia;

public class KeypadViewController : AEViewController
{
	public Action<string> onDigitTapped;
	public Action<string> onSendDigits;

	readonly Label digitsLabel = new Label(null, null);
	readonly AEButton backspaceButton = AEButtonMitra.mitraSystem();
	readonly List<AEButton> digitButtons = new List<AEButton>();
	readonly List<AttributedLabel> digitTitles = new List<AttributedLabel>();
	string digits = "";
	readonly List<string> pendingDigits = new List<string>();
	DispatchWorkItem sendTimer;

	/// <summary>
	/// The order here is the grid order: index i goes to row i / 3 and column i % 3 in layout, and
	/// digitTapped gets that same index. Letters, when present, become a smaller second line under
	/// the number.
	/// </summary>
	static readonly (string number, string letters)[] buttonData = new[] {
		("1", ""), ("2", "ABC"), ("3", "DEF"),
		("4", "GHI"), ("5", "JKL"), ("6", "MNO"),
		("7", "PQRS"), ("8", "TUV"), ("9", "WXYZ"),
		("*", ""), ("0", "+"), ("#", ""),
	};

	/// <summary>
	/// Cancelling the previous item means only the newest one fires, so each tap moves the send a
	/// full second later. Taps at 0, 0.5 and 0.8 seconds are all sent together as one string at 1.8
	/// seconds.
	/// </summary>
	void scheduleSend()
	{
		sendTimer?.cancel();
		var item = new DispatchWorkItem(flushPendingDigits);
		sendTimer = item;
		DispatchWorkItemAcheron.asyncAfter(DispatchQueue.main, 1.0, item);
	}

	void backspaceTapped()
	{
		if (digits.Length == 0) {
			return;
		}
		// Removing the last character cannot fail here because the empty case returned above.
		digits = digits[..^1];
		digitsLabel.text = digits.Length == 0 ? null : digits;
		view.setNeedsLayout();
		// digits and pendingDigits grow together in digitTapped, so the last pending key is the
		// one just removed from the display.
		if (pendingDigits.Count > 0) pendingDigits.RemoveAt(pendingDigits.Count - 1);
		ViewAcheron.set_isHidden(backspaceButton, digits.Length == 0);
		sendTimer?.cancel();
		// With nothing left pending the timer is dropped instead of rescheduled, so deleting every
		// unsent key sends nothing.
		if (pendingDigits.Count == 0) sendTimer = null;
		else scheduleSend();
	}

	void digitTapped(int index)
	{
		var d = buttonData[index].number;
		digits += d;
		digitsLabel.text = digits;
		view.setNeedsLayout();
		ViewAcheron.set_isHidden(backspaceButton, false);
		// This fires once per key right away, while onSendDigits only fires later with the whole
		// batch.
		onDigitTapped?.Invoke(d);
		pendingDigits.Add(d);
		scheduleSend();
	}

	void flushPendingDigits()
	{
		// flushPendingDigits is also called directly from viewWillDisappear, so the timer is
		// cancelled here to stop it from running the flush a second time.
		sendTimer?.cancel();
		sendTimer = null;
		if (pendingDigits.Count == 0) return;
		var combined = string.Concat(pendingDigits);
		pendingDigits.Clear();
		digits = "";
		digitsLabel.text = null;
		ViewAcheron.set_isHidden(backspaceButton, true);
		onSendDigits?.Invoke(combined);
	}

	public override void viewDidLoad()
	{
		base.viewDidLoad();
		ViewAcheron.set_backgroundColor(view, Theme.backPopup);
		ViewAcheron.addSubview(view, digitsLabel);
		backspaceButton.image = Image.named("Backspace")?.withRenderingMode(true);
		AutomationProperties.SetName(backspaceButton, StringAcheron.localized("Delete"));
		backspaceButton.tintColor = Theme.textTitle;
		backspaceButton.addAction(backspaceTapped);
		ViewAcheron.set_isHidden(backspaceButton, true);
		ViewAcheron.addSubview(view, backspaceButton);
		for (int i = 0; i < buttonData.Length; i++) {
			var (number, letters) = buttonData[i];
			// The for-loop variable i is shared by all iterations, so each closure gets its own
			// copy to keep its own key index.
			var idx = i;
			var button = AEButtonMitra.mitraSystem();
			button.fillColor = Theme.backControl;
			var str = new AttributedString(number, new TextAttributes {
				font = FontDaltalia.medium(28 * Units.S),
				color = Theme.textTitle,
				paragraph = new ParagraphStyle { alignment = Alignment.center },
			});
			if (letters.Length > 0) {
				str.append("\n" + letters, new TextAttributes {
					font = FontDaltalia.regular(10 * Units.S),
					color = Theme.textBold,
					paragraph = new ParagraphStyle { alignment = Alignment.center },
				});
			}
			var title = new AttributedLabel {
				numberOfLines = 2,
				attributedText = str,
				IsHitTestVisible = false,
			};
			AutomationProperties.SetName(button, number);
			ViewAcheron.addSubview(button, title);
			button.addAction(() => digitTapped(idx));
			ViewAcheron.addSubview(view, button);
			digitButtons.Add(button);
			digitTitles.Add(title);
		}
	}

	public override void viewDidLayoutSubviews()
	{
		base.viewDidLayoutSubviews();
		// The pen is fitted to the current text on every layout pass, which is why tapping and
		// backspace call setNeedsLayout after changing the text.
		digitsLabel.pen = PenFitting.fitting(
			new Pen(FontDaltalia.medium(32 * Units.S), Theme.textTitle, Alignment.center),
			digitsLabel.text ?? "",
			ViewAcheron.get_width(view) - Units.s(64),
			0.5);
		var top = safeAreaInsets.top;
		var bottom = safeAreaInsets.bottom;
		var space = Units.s(8);
		var width = ViewAcheron.get_width(view);
		ViewAcheron.top(digitsLabel, 0, top + Units.s(12), width - Units.s(64), Units.s(44));
		ViewAcheron.topRight(backspaceButton, -Units.s(20), top + Units.s(12), Units.s(44), Units.s(44));
		var gridTop = ViewAcheron.get_bottomEdge(digitsLabel) + Units.s(8);
		var maxButtonSize = (width - Units.s(96)) / 3;
		var maxButtonSizeForHeight = (ViewAcheron.get_height(view) - bottom - Units.s(12) - gridTop - space * 3) / 4;
		// The key size is the smallest of three limits: 72 scaled units, a width limit (three
		// keys, with 96 units kept for gaps), and a height limit (four rows with three gaps of
		// space). At scale 1 with a width of 390, the width limit is (390 - 96) / 3 = 98, so 72 is
		// used unless the height limit is smaller.
		var buttonSize = new[] { Units.s(72), maxButtonSize, maxButtonSizeForHeight }.Min();
		// The leftover width is split into four equal gaps: the left margin, two gaps between keys
		// and the right margin. For a width of 390 and a key size of 72, the gap is (390 - 216) /
		// 4 = 43.5, so the columns start at 43.5, 159 and 274.5.
		var gridLeft = (width - buttonSize * 3) / 4;
		for (int i = 0; i < digitButtons.Count; i++) {
			var row = i / 3;
			var col = i % 3;
			var x = gridLeft + col * (buttonSize + gridLeft);
			var y = gridTop + row * (buttonSize + space);
			ViewAcheron.topLeft(digitButtons[i], x, y, buttonSize, buttonSize, true);
			// A radius of half the size makes each square key a circle.
			digitButtons[i].radius = buttonSize / 2;
			var titleSize = digitTitles[i].sizeThatFits(buttonSize);
			ViewAcheron.center(digitTitles[i], 0, 0, buttonSize, titleSize.Height);
		}
	}

	public override void viewWillDisappear(bool animated)
	{
		base.viewWillDisappear(animated);
		// Keys tapped within the last second are sent now instead of waiting for the timer.
		flushPendingDigits();
	}
}
