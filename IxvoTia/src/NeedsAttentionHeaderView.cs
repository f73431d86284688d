/*
 * Draws an orange warning icon followed by a title along the header's bottom. Layout centres both
 * vertically on one shared row, and the label is sized to its text.
 */
using System;
using Acheron;

namespace IxvoTia;

/// A section header for a connector that needs attention: an orange warning triangle before the title, set at the header's bottom.
internal class NeedsAttentionHeaderView : AEView {
	private readonly ImageView iconView = new ImageView(null) { contentMode = ImageView.ContentMode.scaleAspectFit };
	private readonly Label label = new Label(null, null);

	public NeedsAttentionHeaderView(string title) {
		iconView.image = ImageDaltalia.daltalia("exclamationmark.triangle.fill");
		iconView.tintColor = ColorAcheron.rgb(0xff9500);
		addSubview(iconView);
		label.text = title;
		addSubview(label);
	}

	public static double headerHeight => Units.s(48);

	public override void layoutSubviews() {
		var spacing = Units.s(14);
		label.pen = new Pen(FontDaltalia.medium(13 * Units.S), Theme.textSubtle, alignment: Alignment.left);
		var textSize = label.pen.size(label.text ?? "");
		// The row is as tall as the larger of the icon and the text, so the shorter of the two is
		// centred: text 18 high against a 14-unit icon makes an 18 row, with the icon 2 lower.
		var rowHeight = Math.Max(spacing, textSize.Height);
		// The row's bottom sits 8 units above the header's bottom edge.
		var y = height - Units.s(8) - rowHeight;
		iconView.topLeft(ScreenSettings.rowInset, y + (rowHeight - spacing) / 2, spacing, spacing);
		label.topLeft(iconView.trailingEdge + Units.s(6), y + (rowHeight - textSize.Height) / 2, textSize.Width, textSize.Height);
	}
}
