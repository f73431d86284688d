/*
 * Shows a setup card for one available, incomplete checklist step, chosen by a rotating counter,
 * and reports the user's choices to the owner through four callbacks. The constructor builds the
 * progress pill and the Later and Skip buttons and wires every tap to the currently shown step.
 * load picks that step and fills the icon, texts and button visibility. layoutSubviews then places
 * the views with the same width helpers that faceHeight uses to size the card. Tapping Later only
 * bumps the counter and calls onAdvance; a different step appears only when load runs again.
 */
using System;
using System.Linq;
using Acheron;
using Windows.UI;

namespace IxvoTia
{
    /// Onboarding card. Shows one remaining setup step at a time, with its
    /// position among the incomplete steps, and cycles to the next on "Later".
    public class SetupChecklistFace : NoticeFace
    {
        private readonly AEView progressView = new AEView();
        private readonly Label progressLabel = new Label();
        private readonly AEButton laterButton = new AEButton();
        private readonly AEButton skipButton = new AEButton();
        /// <summary>
        /// Set only in load; every callback receives it as it stands at tap time.
        /// </summary>
        private ChecklistStep displayedStep;
        /// <summary>
        /// Counts Later taps; load uses it modulo the current incomplete count, so with 3
        /// incomplete steps and cycle 4 the step at index 1 is shown. When steps complete the list
        /// shrinks, so the same count can land on a different step.
        /// </summary>
        private int cycle;

        private readonly Action<ChecklistStep> onStep;
        private readonly Action onAdvance;
        private readonly Action<ChecklistStep> onMarkDone;
        private readonly Action<ChecklistStep> onSkip;

        public SetupChecklistFace(
            Action<ChecklistStep> onStep,
            Action onAdvance,
            Action<ChecklistStep> onMarkDone,
            Action<ChecklistStep> onSkip)
            : base("Outgoing", "", "", StringAcheron.localized("Set Up"))
        {
            this.onStep = onStep;
            this.onAdvance = onAdvance;
            this.onMarkDone = onMarkDone;
            this.onSkip = onSkip;

            ViewAcheron.addSubview(this, progressView);
            ViewAcheron.addSubview(progressView, progressLabel);

            laterButton.title = StringAcheron.localized("Later");
            laterButton.addAction(() => {
                cycle += 1;
                onAdvance();
            });
            ViewAcheron.addSubview(this, laterButton);

            skipButton.title = StringAcheron.localized("Skip");
            // The skippable check repeats the visibility rule from load, so a tap never reports a
            // step that cannot be skipped.
            skipButton.addAction(() => {
                if (displayedStep.isSkippable) onSkip(displayedStep);
            });
            // Stays hidden until load decides from the shown step.
            skipButton.isHidden = true;
            ViewAcheron.addSubview(this, skipButton);

            // The action button and a tap anywhere on the card both report the same step.
            actionButton.addAction(() => onStep(displayedStep));
            ViewAcheron.addAction(this, () => onStep(displayedStep));
            // desktop, on the card as a whole: right-click marks the shown step done
            RightTapped += (_, e) => {
                // Marking the event handled keeps the right-tap from reaching enclosing elements.
                e.Handled = true;
                onMarkDone(displayedStep);
            };

            colorSubviews();
        }

        /// <summary>
        /// Removes the leading margin 16, icon 34, gap 12, gap 8, progress pill 62 and trailing
        /// margin 16, so the title loses 148 scaled units and never runs under the pill.
        /// </summary>
        private double titleWidth(double width) =>
            width - Units.s(16) - Units.s(34) - Units.s(12)
                  - Units.s(8) - Units.s(62) - Units.s(16);

        /// <summary>
        /// Removes only margin, icon, gap and margin (78 units), so the body extends beneath the
        /// pill.
        /// </summary>
        private double bodyWidth(double width) =>
            width - Units.s(16) - Units.s(34) - Units.s(12) - Units.s(16);

        /// <summary>
        /// A null title is measured as empty, and the height is rounded up so text is not clipped.
        /// </summary>
        private double titleHeight(double width) =>
            Math.Ceiling(titlePen.size(titleLabel.text ?? "", titleWidth(width), 0).Height);

        private double bodyHeight(double width) =>
            Math.Ceiling(bodyPen.size(bodyLabel.text ?? "", bodyWidth(width), 0).Height);

        public override double faceHeight
        {
            get
            {
                var contentWidth = cardWidth - Units.s(32);
                // Top margin, then the text block or the 34-unit icon, whichever is taller, then a
                // gap, the 34-unit button row and a bottom margin. With a title of 20 and a body
                // of 40 this gives 16 + max(34, 66) + 12 + 34 + 16 = 144 scaled units.
                return Units.s(16)
                     + Math.Max(
                         Units.s(34),
                         titleHeight(contentWidth) + Units.s(6) + bodyHeight(contentWidth))
                     + Units.s(12) + Units.s(34) + Units.s(16);
            }
        }

        public override CardZone zone => CardZone.setup;
        public override string identity => "setupChecklist";

        /// <summary>
        /// Uses the same filter as load, so load finds an empty list only when this is false.
        /// </summary>
        public override bool isRelevant =>
            Enum.GetValues<ChecklistStep>().Where(step => step.isAvailable).Any(step => !step.isComplete);

        public override void load()
        {
            var incomplete = Enum.GetValues<ChecklistStep>()
                .Where(step => step.isAvailable && !step.isComplete)
                .ToList();
            // Nothing to show; the previous step and texts are left in place.
            if (incomplete.Count == 0) return;

            displayedStep = incomplete[cycle % incomplete.Count];
            progressLabel.text = StringAcheron.format(
                StringAcheron.localized("%d of %d"),
                incomplete.IndexOf(displayedStep) + 1, incomplete.Count);
            // With a single step, cycling would only return to the same step, so Later is hidden.
            laterButton.isHidden = incomplete.Count < 2;
            skipButton.isHidden = !displayedStep.isSkippable;

            // Skip visibility changes how many buttons share the row, so layout must run again.
            setNeedsLayout();
            // Any step without its own arm falls through the discard to the email content.
            var (image, title, body, action) = displayedStep switch {
                ChecklistStep.notifications => (
                    Image.named("sNotifications")?.withRenderingMode(true),
                    StringAcheron.localized("Turn on notifications"),
                    StringAcheron.localized("Get instant updates on calls and never miss important messages."),
                    StringAcheron.localized("Turn On")),
                ChecklistStep.outbound => (
                    Image.named("Outgoing")?.withRenderingMode(true),
                    StringAcheron.localized("Set up outbound calls"),
                    StringAcheron.localized("Verify your number so Daltalia can place calls for you. People see your caller ID and actually pick up."),
                    StringAcheron.localized("Set Up")),
                ChecklistStep.callAnswering => (
                    Image.named("sIncomingCalls")?.withRenderingMode(true),
                    StringAcheron.localized("Set up call answering"),
                    StringAcheron.localized("Daltalia can pick up the calls you miss, handle what callers need, and keep you in the loop."),
                    StringAcheron.localized("Set Up")),
                ChecklistStep.introduceDaltalia => (
                    Image.named("Megaphone")?.withRenderingMode(true),
                    StringAcheron.localized("Set up Introduce Daltalia"),
                    StringAcheron.localized("Record a short message in your own voice that plays before Daltalia answers, so callers know who they're talking to and how to talk to it."),
                    StringAcheron.localized("Set Up")),
                ChecklistStep.pronunciation => (
                    ImageDaltalia.daltalia("waveform"),
                    StringAcheron.localized("Name pronunciation"),
                    StringAcheron.localized("Get your name, and the names of the people you talk to most, pronounced right on every call."),
                    StringAcheron.localized("Teach in Chat")),
                ChecklistStep.people => (
                    ImageDaltalia.daltalia("person.2"),
                    StringAcheron.localized("Your important people"),
                    StringAcheron.localized("Tell Daltalia about your friends and family: when to transfer a call to you, who it should speak with differently, and who to block."),
                    StringAcheron.localized("Set Up in Chat")),
                ChecklistStep.connectors => (
                    Image.named("sConnectors")?.withRenderingMode(true),
                    StringAcheron.localized("Connect your apps"),
                    StringAcheron.localized("Connect apps like Slack, Gmail, and Notion so Daltalia can help with your work."),
                    StringAcheron.localized("Connect Apps")),
                _ => emailStep(),
            };
            iconView.image = image;
            titleLabel.text = title;
            bodyLabel.text = body;
            actionButton.title = action;
        }

        private static (Image image, string title, string body, string action) emailStep()
        {
            // An address counts as present only when it is non-null and non-empty; that choice
            // switches all three texts between verify and add wording.
            var present = (Observers.user.user?.raw.email ?? "").Length > 0;
            return (
                Image.named("sEmail")?.withRenderingMode(true),
                StringAcheron.localized(present ? "Verify your email" : "Add your email"),
                StringAcheron.localized(present ? "We'll email you a link to confirm it." : "Get receipts and account notices"),
                StringAcheron.localized(present ? "Verify" : "Add"));
        }

        public override void colorSubviews()
        {
            base.colorSubviews();
            // Applied after the base colors so the pill background follows a theme refresh.
            progressView.backgroundColor = Theme.backControl;
        }

        public override void layoutSubviews()
        {
            titleLabel.pen = titlePen;
            bodyLabel.pen = bodyPen;
            actionButton.pen = actionPen;
            // The pens are rebuilt on every layout, so scale and theme values are read at layout
            // time.
            progressLabel.pen = new Pen(FontDaltalia.medium(12 * Units.S),
                Theme.textSubtle, Alignment.center);
            // Later's text hugs the trailing side, which flips to left alignment in right-to-left
            // layouts.
            laterButton.pen = new Pen(FontDaltalia.medium(14 * Units.S),
                Theme.textMonochrome,
                Screen.layoutIsRTL ? Alignment.centerLeft : Alignment.centerRight);
            skipButton.pen = new Pen(FontDaltalia.medium(14 * Units.S),
                Theme.textMonochrome, Alignment.center);

            iconBackgroundView.topLeft(Units.s(16), Units.s(16),
                Units.s(34), Units.s(34));
            ViewMitraTheme.applyFixedCorners(iconBackgroundView, Units.s(11));
            iconView.center(0, 0, Units.s(18), Units.s(18));
            // The title starts 12 units after the icon background's trailing edge and sits level
            // with its top.
            titleLabel.topLeft(iconBackgroundView.trailingEdge + Units.s(12),
                Units.s(16), titleWidth(width), titleHeight(width));
            progressView.topRight(-Units.s(16), Units.s(16),
                Units.s(62), Units.s(26));
            ViewMitraTheme.applyFixedCorners(progressView, Units.s(11));
            progressLabel.topLeft(0, 0, progressView.width, progressView.height);
            bodyLabel.topLeft(titleLabel.leadingEdge, titleLabel.bottomEdge + Units.s(6),
                bodyWidth(width), bodyHeight(width));
            var y = bodyLabel.bottomEdge + Units.s(12);
            var buttonTotal = skipButton.isHidden ? 2.0 : 3.0;
            // The gaps are removed before dividing the width. For a body 300 wide at scale 1,
            // three buttons get (300 − 16) / 3 ≈ 94.7 each, and two buttons get (300 − 8) / 2 =
            // 146 each.
            var buttonWidth = (bodyLabel.width - Units.s(8) * (buttonTotal - 1)) / buttonTotal;
            actionButton.topLeft(bodyLabel.leadingEdge, y, buttonWidth, Units.s(34));
            actionButton.radius = -1;
            skipButton.topLeft(actionButton.trailingEdge + Units.s(8),
                y, buttonWidth, Units.s(34));
            // Pinned 16 units from the trailing edge, which matches the body's end. With Skip
            // hidden, the action button and Later therefore fill the row with exactly an 8-unit
            // gap between them.
            laterButton.topRight(-Units.s(16), y,
                buttonWidth, Units.s(34));
        }
    }
}
