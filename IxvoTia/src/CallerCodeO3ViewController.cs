/*
 * Shows three numbered steps for confirming a phone number by answering a call, with a sample
 * incoming-call card, a code card that appears once a code is set, and a status line. The
 * constructor creates the views, viewDidLoad sets the texts and builds the view tree,
 * colorSubviews applies colors, and viewDidLayoutSubviews places everything by hand with a running
 * y offset. configure sets the code and verification state, then asks for a new layout, which
 * leaves out a hidden code card. While the view is on screen, a looping composition animation
 * pulses a dot over the answer button; appearing starts it along with caller listening on
 * controller, and disappearing stops both.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Numerics;

using Acheron;
using Windows.UI.ViewManagement;

using Microsoft.UI.Composition;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Hosting;

namespace IxvoTia
{
    public class CallerCodeO3ViewController : O3ViewController
    {
        readonly Label answerLabel, keypadLabel, endLabel;
        readonly Label[] badges;
        readonly AEView[] dividers;
        readonly Label callerLabel, codeLabel, statusLabel;
        readonly AEView incomingCard, codeCard;
        readonly AEView answerView, declineView;
        readonly ImageView answerIcon, declineIcon;
        readonly AEView tapDot;

        // The number the verification call comes from.
        const string verificationCaller = "+12025550123";

        public CallerCodeO3ViewController()
            : base(Mode.callerCode)
        {
            answerLabel = new Label() { numberOfLines = 0 };
            keypadLabel = new Label() { numberOfLines = 0 };
            endLabel = new Label() { numberOfLines = 0 };
            // Makes three badges numbered 1, 2 and 3, one for each step label in the order answer,
            // keypad, end.
            badges = new int[] { 1, 2, 3 }.Select((int n) =>
            {
                return new Label()
                {
                    text = n.ToString(CultureInfo.CurrentCulture)
                };
            }).ToArray();
            // There are two dividers: one after the incoming card and one after the keypad step or
            // its code card.
            dividers = new AEView[] { new AEView(), new AEView() };
            callerLabel = new Label();
            codeLabel = new Label();
            statusLabel = new Label();
            incomingCard = new AEView();
            codeCard = new AEView();
            answerView = new AEView();
            declineView = new AEView();
            answerIcon = new ImageView(ImageDaltalia.daltalia("phone.fill")) { contentMode = ImageView.ContentMode.scaleAspectFit };
            declineIcon = new ImageView(ImageDaltalia.daltalia("phone.fill")) { contentMode = ImageView.ContentMode.scaleAspectFit };
            tapDot = new AEView() { IsHitTestVisible = false };
        }

        // Fills in the card once the code arrives and shows the
        // verification status.
        public void configure(string code, bool verified)
        {
            // The view is loaded first so the labels are already in the view tree before their
            // text changes. A null code hides the code card, and the next layout pass then skips
            // its space.
            loadViewIfNeeded();
            codeLabel.text = code;
            codeCard.isHidden = code == null;
            callerLabel.text = Daltalia.formatPhoneNumber(verificationCaller);
            statusLabel.text = verified ? "Verified".localized + " ✓" : "Verifying…".localized;
            // The dot is hidden once verification succeeds, but its animation is not stopped here.
            tapDot.isHidden = verified;
            view.setNeedsLayout();
        }

        void startTapping()
        {
            // Animations are cleared before new ones start, so a repeated appear does not stack
            // animations. If system animations are off, the early return leaves the dot at the
            // full opacity and scale that stopTapping just set.
            stopTapping();
            if (!new UISettings().AnimationsEnabled) return;

            // The times are fractions of the 2.2 s cycle. For example, the dot fades in by 0.12
            // (about 0.26 s), stays visible until 0.42, fades out by 0.62 (about 1.36 s) and stays
            // invisible to the end. The button shrinks to 0.9 between 0.22 and 0.42, while the dot
            // is at its smallest.
            float[] times = new float[] { 0f, .12f, .22f, .42f, .62f, 1f };
            float[] opacities = new float[] { 0f, 1f, 1f, 1f, 0f, 0f };
            float[] dotScales = new float[] { 1.35f, 1f, .86f, .86f, 1.15f, 1.15f };
            float[] buttonScales = new float[] { 1f, 1f, .9f, .9f, 1f, 1f };

            Compositor compositor = ElementCompositionPreview.GetElementVisual(tapDot).Compositor;
            CubicBezierEasingFunction easing = compositor.CreateCubicBezierEasingFunction(new Vector2(.42f, 0f), new Vector2(.58f, 1f));

            ScalarKeyFrameAnimation opacity = compositor.CreateScalarKeyFrameAnimation();
            Vector3KeyFrameAnimation dotScale = compositor.CreateVector3KeyFrameAnimation();
            Vector3KeyFrameAnimation buttonScale = compositor.CreateVector3KeyFrameAnimation();
            for (int i = 0; i < times.Length; i++)
            {
                opacity.InsertKeyFrame(times[i], opacities[i], easing);
                dotScale.InsertKeyFrame(times[i], new Vector3(dotScales[i], dotScales[i], 1), easing);
                buttonScale.InsertKeyFrame(times[i], new Vector3(buttonScales[i], buttonScales[i], 1), easing);
            }
            foreach (KeyFrameAnimation animation in new KeyFrameAnimation[] { opacity, dotScale, buttonScale })
            {
                animation.Duration = TimeSpan.FromSeconds(2.2);
                animation.IterationBehavior = AnimationIterationBehavior.Forever;
            }
            // Scaling happens around the center point. Without a center point it would happen
            // around the top-left corner. The center comes from the current size, so this depends
            // on layout having run before the view appears.
            foreach (UIElement view in new UIElement[] { tapDot, answerView })
            {
                ElementCompositionPreview.GetElementVisual(view).CenterPoint = new Vector3(
                    (float)view.width / 2f, (float)view.height / 2f, 0f);
            }
            tapDot.startAnimation("Opacity", opacity);
            tapDot.startAnimation("Scale", dotScale);
            answerView.startAnimation("Scale", buttonScale);
        }

        /// <summary>
        /// Both visuals go back to opacity 1 and scale 1, so nothing is left partly faded or shrunk
        /// after the animations stop.
        /// </summary>
        void stopTapping()
        {
            foreach (UIElement view in new UIElement[] { tapDot, answerView })
            {
                Microsoft.UI.Composition.Visual visual = ElementCompositionPreview.GetElementVisual(view);
                visual.StopAnimation("Opacity");
                visual.StopAnimation("Scale");
                visual.Opacity = 1f;
                visual.Scale = Vector3.One;
            }
        }

        public override void viewDidLoad()
        {
            base.viewDidLoad();

            instructionLabel.text = "Confirm this number is yours".localized;
            // This screen has no main action button. The skip button becomes the way back.
            noteLabel.isHidden = true;
            doButton.isHidden = true;
            skipButton.title = "Go Back".localized;

            answerLabel.text = "Answer the call from us".localized;
            keypadLabel.text = "Enter this code on your phone’s keypad.".localized;
            endLabel.text = "Wait for the call to end".localized;
            callerLabel.text = Daltalia.formatPhoneNumber(verificationCaller);
            foreach (Label label in new Label[] { answerLabel, keypadLabel, endLabel })
            {
                displayView.contentView.addSubview(label);
            }
            foreach (Label badge in badges)
            {
                // Setting the Raw view keeps the decorative number badges, and later the tap dot,
                // out of the control and content views that screen readers read.
                AutomationProperties.SetAccessibilityView(badge, AccessibilityView.Raw);
                displayView.contentView.addSubview(badge);
            }
            foreach (AEView divider in dividers)
            {
                displayView.contentView.addSubview(divider);
            }
            displayView.contentView.addSubview(incomingCard);
            incomingCard.addSubview(callerLabel);
            answerView.addSubview(answerIcon);
            declineView.addSubview(declineIcon);
            incomingCard.addSubview(declineView);
            incomingCard.addSubview(answerView);
            AutomationProperties.SetAccessibilityView(tapDot, AccessibilityView.Raw);
            incomingCard.addSubview(tapDot);
            displayView.contentView.addSubview(codeCard);
            codeCard.addSubview(codeLabel);
            // With the Polite live setting, screen readers announce changes to the status text
            // without interrupting.
            AutomationProperties.SetLiveSetting(statusLabel, AutomationLiveSetting.Polite);
            // The status label goes on the root view instead of displayView, so it is placed below
            // the skip button, outside the steps panel.
            view.addSubview(statusLabel);

            // Colors are applied here so the views are colored when they first load.
            colorSubviews();
        }

        public override void colorSubviews()
        {
            base.colorSubviews();

            foreach (Label badge in badges)
            {
                badge.backgroundColor = Theme.textTitle.alpha(.08);
            }
            foreach (AEView divider in dividers)
            {
                divider.backgroundColor = Theme.textTitle.alpha(.1);
            }
            incomingCard.backgroundColor = Theme.backControl.alpha(.7);
            codeCard.backgroundColor = Theme.backControl.alpha(.7);

            answerIcon.tintColor = ColorAcheron.white;
            answerView.backgroundColor = ColorAcheron.rgb(0x34c759);
            declineIcon.tintColor = ColorAcheron.white;
            declineView.backgroundColor = ColorAcheron.rgb(0xff3b30);
            tapDot.backgroundColor = ColorAcheron.rgb(0x808080).alpha(.45);
            tapDot.borderColor = ColorAcheron.white.alpha(.6);
        }

        public override void viewDidLayoutSubviews()
        {
            base.viewDidLayoutSubviews();

            foreach (Label label in new Label[] { answerLabel, keypadLabel, endLabel })
            {
                label.pen = new Pen(
                    FontDaltalia.regular(16 * Units.S),
                    Theme.textTitle,
                    alignment: Acheron.Alignment.left);
            }
            callerLabel.pen = new Pen(
                FontDaltalia.regular(15 * Units.S),
                Theme.textTitle,
                alignment: Acheron.Alignment.left);
            foreach (Label badge in badges)
            {
                badge.pen = new Pen(
                    FontDaltalia.regular(15 * Units.S),
                    Theme.textSubtle,
                    alignment: Acheron.Alignment.center);
            }
            codeLabel.pen = new Pen(
                FontDaltalia.medium(36 * Units.S),
                Theme.textTitle,
                alignment: Acheron.Alignment.center);
            statusLabel.pen = new Pen(
                FontDaltalia.regular(16 * Units.S),
                Theme.textSubtle,
                alignment: Acheron.Alignment.center);

            // The panel is at most s(354) wide and keeps s(24) of margin on each side. If s were
            // the identity, a 400-wide view would give min(354, 352) = 352, innerWidth 312 and
            // textWidth 272.
            double width = Math.Min(
                Units.s(354),
                view.width - Units.s(48));
            double innerWidth = width - Units.s(40);
            double textWidth = innerWidth - Units.s(40);

            // Everything is laid out explicitly.
            double y = Units.s(16);
            // Each step gets a row at least as tall as its badge. The badge is centered in the
            // row: for text 50 tall, the badge sits (50 - 28) / 2 = 11 below y. y then moves past
            // the row plus a 12 gap.
            void step(int index, Label label)
            {
                double height = Math.Max(Units.s(28), Math.Ceiling(label.textHeight(textWidth)));
                badges[index].topLeft(Units.s(20), y + (height - Units.s(28)) / 2,
                    Units.s(28), Units.s(28));
                label.topLeft(Units.s(60), y, textWidth, height);
                y += height + Units.s(12);
            }
            // A divider adds 4 above its hairline and 16 below it.
            void divider(int index)
            {
                y += Units.s(4);
                dividers[index].topLeft(Units.s(20), y, innerWidth, Units.s(.5));
                y += Units.s(16);
            }
            step(0, answerLabel);
            incomingCard.topLeft(Units.s(20), y, innerWidth, Units.s(60));
            y = incomingCard.bottomEdge + Units.s(12);
            divider(0);
            step(1, keypadLabel);
            // A hidden code card takes no vertical space, so the second divider moves up.
            if (!codeCard.isHidden)
            {
                codeCard.topLeft(Units.s(20), y, innerWidth, Units.s(64));
                y = codeCard.bottomEdge + Units.s(12);
            }
            divider(1);
            step(2, endLabel);

            // The panel's height is the final y plus 4, so it wraps all the steps. The skip button
            // and status label are then placed below it in that order.
            displayView.top(0, instructionLabel.bottomEdge + Units.s(24), width, y + Units.s(4));
            callerLabel.left(Units.s(12), 0, innerWidth - Units.s(140), Units.s(44));
            // The buttons are spaced 70 and 16 from the right edge. The dot's offsets put it on
            // the answer button's center line: 12 + 44 / 2 = 16 + 36 / 2 = 34.
            declineView.right(-Units.s(70), 0, Units.s(36), Units.s(36));
            answerView.right(-Units.s(16), 0, Units.s(36), Units.s(36));
            declineIcon.center(0, 0, Units.s(18), Units.s(18));
            answerIcon.center(0, 0, Units.s(18), Units.s(18));
            // Only the answer icon is turned, by 3π/4. The decline icon keeps the image's own
            // angle.
            answerIcon.transform = new ViewTransform(0, 0, Math.PI * 3 / 4, 1, 1);
            tapDot.right(-Units.s(12), 0, Units.s(44), Units.s(44));
            codeLabel.topLeft(0, 0, codeCard.width, codeCard.height);
            skipButton.top(0, displayView.bottomEdge + Units.s(28), width, Units.s(48));
            statusLabel.top(0, skipButton.bottomEdge + Units.s(28), width, Units.s(30));

            // Each corner radius is half of its view's size (28/14, 36/18, 44/22), which makes the
            // badges, buttons and dot round.
            foreach (Label badge in badges)
            {
                badge.cornerRadius = Units.s(14);
            }
            incomingCard.cornerRadius = Units.s(16);
            codeCard.cornerRadius = Units.s(16);
            answerView.cornerRadius = Units.s(18);
            declineView.cornerRadius = Units.s(18);
            tapDot.cornerRadius = Units.s(22);
            tapDot.borderWidth = Units.s(1);
        }

        public override void viewDidAppear(bool animated)
        {
            base.viewDidAppear(animated);
            // The animation and caller listening start together here and stop together in
            // viewDidDisappear, so neither keeps running after the view is off screen.
            startTapping();
            controller.listenForCallerVerification();
        }

        public override void viewDidDisappear(bool animated)
        {
            base.viewDidDisappear(animated);
            stopTapping();
            controller.stopCallerListening();
        }
    }
}
