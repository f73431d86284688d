/*
 * Defines the table cells for editing vault entries, plus the two info cards that describe the
 * vault. Each cell builds its subviews once in its constructor and receives data through load.
 * Pens and frames are recomputed in layoutSubviews, which load and state changes trigger through
 * setNeedsLayout. User edits leave the cells only through callback fields (onChanged,
 * onEndEditing, onToggleReveal) that the owner sets. VaultFieldCell does the most work: it can
 * reformat input, show a title in place of the placeholder, offer a reveal button for secure
 * values, and show an invalid state by recoloring the text.
 */
namespace IxvoTia;

using System;
using System.Linq;
using Acheron;
using Microsoft.UI.Xaml.Input;

internal class VaultNoteCell : DMTableViewCell
{
   public System.Action<string>? onChanged;
   readonly TextField field = new TextField(true);

   public VaultNoteCell() : base(AETableViewCell.Style.@default)
   {
      this.field.autocorrection = false;
      // Forwards every text change to whoever set onChanged.
      this.field.onChange = (text) => this.onChanged?.Invoke(text);
      this.addSubview(this.field);
   }

   public void load(string placeholder, string text)
   {
      this.field.placeholder = placeholder;
      this.field.placeholderColor = Theme.textSubtle;
      // Assigns the text only when it differs, so reloading with the current value does not
      // rewrite the field.
      if (this.field.text != text) this.field.text = text;
      Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(this.field, placeholder);
      this.setNeedsLayout();
   }

   public override void layoutSubviews()
   {
      base.layoutSubviews();
      this.field.pen = new Pen(
         FontDaltalia.regular(13.0 * Units.S),
         Theme.textBold,
         Alignment.left);
      // The field is inset by rowInset on both sides and by 12 units at top and bottom, which is
      // why the height is reduced by 24.
      this.field.topLeft(
         ScreenSettings.rowInset,
         Units.s(12.0),
         this.width - 2 * ScreenSettings.rowInset,
         this.height - Units.s(24.0));
   }
}

internal class VaultAddFieldCell : DMTableViewCell
{
   readonly ImageView plusView;
   readonly Label label;

   public VaultAddFieldCell() : base(AETableViewCell.Style.@default)
   {
      this.plusView = new ImageView(ImageDaltalia.daltalia("plus")) { contentMode = ImageView.ContentMode.scaleAspectFit };
      this.label = new Label();
      this.plusView.tintColor = ColorMitra.mitraAccentText;
      this.addSubview(this.plusView);
      this.label.text = StringAcheron.localized("Add field");
      this.addSubview(this.label);
      Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(this, this.label.text);
   }

   public override void layoutSubviews()
   {
      base.layoutSubviews();
      this.label.pen = new Pen(
         FontDaltalia.regular(13.0 * Units.S),
         ColorMitra.mitraAccentText,
         Alignment.left);
      this.plusView.left(ScreenSettings.rowInset, 0, Units.s(16.0), Units.s(16.0));
      // The label starts 10 units after the icon and stretches to the right inset.
      this.label.left(
         this.plusView.trailingEdge + Units.s(10.0),
         0,
         this.width - this.plusView.trailingEdge - Units.s(10.0) - ScreenSettings.rowInset,
         this.height);
   }
}

internal class VaultPriorityCell : DMTableViewCell
{
   readonly Label titleLabel;
   readonly Label placeLabel;
   readonly ImageView chevron;

   public VaultPriorityCell() : base(AETableViewCell.Style.@default)
   {
      this.titleLabel = new Label() { text = StringAcheron.localized("Priority") };
      this.placeLabel = new Label();
      this.chevron = new ImageView(Image.named("sChevron")?.withRenderingMode(true)) { contentMode = ImageView.ContentMode.scaleAspectFit };
      this.addSubview(this.titleLabel);
      this.addSubview(this.placeLabel);
      // In right-to-left layouts the chevron is mirrored horizontally around its center so it
      // points the other way.
      if (Screen.layoutIsRTL)
      {
         this.chevron.RenderTransformOrigin = new Windows.Foundation.Point(0.5, 0.5);
         this.chevron.RenderTransform = new Microsoft.UI.Xaml.Media.ScaleTransform { ScaleX = -1 };
      }
      this.addSubview(this.chevron);
   }

   public void load(string place)
   {
      this.placeLabel.text = place ?? "";
      this.chevron.tintColor = Theme.textBold;
      // The accessible name joins title and value and skips empty parts, giving "Priority, X", or
      // just "Priority" when place is empty.
      Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(this, string.Join(", ", new[] { this.titleLabel.text ?? "", place ?? "" }.Where(part => part.Length > 0)));
      this.setNeedsLayout();
   }

   public override void layoutSubviews()
   {
      base.layoutSubviews();
      this.titleLabel.pen = new Pen(
         FontDaltalia.regular(13.0 * Units.S),
         Theme.textBold,
         Alignment.left);
      this.placeLabel.pen = new Pen(
         FontDaltalia.regular(13.0 * Units.S),
         Theme.textSubtle,
         Screen.layoutIsRTL ? Alignment.left : Alignment.right);
      // Both labels share the row equally after both insets and a 24-unit chevron gap; for
      // example, width 400 with rowInset 16 gives (400 − 32 − 24) / 2 = 172 each.
      double halfWidth = (this.width - 2 * ScreenSettings.rowInset - Units.s(24.0)) / 2.0;
      this.chevron.right(-ScreenSettings.rowInset, 0, Units.s(16.0), Units.s(16.0));
      this.titleLabel.left(ScreenSettings.rowInset, 0, halfWidth, this.height);
      this.placeLabel.right(-ScreenSettings.rowInset - Units.s(24.0), 0, halfWidth, this.height);
   }
}

internal class VaultDeleteCell : DMTableViewCell
{
   readonly ImageView iconView;
   readonly Label deleteLabel;

   public VaultDeleteCell() : base(AETableViewCell.Style.@default)
   {
      this.iconView = new ImageView(Image.named("sDelete")?.withRenderingMode(true)) { contentMode = ImageView.ContentMode.scaleAspectFit };
      this.deleteLabel = new Label();
      this.iconView.tintColor = ColorMitra.mitraSwipeDelete;
      this.addSubview(this.iconView);
      this.deleteLabel.text = StringAcheron.localized("Delete");
      this.addSubview(this.deleteLabel);
      Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(this, this.deleteLabel.text);
   }

   public override void layoutSubviews()
   {
      base.layoutSubviews();
      this.deleteLabel.pen = new Pen(
         FontDaltalia.medium(13.0 * Units.S),
         ColorMitra.mitraSwipeDelete,
         Alignment.left);
      // Uses the measured text width plus 2, capped at width minus 72 so long translations can't
      // overflow the row.
      double textWidth = Math.Min(
         this.deleteLabel.pen.size(this.deleteLabel.text ?? "").Width + Units.s(2.0),
         this.width - Units.s(72.0));
      double contentWidth = Units.s(24.0) + Units.s(8.0) + textWidth;
      // Centers the icon, the 8-unit gap and the text as a single group.
      this.iconView.left((this.width - contentWidth) / 2, 0, Units.s(24.0), Units.s(24.0));
      this.deleteLabel.left(
         this.iconView.trailingEdge + Units.s(8.0),
         0,
         textWidth,
         Units.s(24.0));
   }
}

public class VaultFieldCell : DMTableViewCell
{
   public System.Action<string>? onChanged;
   public System.Action? onEndEditing;
   public System.Action? onToggleReveal;
   readonly TextField field = TextFieldMitra.mitraInput();
   readonly AEButton revealButton = AEButtonMitra.mitraSystem();
   readonly Label titleLabel = new Label();
   /// <summary>
   /// Optional formatter, applied while typing only for non-secure entry, and again to any entry
   /// when focus is lost.
   /// </summary>
   System.Func<string, string>? format;
   bool invalid;
   public VaultFieldCell() : base(AETableViewCell.Style.@default)
   {
      this.field.autocorrection = false;
      this.field.onChange = (text) => this.editingChanged(text);
      this.field.onFocus = (focused) =>
      {
         if (focused) return;
         // On focus loss the text is reformatted only if formatting changes it, then onEndEditing
         // fires.
         if (this.format != null && this.format(this.field.text) != this.field.text) this.field.text = this.format(this.field.text);
         this.onEndEditing?.Invoke();
      };
      this.addSubview(this.titleLabel);
      this.addSubview(this.field);
      this.revealButton.addAction(() => this.onToggleReveal?.Invoke());
      this.addSubview(this.revealButton);
   }

   public void load(string placeholder, string text, bool secure, bool showsReveal,
      TextField.KeyboardType keyboardType = TextField.KeyboardType.@default,
      System.Func<string, string>? format = null, bool invalid = false,
      bool capitalizesWords = false, string? title = null)
   {
      this.format = format;
      this.field.capitalizesWords = capitalizesWords;
      // When a title is given, the title label replaces the placeholder so the two don't show at
      // once.
      this.field.placeholder = title == null ? placeholder : "";
      this.titleLabel.text = title ?? "";
      this.titleLabel.isHidden = title == null;
      this.field.placeholderColor = Theme.textSubtle;
      this.field.isSecureTextEntry = secure;
      this.field.text = text;
      this.field.keyboardType = keyboardType;
      // The accessible name is always the placeholder, even when a title is shown.
      Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(this.field, placeholder);
      this.revealButton.isHidden = !showsReveal;
      // The button label shows the action to take: "Show" while the value is hidden and "Hide"
      // while it is revealed. Tapping only calls onToggleReveal, so the owner must reload the cell
      // with secure flipped.
      this.revealButton.title = secure ? StringAcheron.localized("Show") : StringAcheron.localized("Hide");
      this.showInvalid(invalid);
      this.setNeedsLayout();
   }

   public void showInvalid(bool invalid)
   {
      this.invalid = invalid;
      this.setNeedsLayout();
   }

   /// <summary>
   /// True while the text field holds first-responder status.
   /// </summary>
   public bool isEditing => this.field.isFirstResponder;

   public void beginEditing() => this.field.becomeFirstResponder();

   void editingChanged(string text)
   {
      // Secure input is never reformatted while typing. Any edit clears the invalid state before
      // reporting the text, which may already be formatted.
      if (this.format != null && !this.field.isSecureTextEntry && this.format(text) != text) this.field.text = this.format(text);
      this.showInvalid(false);
      this.onChanged?.Invoke(this.field.text);
   }

   public override void layoutSubviews()
   {
      base.layoutSubviews();
      this.field.pen = new Pen(
         FontDaltalia.regular(13.0 * Units.S),
         this.invalid ? ColorMitra.mitraSwipeDelete : Theme.textBold,
         Alignment.left);
      // Fits the button title into the fixed 104-unit reveal width.
      this.revealButton.pen = PenFitting.fitting(new Pen(
         FontDaltalia.regular(13.0 * Units.S),
         ColorMitra.mitraAccentText,
         Alignment.center),
         this.revealButton.title ?? "",
         Units.s(104.0), 0.5);
      // A hidden reveal button takes no width, so the field extends to the right inset.
      double revealWidth = this.revealButton.isHidden ? 0 : Units.s(104.0);
      // The title width is its measured width plus 2, capped at half the cell, and 0 when no title
      // is set.
      double titleWidth = this.titleLabel.isHidden ? 0 : Math.Min(new Pen(FontDaltalia.regular(13.0 * Units.S), Theme.textSubtle, Alignment.left).size(this.titleLabel.text ?? "").Width + Units.s(2.0), this.width * 0.5);
      this.titleLabel.pen = PenFitting.fitting(new Pen(
         FontDaltalia.regular(13.0 * Units.S),
         Theme.textSubtle,
         Alignment.left),
         this.titleLabel.text ?? "",
         titleWidth, 0.5);
      // Adds a 12-unit gap after a visible title. The field shifts right by this gap and shrinks
      // by it plus the reveal width.
      double titleGap = this.titleLabel.isHidden ? 0 : titleWidth + Units.s(12.0);

      this.titleLabel.left(ScreenSettings.rowInset, 0, titleWidth, this.height);
      this.field.left(
         ScreenSettings.rowInset + titleGap,
         0,
         this.width - 2 * ScreenSettings.rowInset - revealWidth - titleGap,
         this.height);
      this.revealButton.right(-ScreenSettings.rowInset, 0, revealWidth, this.height);
   }
}

internal static class VaultInfoCards
{
   /// <summary>
   /// An expression-bodied property, so every read builds a new array and looks up the localized
   /// strings again.
   /// </summary>
   public static InfoCard[] cards => new[]
   {
      new InfoCard(
         "VaultInfoSaved",
         StringAcheron.localized("What You Can Save"),
         StringAcheron.localized("Save your logins, cards, bank accounts, IDs, passports and notes. They’re locked on your device, so no one else can read them.")),
      new InfoCard(
         "VaultInfoChat",
         StringAcheron.localized("Where Daltalia Uses It"),
         StringAcheron.localized("Ask in chat, and Daltalia signs in with your logins, pays with your cards and fills in your ID and bank details on websites. The AI never sees them, and they’re never read out on calls.")),
   };
}
