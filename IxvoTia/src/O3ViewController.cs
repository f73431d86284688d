/*
 * Builds the onboarding step screens. The base controller stacks a logo, a two-line title, a
 * growing note, a glass panel of text cards, a primary button with an inline spinner and a skip
 * button down the view, and sends button taps to the shared onboarding controller. Subclasses
 * choose a mode, fill in the texts and replace the panel content. One shows a number to save with
 * tap-to-copy, one shows a notification-permission bell, and one handles outbound calling. The
 * controller field must be set before the view loads, because coloring, configuring and the button
 * actions all dereference it.
 */
namespace IxvoTia
{
   using Acheron;
   using Microsoft.UI;
   using Microsoft.UI.Xaml;
   using Microsoft.UI.Xaml.Controls;
   using Microsoft.UI.Xaml.Media;
   using Microsoft.UI.Xaml.Media.Animation;
   using System;
   using System.Collections.Generic;
   using System.Linq;
   using Windows.UI;
   public partial class O3ViewController : AEViewController
   {
      /// <summary>
      /// Assigned from outside after construction; a null value throws once viewDidLoad calls
      /// colorSubviews or a button is tapped.
      /// </summary>
      public OnboardingController controller;
      /// <summary>
      /// Names the onboarding step this screen represents; fixed per instance by the constructor,
      /// and the subclasses shown pass addContact, notifications and outbound.
      /// </summary>
      public enum Mode
      {
         contacts,
         addContact,
         assistant,
         email,
         heardAbout,
         mcpReturn,
         notifications,
         outbound,
         callerCode,
      }
      public readonly Acheron.ImageView daltaliaView;
      public readonly Acheron.Label instructionLabel, noteLabel;
      public readonly GlassView displayView;
      public readonly Acheron.ImageView imageView;
      public readonly Acheron.AEButton doButton;
      /// <summary>
      /// Lives inside doButton and stays hidden until setDoButtonLoading starts it.
      /// </summary>
      private readonly SpinnerView doSpinner;
      public readonly Acheron.AEButton skipButton;
      public readonly Mode mode;
      /// <summary>
      /// Only creates the subviews; viewDidLoad adds them to the hierarchy and wires the actions.
      /// </summary>
      public O3ViewController(Mode mode)
      {
         daltaliaView = new Acheron.ImageView(Daltalia.brandLogoImage) { contentMode = Acheron.ImageView.ContentMode.scaleAspectFit, };
         instructionLabel = new Acheron.Label { numberOfLines = 2, };
         // The note grows with its text (see viewDidLayoutSubviews), so it is not capped.
         noteLabel = new Acheron.Label { numberOfLines = 0, };
         displayView = new GlassView();
         imageView = new Acheron.ImageView();
         doButton = AEButtonMitra.mitraSystem();
         doSpinner = new SpinnerView(SpinnerView.Size.small) { isHidden = true, };
         skipButton = AEButtonMitra.mitraSystem();
         // Starts empty so displayHeight and the layout and color loops work before setCardItems
         // is ever called.
         cardItems = new List<O3CardItemView>();
         this.mode = mode;
      }
      /// <summary>
      /// Reapplies every theme-dependent color; called from viewDidLoad and again on each theme
      /// change, so subclasses override it and call base to add their own views.
      /// </summary>
      public virtual void colorSubviews()
      {
         controller.updateSharedWaveVideoIfNeeded(null);
         Acheron.ViewAcheron.set_backgroundColor(view, Theme.backMain);
         daltaliaView.tintColor = Theme.textMonochrome;
         doButton.fillColor = ColorMitra.mitraAccent;
         displayView.applyGlass(DaltaliaGlassStyle.regular);
         Acheron.ViewAcheron.set_backgroundColor(displayView, Theme.backControl);
         foreach (O3CardItemView card in cardItems)
            card.imageView.tintColor = Theme.textBold;
         doSpinner.color = ColorAcheron.white;
      }
      /// <summary>
      /// Holds the button title while the spinner replaces it; stays null until loading is first
      /// turned on.
      /// </summary>
      private string savedDoTitle;
      /// <summary>
      /// Loading disables the button, blanks its title and spins; turning it off stops the spinner
      /// and restores the saved title, and leaves the title untouched if nothing was saved.
      /// </summary>
      public virtual void setDoButtonLoading(bool loading)
      {
         doButton.isEnabled = !loading;
         if (loading)
         {
            savedDoTitle = doButton.title;
            doButton.title = "";
            doSpinner.startAnimating();
         }
         else
         {
            doSpinner.stopAnimating();
            if(savedDoTitle is { } title)
               doButton.title = title;
         }
      }
      public void setDoButtonTitle(string title)
      {
         doButton.title = title;
      }
      public List<O3CardItemView> cardItems { get; private set; }
      /// <summary>
      /// Detaches the old cards, builds one card per string inside the panel, hides the panel when
      /// the list is empty and requests layout so the panel height follows.
      /// </summary>
      public void setCardItems(IReadOnlyList<string> texts)
      {
         foreach (O3CardItemView card in cardItems)
            Acheron.ViewAcheron.removeFromSuperview(card);
         cardItems = texts.Select(text => new O3CardItemView(text)).ToList();
         foreach (O3CardItemView card in cardItems)
            Acheron.ViewAcheron.addSubview(displayView.contentView, card);
         Acheron.ViewAcheron.set_isHidden(displayView, cardItems.Count == 0);
         view.setNeedsLayout();
      }
      protected virtual double displayHeight
      {
         get
         {
            // Twenty units of padding above and below, plus each card's text height, plus 17-unit
            // gaps between cards; with Units.s(1) = 1, three cards of height 20 give 40 + 60 + 2 ×
            // 17 = 134.
            return cardItems.Count == 0 ? 0 : Units.s(40) + cardItems.Sum(item => item.textHeight) + Units.s(17) * (cardItems.Count - 1);
         }
      }
      /// <summary>
      /// Adds the subviews, wires Skip and Next to the onboarding controller, puts the spinner
      /// inside the button, and colors last so every view exists first.
      /// </summary>
      public override void viewDidLoad()
      {
         base.viewDidLoad();
         Acheron.ViewAcheron.addSubview(base.view, daltaliaView);
         Acheron.ViewAcheron.addSubview(base.view, instructionLabel);
         Acheron.ViewAcheron.addSubview(base.view, noteLabel);
         Acheron.ViewAcheron.addSubview(base.view, displayView);
         skipButton.title = "Skip".localized;
         Acheron.ViewAcheron.addSubview(base.view, skipButton);
         skipButton.addAction(() => controller.onO3SkipTapped(this));
         Acheron.ViewAcheron.addSubview(base.view, doButton);
         doButton.addAction(() => controller.onO3NextTapped(this));
         Acheron.ViewAcheron.addSubview(doButton, doSpinner);
         colorSubviews();
      }
      public override void themeDidChange()
      {
         colorSubviews();
      }
      public override void viewDidLayoutSubviews()
      {
         base.viewDidLayoutSubviews();
         // Caps the column at 354 scaled units and otherwise leaves a 24-unit margin on each side,
         // so with a scale of 1 a 320-wide view gives 272.
         double contentWidth = Math.Min(Units.s(354), Acheron.ViewAcheron.get_width(view) - Units.s(48));
         // Pens are rebuilt on every layout pass so that font sizes follow the current Units.S and
         // colors follow the current theme.
         instructionLabel.pen = new Pen(FontDaltalia.book(22 * Units.S), Theme.textTitle, Alignment.center);
         noteLabel.pen = new Pen(FontDaltalia.regular(14 * Units.S), Theme.textSubtle, Alignment.center);
         doButton.pen = new Pen(FontDaltalia.medium(14 * Units.S), ColorAcheron.white, Alignment.center);
         doButton.radius = Units.s(8);
         skipButton.pen = new Pen(FontDaltalia.regular(13 * Units.S), ColorAcheron.alpha(Theme.textTitle, 0.5), Alignment.center);
         Acheron.ViewAcheron.set_cornerRadius(displayView, Units.s(12));
         foreach (O3CardItemView item in cardItems)
            item.label.pen = new Pen(FontDaltalia.regular(14 * Units.S), Theme.textBold, Alignment.left);
         // Each element's y comes from the bottom edge of the one above, so a taller note or panel
         // pushes everything below it down.
         Acheron.ViewAcheron.top(daltaliaView, 0, Units.s(48), Units.s(32), Units.s(32), false);
         Acheron.ViewAcheron.top(instructionLabel, 0, Units.s(96), contentWidth, Units.s(64), false);
         // The note is at least 64 units tall but grows to its wrapped text height at the column
         // width.
         Acheron.ViewAcheron.top(noteLabel, 0, Acheron.ViewAcheron.get_bottomEdge(instructionLabel) + Units.s(12), contentWidth, Math.Max(Units.s(64), noteLabel.textHeight(contentWidth)), false);
         Acheron.ViewAcheron.top(displayView, 0, Acheron.ViewAcheron.get_bottomEdge(noteLabel) + Units.s(20), contentWidth, displayHeight, false);
         // Cards are placed inside the panel's content view, starting at half of the 40-unit
         // padding that displayHeight counts.
         double y = Units.s(40 / 2);
         foreach (O3CardItemView item in cardItems)
         {
            Acheron.ViewAcheron.top(item, 0, y, Units.s(306), item.textHeight, false);
            // The next card starts 17 units below this one, matching the gap count in
            // displayHeight.
            y = Acheron.ViewAcheron.get_bottomEdge(item) + Units.s(17);
         }
         Acheron.ViewAcheron.top(doButton, 0, Acheron.ViewAcheron.get_bottomEdge(displayView) + Units.s(24), contentWidth, Units.s(44), false);
         Acheron.ViewAcheron.top(skipButton, 0, Acheron.ViewAcheron.get_bottomEdge(doButton) + Units.s(8), contentWidth, Units.s(40), false);
         // Centers a 16-unit spinner within the button.
         Acheron.ViewAcheron.center(doSpinner, 0, 0, Units.s(16), Units.s(16), false);
      }
      public override void viewWillAppear(bool animated)
      {
         base.viewWillAppear(animated);
         // Refreshes the shared wave video each time the screen appears, not only on load.
         controller.updateSharedWaveVideoIfNeeded(null);
      }
   }
   /// <summary>
   /// Shows a phone number in a fixed-height panel; the whole panel is a button that copies the
   /// number.
   /// </summary>
   public class SaveNumberO3ViewController : O3ViewController
   {
      public readonly Acheron.Label numberLabel = new Acheron.Label();
      readonly Acheron.Label tapLabel = new Acheron.Label();
      readonly Acheron.AEButton copyButton = AEButtonMitra.mitraSystem();
      public SaveNumberO3ViewController() : base(Mode.addContact) { }
      /// <summary>
      /// The note embeds the assistant name from the controller; the button reads "Next" when
      /// contacts are unavailable or the number is already saved, else "Add to Contacts", and Skip
      /// is always hidden.
      /// </summary>
      public void configure(bool contactsAvailable, bool alreadySaved = false)
      {
         noteLabel.text = Acheron.StringAcheron.format("%@ and any other assistants you create reach you from this number for reminders, transfers, and updates. Save it so you always know it’s Daltalia calling.".localized, new object[] { controller.o3VCAssistant.assistantName });
         setDoButtonTitle(!contactsAvailable || alreadySaved ? "Next".localized : "Add to Contacts".localized);
         Acheron.ViewAcheron.set_isHidden(skipButton, true);
      }
      /// <summary>
      /// Fixed at 170 because this panel holds the number rather than cards, and the base layout
      /// sizes the panel from this property.
      /// </summary>
      protected override double displayHeight => Units.s(170);
      public override void viewDidLoad()
      {
         instructionLabel.text = Acheron.StringAcheron.format("Save %@’s number".localized, new object[] { "Daltalia" });
         // If configure ran before loading, its note is kept; otherwise the defaults (contacts
         // unavailable) apply, giving a "Next" button.
         if (noteLabel.text == null)
            configure(false, false);
         base.viewDidLoad();
         // The panel exists only after base.viewDidLoad adds it to the view, so the number views
         // go in afterwards.
         Acheron.ViewAcheron.addSubview(displayView.contentView, numberLabel);
         tapLabel.text = "Tap to copy".localized;
         Acheron.ViewAcheron.addSubview(displayView.contentView, tapLabel);
         Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(copyButton, "Copy".localized);
         Microsoft.UI.Xaml.Automation.AutomationProperties.SetHelpText(copyButton, "Tap to copy".localized);
         copyButton.addAction(copyNumber);
         Acheron.ViewAcheron.addSubview(displayView.contentView, copyButton);
      }
      public override void viewDidLayoutSubviews()
      {
         base.viewDidLayoutSubviews();
         numberLabel.pen = new Pen(FontDaltalia.medium(28 * Units.S), Theme.textTitle, Alignment.center);
         tapLabel.pen = new Pen(FontDaltalia.regular(12 * Units.S), Theme.textSubtle, Alignment.center);
         // The number sits 10 units above center and the hint 26 below, both inset 16 per side;
         // the copy button covers the whole panel so a tap anywhere copies.
         Acheron.ViewAcheron.center(numberLabel, 0, -Units.s(10), Acheron.ViewAcheron.get_width(displayView) - Units.s(32), Units.s(40), false);
         Acheron.ViewAcheron.center(tapLabel, 0, Units.s(26), Acheron.ViewAcheron.get_width(displayView) - Units.s(32), Units.s(20), false);
         Acheron.ViewAcheron.topLeft(copyButton, 0, 0, Acheron.ViewAcheron.get_width(displayView), Acheron.ViewAcheron.get_height(displayView), false);
      }
      public override void viewWillAppear(bool animated)
      {
         base.viewWillAppear(animated);
         // Gives the copy button's accessibility status the current number, or an empty string
         // when none is set.
         Microsoft.UI.Xaml.Automation.AutomationProperties.SetItemStatus(copyButton, numberLabel.text ?? "");
      }
      /// <summary>
      /// Ignores a null or empty number; otherwise puts it on the pasteboard and shows "Copied!"
      /// for 1.5 seconds before restoring the hint.
      /// </summary>
      void copyNumber()
      {
         string number = numberLabel.text;
         if (number == null || number.Length == 0)
            return;
         Pasteboard.general.@string = number;
         string original = "Tap to copy".localized;
         tapLabel.text = "Copied!".localized;
         DispatchQueue.main.asyncAfter(1.5, () => tapLabel.text = original);
      }
   }
   /// <summary>
   /// A checkmark icon with a wrapping label beside it.
   /// </summary>
   public class VerifyItemView : AEView
   {
      /// <summary>
      /// The conditional call only applies the rendering mode when the image lookup returns an
      /// image.
      /// </summary>
      public readonly Acheron.ImageView imageView = new Acheron.ImageView(ImageDaltalia.daltalia("CheckMark")?.withRenderingMode(true));
      public readonly Acheron.Label label = new Acheron.Label();
      public VerifyItemView(string text)
      {
         imageView.tintColor = Theme.textBold;
         Acheron.ViewAcheron.addSubview(this, imageView);
         label.text = text;
         label.numberOfLines = 0;
         Acheron.ViewAcheron.addSubview(this, label);
      }
      /// <summary>
      /// The label gets the width minus 32 for the icon column; its height is rounded up and is at
      /// least 20, so with a scale of 1 a width of 300 and text height 37.2 give 38.
      /// </summary>
      public double fittingHeight(double width) =>
         Math.Max(Units.s(20), Math.Ceiling(label.textHeight(width - Units.s(32))));
      public override void layoutSubviews()
      {
         label.pen = new Pen(FontDaltalia.regular(14 * Units.S), Theme.textBold, Alignment.left);
         Acheron.ViewAcheron.left(imageView, 0, 0, Units.s(16), Units.s(16), false);
         // The label starts 32 units in, after the 16-unit icon and a 16-unit gap, and fills the
         // rest of the view.
         Acheron.ViewAcheron.left(label, Units.s(32), 0, Acheron.ViewAcheron.get_width(this) - Units.s(32), Acheron.ViewAcheron.get_height(this), false);
      }
   }
   /// <summary>
   /// Replaces the panel with a bell glyph that shows a badge when notifications are authorized and
   /// a slash when they are not.
   /// </summary>
   public class NotificationsO3ViewController : O3ViewController
   {
      public enum Authorization
      {
         notDetermined,
         denied,
         authorized,
      }
      readonly Acheron.AEView bellView;
      readonly Acheron.ImageView bell;
      readonly Acheron.AEView badge;
      readonly Acheron.AEView slash;
      /// <summary>
      /// The badge and slash ignore hit testing, so touches fall through them.
      /// </summary>
      public NotificationsO3ViewController() : base(Mode.notifications)
      {
         bellView = new Acheron.AEView();
         bell = new Acheron.ImageView(ImageDaltalia.daltalia("bell.fill")) { contentMode = Acheron.ImageView.ContentMode.scaleAspectFit, };
         Acheron.AEView badgeView = new Acheron.AEView();
         badgeView.IsHitTestVisible = false;
         badge = badgeView;
         Acheron.AEView view = new Acheron.AEView();
         view.IsHitTestVisible = false;
         slash = view;
      }
      /// <summary>
      /// Forces the view to load so that the labels and bell parts exist before they are set; may
      /// be called before or after the screen appears.
      /// </summary>
      public void configure(Authorization status)
      {
         base.loadViewIfNeeded();
         bool authorized = status == Authorization.authorized;
         instructionLabel.text = authorized ? "Notifications are on".localized : "Turn on notifications".localized;
         noteLabel.text = Acheron.StringAcheron.format("Know when %@ needs you.".localized, new object[] { controller.o3VCAssistant.assistantName });
         Acheron.ViewAcheron.set_isHidden(badge, !authorized);
         Acheron.ViewAcheron.set_isHidden(slash, authorized);
         Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(bellView, instructionLabel.text);
         // Three titles: authorized gives "Continue", denied gives "Open Settings", and
         // notDetermined gives "Turn on notifications".
         setDoButtonTitle(authorized ? "Continue".localized : status == Authorization.denied ? "Open Settings".localized : "Turn on notifications".localized);
      }
      public override void viewDidLoad()
      {
         base.viewDidLoad();
         Acheron.ViewAcheron.set_isHidden(displayView, true);
         Acheron.ViewAcheron.set_isHidden(skipButton, true);
         Acheron.ViewAcheron.addSubview(bellView, bell);
         Acheron.ViewAcheron.addSubview(bellView, slash);
         Acheron.ViewAcheron.addSubview(bellView, badge);
         Acheron.ViewAcheron.addSubview(base.view, bellView);
         // When the app becomes active again, the status is refreshed only if this screen is on
         // top of the navigation stack; the subscription is tied to scope.
         NotificationCenter.publisher(ApplicationLifecycle.didBecomeActive).sink(scope, (Notification _) =>
         {
            if (navigationController?.topViewController != this)
               return;
            controller.refreshNotificationStep();
         });
      }
      public override void colorSubviews()
      {
         base.colorSubviews();
         bell.tintColor = Theme.textTitle;
         // Filled with the title color and bordered in the background color, so they appear cut
         // out of the bell.
         foreach (Acheron.AEView view in new Acheron.AEView[] { badge, slash })
         {
            Acheron.ViewAcheron.set_backgroundColor(view, Theme.textTitle);
            Acheron.ViewAcheron.set_borderColor(view, Theme.backMain);
         }
      }
      public override void viewDidLayoutSubviews()
      {
         base.viewDidLayoutSubviews();
         double contentWidth = Math.Min(Units.s(354), Acheron.ViewAcheron.get_width(view) - Units.s(48));
         // The 82-unit bell takes the place of the hidden panel, 20 units below the note.
         Acheron.ViewAcheron.top(bellView, 0, Acheron.ViewAcheron.get_bottomEdge(noteLabel) + Units.s(20), Units.s(82), Units.s(82), false);
         Acheron.ViewAcheron.topLeft(bell, 0, 0, Units.s(82), Units.s(82), false);
         // A 28-unit circle (radius 14) whose right edge, 54 + 28, lines up with the bell's
         // 82-unit edge.
         Acheron.ViewAcheron.topLeft(badge, Units.s(54), Units.s(2), Units.s(28), Units.s(28), false);
         Acheron.ViewAcheron.set_cornerRadius(badge, Units.s(14));
         Acheron.ViewAcheron.set_borderWidth(badge, Units.s(4));
         // A 10 × 106 bar running from 12 above to 94 below the bell's top, centered at x 41 (the
         // bell's middle), then turned 45 degrees.
         Acheron.ViewAcheron.topLeft(slash, Units.s(36), -Units.s(12), Units.s(10), Units.s(106), false);
         Acheron.ViewAcheron.set_cornerRadius(slash, Units.s(5));
         Acheron.ViewAcheron.set_borderWidth(slash, Units.s(3));
         Acheron.ViewTransformAcheron.set_transform(slash, new ViewTransform(0, 0, -Math.PI / 4, 1, 1));
         // Moves the button to sit under the bell, replacing the base placement under the hidden
         // panel.
         Acheron.ViewAcheron.top(doButton, 0, Acheron.ViewAcheron.get_bottomEdge(bellView) + Units.s(28), contentWidth, Units.s(44), false);
      }
      public override void viewWillAppear(bool animated)
      {
         base.viewWillAppear(animated);
         // Asks the controller to re-read the permission every time the screen appears.
         controller.refreshNotificationStep();
      }
   }
   /// <summary>
   /// Has no panel; its skip button becomes "Set up later".
   /// </summary>
   public class OutboundO3ViewController : O3ViewController
   {
      public OutboundO3ViewController() : base(Mode.outbound) { }
      public override void viewDidLoad()
      {
         base.viewDidLoad();
         Acheron.ViewAcheron.set_isHidden(displayView, true);
         setDoButtonTitle("Next".localized);
         skipButton.title = "Set up later".localized;
      }
      public override void viewWillAppear(bool animated)
      {
         base.viewWillAppear(animated);
         // Texts are set on each appearance from the controller's current assistant name.
         instructionLabel.text = Acheron.StringAcheron.format("Let %@ call others from your number".localized, new object[] { controller.o3VCAssistant.assistantName });
         // Uses the caller ID restriction note when it is non-null, else a default explanation.
         noteLabel.text = Daltalia.callerIdRestrictionNote ?? "People see your number when your assistant calls.".localized;
      }
   }
}
