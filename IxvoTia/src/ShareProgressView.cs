/*
 * Draws a progress bar with a percentage label under it. Setting progress updates the label text
 * and requests layout, where the fill's width is derived from the track's width; colorSubviews
 * reapplies Theme colors and also requests layout.
 */
namespace IxvoTia;

using Acheron;

public class ShareProgressView : AEView
{
	private readonly ColorView trackView = new(ColorAcheron.clear);
	private readonly ColorView fillView = new(ColorAcheron.clear);
	private readonly Label percentLabel = new(null, null);

	// ----------------------------------------------------------
	public ShareProgressView()
	{
		addSubview(trackView);
		trackView.addSubview(fillView);
		addSubview(percentLabel);
		colorSubviews();
	}

	// ----------------------------------------------------------
	public void colorSubviews()
	{
		trackView.backgroundColor = ColorAcheron.blend(Theme.textTitle, Theme.backMain, 0.5);
		fillView.backgroundColor = Theme.textTitle;
		setNeedsLayout();
	}

	// ----------------------------------------------------------
	private double _progress;
	public double progress
	{
		get => _progress;
		set
		{
			_progress = value;
			// P0 formats the fraction as a whole percent in the app locale, so 0.42 shows as 42
			// percent.
			percentLabel.text = value.ToString("P0", Daltalia.appLocale);
			setNeedsLayout();
		}
	}

	// ----------------------------------------------------------
	public override void layoutSubviews()
	{
		percentLabel.pen = new Pen(FontDaltalia.medium(16*Units.S), Theme.textTitle, Alignment.center);

		trackView.center(0, (-15).s(), width - 32.s(), 6.s());
		trackView.cornerRadius = 3.s();
		// The fill width is a share of the track, so progress 0.25 on a 200-unit track gives a
		// 50-unit fill.
		fillView.topLeft(0, 0, progress * trackView.width, trackView.height);
		fillView.cornerRadius = 3.s();
		percentLabel.center(0, 15.s(), width, 24.s());
	}
}
