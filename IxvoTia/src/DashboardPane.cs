/*
 * Frames dashboard content on a themed surface whose look depends on the chosen style: canvas uses
 * the main background, and the others use the popup background. Only panel gets rounded corners
 * and a border, and only sidebar insets its content view.
 */
using Acheron;
using Microsoft.UI.Xaml;

namespace IxvoTia;

public class DashboardPane : AEView
{

	public enum Style
	{
		sidebar,
		inspector,
		panel,
		canvas
	}

	readonly Style style;
	public readonly AEView contentView = new AEView();

	public DashboardPane(Style style)
	{
		this.style = style;
		updateSurface();
		// Colors come from Theme, so they are applied again whenever the theme changes.
		ActualThemeChanged += (_, _) => updateSurface();
		this.addSubview(contentView);
	}

	void updateSurface()
	{
		this.backgroundColor = style == Style.canvas ? Theme.backMain : Theme.backPopup;
		this.borderColor = Theme.textTitle.alpha(0.1);
	}

	protected override void didResize()
	{
		// Runs layout again on every resize, so the corner radius and the content frame follow the
		// new size.
		layoutSubviews();
	}

	public override void layoutSubviews()
	{
		bool inset = style == Style.sidebar;
		this.cornerRadius = style == Style.panel ? Units.s(12) : 0;
		this.borderWidth = style == Style.panel ? Units.s(0.5) : 0.0;
		// For sidebar, the content sits 12 in from the left and 8 from the top, with 24 taken off
		// the width and 12 off the height. That leaves 12 on the right and 4 on the bottom, in
		// Units.s scale.
		contentView.topLeft(
			inset ? Units.s(12.0) : 0.0,
			inset ? Units.s(8.0) : 0.0,
			this.width - (inset ? Units.s(24.0) : 0.0),
			this.height - (inset ? Units.s(12.0) : 0.0));
	}
}
