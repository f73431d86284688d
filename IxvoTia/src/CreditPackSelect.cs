/*
 * Shows one credit pack as a selectable card, with the pack title on the left and a check icon on
 * the right. Selection changes the border, icon and tint through set. The constructor stores the
 * pack and the selection state, then calls colorSubviews, which applies the background and replays
 * configure and set, so text and styling are in place before the first layout.
 */
using Acheron;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;

namespace IxvoTia
{

public class CreditPackSelect : AEView
{
	public CreditPack pack { get; private set; }
	public bool isSelected { get; private set; }
	private readonly Label priceLabel = new Label(null);
	private readonly ImageView isSelectedView = new ImageView(null);

	public CreditPackSelect(CreditPack pack, bool selected = false)
	{
		this.pack = pack;
		isSelected = selected;
		this.addSubview(priceLabel);
		this.addSubview(isSelectedView);
		colorSubviews();
	}

	public void configure(CreditPack pack)
	{
		this.pack = pack;
		priceLabel.text = pack.title;
		setNeedsLayout();
	}

	public void set(bool selected)
	{
		isSelected = selected;
		BorderBrush = new SolidColorBrush(selected ? Theme.backSelect : Theme.separator);
		isSelectedView.image = ImageDaltalia.daltalia(selected ? "PlanSelected" : "PlanUnselected")?.withRenderingMode(true);
		isSelectedView.tintColor = selected ? Theme.checkmarkTint : Theme.textSubtle;
	}

	public void colorSubviews()
	{
		this.backgroundColor = Theme.backPopup.tint(0.02);
		configure(pack);
		set(isSelected);
	}

	public override void layoutSubviews()
	{
		CornerRadius = new CornerRadius(Units.s(16));
		BorderThickness = new Thickness(Units.s(1));
		priceLabel.pen = new Pen(FontDaltalia.medium(22 * Units.S), ColorMitra.mitraAccent, Alignment.left);
		// The label is as wide as its measured text, rounded up so no fraction of a glyph is
		// clipped, plus a small padding.
		priceLabel.left(Units.s(20), 0, Math.Ceiling(priceLabel.pen.size(priceLabel.text ?? "").Width) + Units.s(4), Units.s(26));
		isSelectedView.right(-Units.s(20), 0, Units.s(28), Units.s(28));
	}
}

}
