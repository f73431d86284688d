/*
 * Shows a section title in one label; load sets the text and requests layout, where the label is
 * styled and placed.
 */
using Acheron;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace IxvoTia;

/* Full-width title strip for a list section. */
sealed class ActivitySectionHeader : AEView
{
	public readonly Label label = new(null, null);

	public ActivitySectionHeader()
	{
		this.addSubview(label);
	}

	public void load(string title)
	{
		label.text = title;
		setNeedsLayout();
	}

	public override void layoutSubviews()
	{
		label.pen = new Pen(FontDaltalia.medium(13 * Units.S), Theme.textSubtle, Alignment.left);
		// Measuring "Ag" gives one text line's height, and subtracting Units.s(56) leaves
		// Units.s(28) on each side.
		label.left(Units.s(28), 0, this.width - Units.s(56), label.pen.size("Ag").Height, false);
	}
}
