/*
 * Renders one row of the connectors list as a table cell. load copies a ConnectorRow and a locked
 * flag into the subviews: it picks the logo and tile colour, chooses which trailing indicator
 * shows and how strongly parts are dimmed, then asks for layout. layoutSubviews places the tile
 * and trailing items from the row inset, then fits the title and the permission label into the
 * width left between them. The two methods share logoIncludesBackground and accessColor, which
 * load records for layout to read, so layout reflects a row only after load has run.
 */
using System;
using Acheron;
using Windows.UI;
using Windows.UI.Core;


namespace IxvoTia
{
    /** Connectors-screen cell: logo tile (hidden when the provider logo brings its own background),
        name, permission label (tinted when it needs attention), with a chevron or an external-open
        icon, or a Pro badge when locked. */
    public class ConnectorCell : DMTableViewCell
    {
        /// <summary>
        /// Set in load. When true, the logo fills the whole tile with rounded corners and the
        /// separate background tile is hidden.
        /// </summary>
        private bool logoIncludesBackground;
        private readonly ColorView iconBackgroundView = new ColorView(ColorAcheron.white);
        private readonly ImageView iconView = new ImageView() { contentMode = ImageView.ContentMode.scaleAspectFit };
        private readonly Label titleLabel = new Label();
        private readonly Label accessLabel = new Label();
        private readonly Label proLabel = new Label();
        private readonly ImageView openIcon = new ImageView() { contentMode = ImageView.ContentMode.scaleAspectFit };
        private readonly ImageView chevronView = new ImageView() { contentMode = ImageView.ContentMode.scaleAspectFit };
        /// <summary>
        /// Stored here because layoutSubviews rebuilds the access label's pen and must use the
        /// colour chosen in load.
        /// </summary>
        private Windows.UI.Color accessColor = Theme.textSubtle;

        public ConnectorCell()
            : base(AETableViewCell.Style.@default)
        {
            iconBackgroundView.BorderBrush = new Microsoft.UI.Xaml.Media.SolidColorBrush(Theme.separator);
            // A border of 1/rasterScale is one physical pixel; at a raster scale of 2 it is 0.5
            // units.
            iconBackgroundView.BorderThickness = new Microsoft.UI.Xaml.Thickness(1.0 / Screen.rasterScale);
            ViewAcheron.addSubview(this, iconBackgroundView);
            ViewAcheron.addSubview(this, iconView);
            ViewAcheron.addSubview(this, titleLabel);
            ViewAcheron.addSubview(this, accessLabel);
            ViewAcheron.addSubview(this, proLabel);
            openIcon.image = Image.named("OpenExternal")?.withRenderingMode(true);
            openIcon.tintColor = Theme.textSubtle;
            ViewAcheron.addSubview(this, openIcon);
            chevronView.image = Image.named("sChevron")?.withRenderingMode(true);
            // In right-to-left layouts the chevron is mirrored horizontally about its centre so it
            // points the other way.
            if (Screen.layoutIsRTL)
            {
                chevronView.RenderTransformOrigin = new Windows.Foundation.Point(0.5, 0.5);
                chevronView.RenderTransform = new Microsoft.UI.Xaml.Media.ScaleTransform() { ScaleX = -1d };
            }
            ViewAcheron.addSubview(this, chevronView);
        }

        public void load(ConnectorRow row, bool locked)
        {
            logoIncludesBackground = row.surface?.provider.logoIncludesBackground ?? false;
            ViewAcheron.set_isHidden(iconBackgroundView, logoIncludesBackground);
            string asset = row.logoAssetName;
            // A named asset that fails to load takes the same fallback as having no asset: a
            // template connectors icon tinted textBold on a backMain tile.
            if (asset != null && Image.named(asset) is Image image)
            {
                iconView.image = image;
                iconView.tintColor = null;
                // Provider logos keep their own colours because the tint is cleared. The tile uses
                // the provider's colour, or white when the row has no surface.
                ViewAcheron.set_backgroundColor(iconBackgroundView, row.surface?.provider.logoTileColor ?? ColorAcheron.white);
            }
            else
            {
                iconView.image = Image.named("sConnectors")?.withRenderingMode(true);
                iconView.tintColor = Theme.textBold;
                ViewAcheron.set_backgroundColor(iconBackgroundView, Theme.backMain);
            }
            // A new brush is built from Theme.separator on every load, so a reused cell picks up
            // the separator colour current at that moment.
            iconBackgroundView.BorderBrush = new Microsoft.UI.Xaml.Media.SolidColorBrush(Theme.separator);
            titleLabel.text = row.displayName;
            accessLabel.text = row.permissionLabel;
            // Rows that need attention get a fixed rgb accent for the permission text; all other
            // rows use textSubtle.
            accessColor = row.needsAttention ? ColorAcheron.rgb(0xFF9500) : Theme.textSubtle;
            // The permission label is hidden when the row is locked or when its text is null or
            // empty.
            ViewAcheron.set_isHidden(accessLabel, locked || (accessLabel.text ?? "").Length == 0);
            proLabel.text = StringAcheron.get_localized("Pro");
            ViewAcheron.set_isHidden(proLabel, !locked);
            chevronView.tintColor = Theme.textBold;
            // At most one trailing indicator shows. A locked row shows only the Pro label;
            // otherwise opensDetail shows the chevron, and its absence shows the external-open
            // icon.
            ViewAcheron.set_isHidden(chevronView, locked || !row.opensDetail);
            ViewAcheron.set_isHidden(openIcon, locked || row.opensDetail);
            // Locked rows are dimmed: the tile and logo to 0.45 alpha and the title to 0.55.
            ViewAcheron.set_alpha(iconBackgroundView, locked ? 0.45 : 1.0);
            ViewAcheron.set_alpha(iconView, locked ? 0.45 : 1.0);
            ViewAcheron.set_alpha(titleLabel, locked ? 0.55 : 1.0);
            // Screen readers announce the display name only, not the permission label.
            Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(this, row.displayName);
            setNeedsLayout();
        }

        // Trailing offset of the access label: past the chevron (rowInset + 16), then an 8pt gap.
        public static double accessDx => -(ScreenSettings.rowInset + Units.s(16)) - Units.s(8);

        public override void layoutSubviews()
        {
            base.layoutSubviews();
            double tile = Units.s(28);
            double pad = ScreenSettings.rowInset;
            double gap = Units.s(4);
            ViewAcheron.left(iconBackgroundView, pad, 0, tile, tile);
            ViewMitraTheme.applyFixedCorners(iconBackgroundView, Units.s(6));
            // Without its own background, the logo is inset by gap on each side, so a 28 tile
            // holds a 20 × 20 image offset 4 from pad. With its own background, the logo fills the
            // 28 × 28 tile and takes the tile's 6 corner radius.
            ViewAcheron.left(iconView, pad + (logoIncludesBackground ? 0 : gap),
                0, logoIncludesBackground ? tile : tile - gap * 2, logoIncludesBackground ? tile : tile - gap * 2);
            ViewAcheron.set_cornerRadius(iconView, logoIncludesBackground ? Units.s(6) : 0);
            ViewAcheron.right(chevronView, -pad, 0, Units.s(16), Units.s(16));
            ViewAcheron.right(openIcon, -pad, 0, Units.s(18), Units.s(18));
            // The Pro label is right-aligned (left-aligned in right-to-left layouts) and sized to
            // its own text width at the trailing inset.
            proLabel.pen = new Pen(FontDaltalia.regular(12 * Units.S), Theme.textSubtle, Screen.layoutIsRTL ? Alignment.left : Alignment.right, null, 0, 1.0, false, false);
            ViewAcheron.right(proLabel, -pad, 0, proLabel.pen.size(proLabel.text ?? "").Width, Units.s(20));
            // accessEdge is the trailing limit for the title, chosen in this order: the Pro
            // label's leading edge, then the access label's trailing edge, then the open icon's
            // leading edge, then width minus pad. The chevron has no case of its own, so a row
            // showing only the chevron uses width minus pad.
            double accessEdge = !ViewAcheron.get_isHidden(proLabel) ? ViewAcheron.get_leadingEdge(proLabel)
                : !ViewAcheron.get_isHidden(accessLabel) ? ViewAcheron.get_width(this) + accessDx
                : !ViewAcheron.get_isHidden(openIcon) ? ViewAcheron.get_leadingEdge(openIcon) : ViewAcheron.get_width(this) - pad;
            double titleLeft = pad + tile + Units.s(12);
            titleLabel.pen = new Pen(FontSettings.rowTitle, Theme.textBold, Alignment.justified, null, 0, 1.0, false, false);
            // The title takes its natural width, capped to end 8 before accessEdge. Example, with
            // Units.s as identity, pad 16, width 375 and the access label visible: accessEdge =
            // 375 - 40 = 335 and titleLeft = 16 + 28 + 12 = 56, so the title is capped at 271.
            double titleW = Math.Min(titleLabel.pen.size(titleLabel.text ?? "").Width, accessEdge - titleLeft - Units.s(8));
            ViewAcheron.left(titleLabel, titleLeft, 0, titleW, Units.s(22));
            // The permission label gets whatever remains after the title and an 8 gap. Continuing
            // the example, a 150-wide title leaves 335 - (56 + 150 + 8) = 121.
            double availableAccessWidth = accessEdge - (titleLeft + titleW + Units.s(8));
            // PenFitting adapts the pen to the available width. The frame is then the smaller of
            // the text width and that width, anchored accessDx from the trailing edge.
            accessLabel.pen = PenFitting.fitting(new Pen(FontDaltalia.regular(12 * Units.S), accessColor, Screen.layoutIsRTL ? Alignment.left : Alignment.right, null, 0, 1.0, false, false), accessLabel.text ?? "", availableAccessWidth, 0.6);
            ViewAcheron.right(accessLabel, accessDx, 0, Math.Min(accessLabel.pen.size(accessLabel.text ?? "").Width, availableAccessWidth), Units.s(20));
        }
    }
}
