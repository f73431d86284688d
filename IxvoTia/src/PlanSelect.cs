/*
 * Draws a selectable card for one subscription plan, with its short name, its price and billing
 * suffix, a renewal line and a selected or unselected icon. set(plan) fills the labels and
 * accessibility text from the app-store price. set(bool) restyles the border and icon.
 * setCurrentPlan dims and disables the card and labels it as the current plan. colorSubviews
 * reapplies all three in that order, so colors picked up when the text was built are refreshed
 * while the current-plan state is kept.
 */
using System;
using System.Linq;
using Acheron;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Media;
using Windows.UI;
using static System.Math;

namespace IxvoTia
{
	public class PlanSelect : AEView
	{
		SubscriptionPlan currentPlan;
		public bool isSelected { get; private set; }
		Label planLabel = new Label (null, null);
		AttributedLabel costLabel = new AttributedLabel ();
		Label equivalentLabel = new Label (null, null);
		ImageView isSelectedView = new ImageView (null);

		public PlanSelect (SubscriptionPlan plan, bool selected = false)
		{
			this.addSubview (planLabel);
			this.addSubview (costLabel);
			this.addSubview (equivalentLabel);
			this.addSubview (isSelectedView);
			set (plan);
			set (selected);
		}

		public bool isEnabled { get; private set; } = true;

		public void set (SubscriptionPlan plan)
		{
			currentPlan = plan;
			planLabel.text = plan.period.shortName;
			AutomationProperties.SetName (this, plan.period.plan);
			// Reapplies selection styling with the existing flag. In the constructor this runs
			// before set(selected), while isSelected is still false.
			set (isSelected);
			var price = Observers.appStore.subscriptionPrice (plan);
			// With no price available, the card shows a dash and a connection hint as
			// accessibility help text instead of cost details.
			if (price == null) {
				costLabel.attributedText = new AttributedString ("—", new TextAttributes {
					font = FontDaltalia.medium (24 * Units.S),
					color = Theme.textTitle
				});
				equivalentLabel.text = null;
				AutomationProperties.SetHelpText (this, StringAcheron.get_localized ("Unable to load subscription details. Please check your connection and try again."));
				return;
			}
			var costText = new AttributedString ();
			costText.append (price.displayed, new TextAttributes {
				font = FontDaltalia.medium (24 * Units.S),
				color = Theme.textTitle
			});
			// When a first-month price exists, the suffix reads "First month" instead of the
			// period's per-unit text.
			var billing = price.firstMonth == null ? plan.period.per : StringAcheron.get_localized ("First month");
			costText.append ($" {billing}", new TextAttributes {
				font = FontDaltalia.regular (13 * Units.S),
				color = Theme.textSubtle
			});
			costLabel.attributedText = costText;
			equivalentLabel.text = price.renewal;
			// The help text joins the full cost text with the renewal line, or with period.billed
			// when renewal is null.
			AutomationProperties.SetHelpText (this, string.Join (", ", costText.@string, price.renewal ?? plan.period.billed));
		}

		public void set (bool selected)
		{
			isSelected = selected;
			this.backgroundColor = Theme.backControl;
			BorderBrush = new SolidColorBrush (Theme.textMonochrome.alpha (0.3));
			// The border is drawn only while the card is selected.
			BorderThickness = new (selected ? Units.s (0.5) : 0);
			isSelectedView.image = ImageDaltalia.daltalia (selected ? "PlanSelected" : "PlanUnselected")?.withRenderingMode (true);
			isSelectedView.tintColor = selected ? Theme.checkmarkTint : Theme.textSubtle;
			AutomationProperties.SetItemStatus (this, selected ? StringAcheron.get_localized ("Selected") : "");
		}

		public void setCurrentPlan (bool isCurrent)
		{
			this.alpha = isCurrent ? 0.5 : 1;
			// When the card stops being current, the renewal line is fetched again from the plan's
			// price, or cleared if no plan was ever set.
			equivalentLabel.text = isCurrent ? StringAcheron.get_localized ("Current Plan") : currentPlan != null ? Observers.appStore.subscriptionPrice (currentPlan)?.renewal : null;
			isEnabled = !isCurrent;
			this.isUserInteractionEnabled = !isCurrent;
			set (isSelected);
		}

		public void colorSubviews ()
		{
			if (currentPlan is var plan and not null)
				set (plan);
			set (isSelected);
			// isEnabled is false only after setCurrentPlan(true), so this restores that state. A
			// non-current card gets its renewal line rewritten here.
			setCurrentPlan (!isEnabled);
		}

		public override void layoutSubviews ()
		{
			CornerRadius = new (Units.s (16));
			planLabel.pen = new Pen (FontDaltalia.medium (15 * Units.S), Theme.textTitle, Alignment.left);
			equivalentLabel.pen = new Pen (FontDaltalia.regular (12 * Units.S), Theme.textSubtle, Alignment.left);
			// The plan label is as wide as its measured text, capped at the card width minus 54
			// scaled units: 16 left margin plus the 24-unit icon inset 14 from the right.
			planLabel.topLeft (Units.s (16), Units.s (14), Min (Ceiling (planLabel.pen.size (planLabel.text ?? "").Width), this.width - Units.s (54)), Units.s (18));
			costLabel.topLeft (Units.s (16), Units.s (40), this.width - Units.s (32), Units.s (26));
			equivalentLabel.bottomLeft (Units.s (16), -Units.s (14), this.width - Units.s (32), Units.s (14));
			isSelectedView.topRight (-Units.s (14), Units.s (14), Units.s (24), Units.s (24));
		}
	}
}
