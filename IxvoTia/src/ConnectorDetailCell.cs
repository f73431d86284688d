using System;
using Acheron;
using Microsoft.UI.Xaml.Automation;
using Windows.UI;

namespace IxvoTia;

/// A connection row on a connector's detail screen: an optional plus icon beside a title in the row's own colour, an optional caption under it, and an optional “Disconnect” button at the trailing edge. A compact row sets the title a touch smaller.
public class ConnectorDetailCell : DMTableViewCell {
	private readonly ImageView plusView = new ImageView(null) { contentMode = ImageView.ContentMode.scaleAspectFit };
	private readonly Label titleLabel = new Label(null, null);
	private readonly Label captionLabel = new Label(null, null);
	private readonly AEButton disconnectButton = AEButtonMitra.mitraSystem();
	private Color titleColor = Theme.textBold;
	private bool compact;
	private Action onDisconnect;

	public ConnectorDetailCell() : base() {
		plusView.image = ImageDaltalia.daltalia("plus");
		addSubview(plusView);
		addSubview(titleLabel);
		addSubview(captionLabel);
		disconnectButton.title = StringAcheron.localized("Disconnect");
		disconnectButton.addAction(() => onDisconnect?.Invoke());
		addSubview(disconnectButton);
	}

	public void load(string title, Color color, string caption = null, bool plus = false, Accessory accessory = Accessory.none, Action onDisconnect = null, string disconnectName = null, bool compact = false) {
		titleLabel.text = title;
		titleColor = color;
		captionLabel.text = caption;
		// A null caption hides the caption row, and the title then sits centred instead of moving
		// up.
		captionLabel.isHidden = caption == null;
		plusView.isHidden = !plus;
		plusView.tintColor = Theme.checkmarkTint;
		accessoryType = accessory;
		this.onDisconnect = onDisconnect;
		this.compact = compact;
		// With no handler there is no button to tap, so it is hidden and the title keeps that
		// width.
		disconnectButton.isHidden = onDisconnect == null;
		// Screen readers hear which connection is disconnected; without a disconnectName the title
		// is used.
		AutomationProperties.SetName(disconnectButton, StringAcheron.format(StringAcheron.localized("Disconnect %@"), disconnectName ?? title));
		AutomationProperties.SetName(this, title);
		setNeedsLayout();
	}

	public override void layoutSubviews() {
		base.layoutSubviews();
		// With the icon shown, the title starts after the 16-point icon and a 10-point gap.
		var sideInset = ScreenSettings.rowInset + (plusView.isHidden ? 0 : Units.s(16) + Units.s(10));
		titleLabel.pen = new Pen(FontDaltalia.regular((compact ? 12 : 13) * Units.S), titleColor, alignment: Alignment.left);
		captionLabel.pen = new Pen(FontDaltalia.regular(11 * Units.S), Theme.textSubtle, alignment: Alignment.left);
		disconnectButton.pen = new Pen(FontDaltalia.regular(12 * Units.S), ColorAcheron.rgb(0xff3b30), alignment: Alignment.right);
		// The button is as wide as its title plus 8 points, so a longer translation gets a wider
		// button.
		var disconnectWidth = disconnectButton.pen.size(disconnectButton.title ?? "").Width + Units.s(8);
		disconnectButton.right(-ScreenSettings.rowInset, width: disconnectWidth, height: Units.s(32));
		// the button claims its own width plus its gap from the caption and title beside it
		var trailingWidth = disconnectButton.isHidden ? (accessoryType == Accessory.none ? 0 : Units.s(32)) : disconnectWidth + Units.s(8);
		plusView.left(ScreenSettings.rowInset, width: Units.s(16), height: Units.s(16));
		// With a caption, the title moves up 9 points and the caption down 10, so the two stay
		// centred as a pair.
		titleLabel.left(sideInset, height: Units.s(20), dy: captionLabel.isHidden ? 0 : -Units.s(9), width: width - sideInset - ScreenSettings.rowInset - trailingWidth);
		captionLabel.left(sideInset, dy: Units.s(10), height: Units.s(16), width: width - sideInset - ScreenSettings.rowInset - trailingWidth);
	}
}
