/*
 * Configures a settings-table row that shows a permission-like item: a 28-unit icon, a title and a
 * trailing access summary, with either a chevron or an external-open icon at the edge. Each
 * configure method sets the isLocked and isDenied flags first, then calls apply, and then picks
 * which trailing view to show. apply and layoutSubviews both read those flags, and layoutSubviews
 * also reads the stored accessColor, so the order of these steps matters. layoutSubviews sizes the
 * title to its text and gives the access label whatever width is left.
 */
using System;
using System.Linq;
using Windows.UI;
using Acheron;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Media;

namespace IxvoTia
{
	/// <summary>
	/// Reused for permission rows and for the browser, link, desktop-call and phone rows. The flags
	/// and the access colour persist between configure calls, so every configure method resets
	/// them.
	/// </summary>
	public class PermissionCell : DMTableViewCell
	{
		readonly ImageView iconView = new ImageView { contentMode = ImageView.ContentMode.scaleAspectFill };
		readonly Label titleLabel = new Label();
		readonly Label accessLabel = new Label();
		readonly ImageView openIcon = new ImageView { contentMode = ImageView.ContentMode.scaleAspectFit, image = Image.named("OpenExternal")?.withRenderingMode(true) };
		readonly ImageView chevronView = new ImageView { contentMode = ImageView.ContentMode.scaleAspectFit, image = Image.named("sChevron")?.withRenderingMode(true) };
		bool isDenied;
		bool isLocked;
		Color accessColor = Theme.textSubtle;

		public PermissionCell() : base(Style.@default)
		{
			this.addSubview(iconView);
			this.addSubview(titleLabel);
			this.addSubview(accessLabel);
			this.addSubview(openIcon);
			if (Screen.layoutIsRTL)
			{
				// In right-to-left layouts the chevron is mirrored horizontally around its centre,
				// so it points toward the trailing edge.
				chevronView.RenderTransformOrigin = new Windows.Foundation.Point(0.5, 0.5);
				chevronView.RenderTransform = new ScaleTransform { ScaleX = -1 };
			}
			this.addSubview(chevronView);
		}

		/// <summary>
		/// Shared setup for all configure variants. isLocked must already be set, because it dims
		/// the icon and title here. A null accessColor falls back to the subtle text colour, so a
		/// colour from an earlier configure call is never kept. setNeedsLayout is called because
		/// the title width and the trailing edge depend on the new text and flags.
		/// </summary>
		void apply(Image icon, string title, string access, bool showsChevron, Color? accessColor = null)
		{
			iconView.image = icon;
			titleLabel.text = title;
			AutomationProperties.SetName(this, title);
			accessLabel.text = access;
			this.accessColor = accessColor ?? Theme.textSubtle;
			openIcon.tintColor = Theme.textSubtle;
			chevronView.tintColor = Theme.textBold;
			iconView.alpha = isLocked ? 0.45 : 1;
			titleLabel.alpha = isLocked ? 0.55 : 1;
			chevronView.isHidden = !showsChevron;
			setNeedsLayout();
		}

		public void configure(PermissionType type)
		{
			isLocked = PermissionTypeDaltalia.get_isLocked(type);
			// A locked row is never also treated as denied, so a locked row shows the localized
			// "Pro" text and no open icon.
			isDenied = !isLocked && PermissionTypeDaltalia.get_osDenied(type);
			apply(type.renderIcon(Units.s(28)), PermissionTypeDaltalia.get_title(type), isLocked ? StringAcheron.get_localized("Pro") : PermissionTypeDaltalia.get_displayLabel(type), !isDenied && !isLocked);
			accessLabel.isHidden = isDenied;
			openIcon.isHidden = !isDenied;
		}

		public void configureBrowser()
		{
			isLocked = false;
			isDenied = false;
			apply(BrowserPermissionStepDaltalia.renderIcon(Units.s(28)), StringAcheron.get_localized("Browser"), BrowserPermissionStepDaltalia.get_summary(), true);
			accessLabel.isHidden = false;
			openIcon.isHidden = true;
		}

		public void configureDaltaliaLink()
		{
			isLocked = false;
			isDenied = false;
			apply(DaltaliaLinkStepDaltalia.renderIcon(Units.s(28)), StringAcheron.get_localized("Daltalia Link"), DaltaliaLinkStepDaltalia.get_summary(), true);
			accessLabel.isHidden = false;
			openIcon.isHidden = true;
		}

		public void configureDesktopCalls(DesktopCallApp app, bool carrierConnected, string warning = null)
		{
			isLocked = false;
			isDenied = false;
			// When the carrier is not connected, the access text is empty, the chevron is hidden
			// and the open icon is shown. isDenied stays false, so layout still measures from the
			// row's own trailing edge rather than from the open icon. A non-null warning replaces
			// the summary and is drawn in its own colour.
			apply(DesktopCallAppDaltalia.renderIcon(app, Units.s(28)), DesktopCallAppDaltalia.get_title(app), carrierConnected ? warning ?? DesktopCallAppDaltalia.get_summary(app) : "", carrierConnected, warning == null ? null : ColorAcheron.rgb(0xFF9500));
			accessLabel.isHidden = !carrierConnected;
			openIcon.isHidden = carrierConnected;
		}

		public void configurePhone()
		{
			isLocked = false;
			// The phone row counts as denied until onboarding is complete. It then shows the open
			// icon in place of the summary and chevron.
			isDenied = !Observers.user.isOnboardingComplete;
			apply(OutboundCallingModeDaltalia.renderPhoneIcon(Units.s(28)), StringAcheron.get_localized("Phone"), isDenied ? "" : OutboundCallingModeDaltalia.get_phoneSummary(), !isDenied);
			accessLabel.isHidden = isDenied;
			openIcon.isHidden = !isDenied;
		}

		public override void layoutSubviews()
		{
			base.layoutSubviews();
			double inset = ScreenSettings.rowInset;
			double textX = inset + Units.s(28) + Units.s(10);
			// Locked rows push the access text to the plain inset. Other rows use
			// ConnectorCell.accessDx, which is shared with that cell so the columns line up.
			double edgeDX = isLocked ? -inset : ConnectorCell.accessDx;
			iconView.left(inset, 0, Units.s(28), Units.s(28));
			iconView.cornerRadius = Units.s(28) * 0.22;
			openIcon.right(-inset, 0, Units.s(18), Units.s(18));
			chevronView.right(-inset, 0, Units.s(16), Units.s(16));
			// Denied rows end their text before the open icon. Other rows measure from the cell
			// width plus edgeDX.
			double trailingEdge = isDenied ? openIcon.leadingEdge : this.width + edgeDX;
			titleLabel.pen = new Pen(FontDaltalia.medium(14 * Units.S), Theme.textBold, Alignment.natural);
			// The title takes its natural width, capped so 8 units stay before the trailing edge.
			// For example, with Units.s as identity, an inset of 16 and a trailing edge of 300,
			// textX is 54, so a 400-wide title is cut to 238.
			double titleW = Math.Min(titleLabel.pen.size(titleLabel.text ?? "").Width, trailingEdge - textX - Units.s(8d));
			titleLabel.left(textX, 0, titleW, Units.s(22));
			// The access label gets whatever space the title left, minus an 8-unit gap. In the
			// example above, a full-width title leaves 0, so the access text has no room.
			double maxAccess = trailingEdge - (textX + titleW + Units.s(8));
			// The pen is fitted to maxAccess, passing 0.6 to fitting. The alignment flips in RTL
			// so the text still hugs the trailing edge.
			accessLabel.pen = new Pen(FontDaltalia.regular(13 * Units.S), accessColor, Screen.layoutIsRTL ? Alignment.left : Alignment.right).fitting(accessLabel.text ?? "", maxAccess, 0.6);
			accessLabel.right(edgeDX, 0, Math.Min(accessLabel.pen.size(accessLabel.text ?? "").Width, maxAccess), Units.s(20));
		}
	}
}
