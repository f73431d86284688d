/*
 * Shows a setup card that presents one unfinished setup step at a time. load builds the list of
 * ChecklistStep values that are available and not complete, picks one with a rotating counter, and
 * fills the icon, text, progress badge and button visibility before asking for layout.
 * layoutSubviews positions everything, and faceHeight predicts the card height with the same width
 * arithmetic. Each host callback gets the displayed step: tapping the card or the main button
 * starts it, right-tapping marks it done, Skip skips it, and Later moves the rotation on before
 * calling onAdvance.
 */
using System;
using System.Linq;
using Acheron;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Input;
using Brush = Microsoft.UI.Xaml.Media.Brush;
using Color = Windows.UI.Color;
using static Acheron.Pen;

namespace IxvoTia
{
	public class SetupChecklistFace : NoticeFace
	{
		public SetupChecklistFace(Action<ChecklistStep> onStep, Action onAdvance,
			Action<ChecklistStep> onMarkDone, Action<ChecklistStep> onSkip)
			: base("📲", "", "", "Set Up".localized)
		{
			this.onStep = onStep;
			this.onAdvance = onAdvance;
			this.onMarkDone = onMarkDone;
			this.onSkip = onSkip;
			this.addSubview(this.progressView);
			this.progressView.addSubview(this.progressLabel);
			this.laterButton.title = "Later".localized;
			this.laterButton.addAction(() => {
				// The counter changes first, so the next load shows the following remaining step;
				// the label and icon do not change until load runs again.
				this.cycle++;
				onAdvance();
			});
			this.addSubview(this.laterButton);
			this.skipButton.title = "Skip".localized;
			this.skipButton.addAction(() => {
				// This checks skippability again even though load already hides the button for
				// steps that cannot be skipped.
				if (this.displayedStep.isSkippable) onSkip(this.displayedStep);
			});
			this.skipButton.isHidden = true;
			this.addSubview(this.skipButton);
			this.actionButton.addAction(() => onStep(this.displayedStep));
			this.addAction(() => onStep(this.displayedStep));
			this.RightTapped += (_, e) => {
				// Marking the event handled keeps the right-tap from reaching parent elements.
				e.Handled = true;
				onMarkDone(this.displayedStep);
			};
			this.colorSubviews();
		}

		readonly AEView progressView = new AEView();
		readonly Label progressLabel = new Label();
		readonly AEButton laterButton = new AEButton();
		readonly AEButton skipButton = new AEButton();
		ChecklistStep displayedStep;
		/// <summary>
		/// Counts Later presses and is never reset; load takes it modulo the current remaining
		/// count, so the index stays in range as steps finish and the list shrinks.
		/// </summary>
		int cycle;

		readonly Action<ChecklistStep> onStep;
		readonly Action onAdvance;
		readonly Action<ChecklistStep> onMarkDone;
		readonly Action<ChecklistStep> onSkip;

		/// <summary>
		/// Subtracts the left margin 16, icon 34, gap 12, gap 8, progress badge 62 and right margin
		/// 16, which is 148 scaled units in all, so the title never runs under the badge.
		/// </summary>
		double titleWidth(double width)
		{
			return width
				- Units.s(16)
				- Units.s(34)
				- Units.s(12)
				- Units.s(8)
				- Units.s(62)
				- Units.s(16);
		}
		/// <summary>
		/// Like titleWidth but with no badge or its gap, so 78 scaled units come off.
		/// </summary>
		double bodyWidth(double width)
		{
			return width
				- Units.s(16)
				- Units.s(34)
				- Units.s(12)
				- Units.s(16);
		}
		double titleHeight(double width)
		{
			// Null text is measured as empty, and the height is rounded up to a whole unit.
			return Math.Ceiling(this.titlePen.size(this.titleLabel.text ?? "",
				this.titleWidth(width)).Height);
		}
		double bodyHeight(double width)
		{
			return Math.Ceiling(this.bodyPen.size(this.bodyLabel.text ?? "",
				this.bodyWidth(width)).Height);
		}

		public override double faceHeight
		{
			get
			{
				var contentWidth = this.cardWidth - Units.s(32);
				// The text block is never shorter than the 34-unit icon. At scale 1, a title of
				// 20, the gap of 6 and a body of 40 give 66, so the card is 16+66+12+34+16 = 144.
				var textHeight = Math.Max(Units.s(34),
					this.titleHeight(contentWidth)
					+ Units.s(6)
					+ this.bodyHeight(contentWidth));
				return Units.s(16)
					+ textHeight
					+ Units.s(12)
					+ Units.s(34)
					+ Units.s(16);
			}
		}

		public override CardZone zone => CardZone.setup;
		public override string identity => "setupChecklist";

		/// <summary>
		/// Uses the same filter as load, so the card counts as relevant exactly when load has a
		/// step to show.
		/// </summary>
		public override bool isRelevant => Enum.GetValues<ChecklistStep>()
			.Any(step => step.isAvailable && !step.isComplete);

		public override void load()
		{
			var remaining = Enum.GetValues<ChecklistStep>()
				.Where(step => step.isAvailable && !step.isComplete)
				.ToList();
			// With nothing left, displayedStep keeps its earlier value.
			if (remaining.Count == 0) return;
			// For example, cycle 4 with 3 remaining picks index 1, and the badge reads "2 of 3".
			this.displayedStep = remaining[this.cycle % remaining.Count];
			this.progressLabel.text = "%d of %d".localized
				.format(remaining.IndexOf(this.displayedStep) + 1, remaining.Count);
			// With one step left, Later would only show the same step again, so it is hidden.
			this.laterButton.isHidden = remaining.Count < 2;
			this.skipButton.isHidden = !this.displayedStep.isSkippable;
			this.setNeedsLayout();

			// Each case gives emoji, icon path, title, body and button title; any step not listed
			// here uses emailStep.
			var (symbol, path, title, body, buttonTitle) = this.displayedStep switch
			{
				ChecklistStep.notifications =>
				(
					"🔔",
					"sNotifications",
					"Turn on notifications".localized,
					"Get instant updates on calls and never miss important messages.".localized,
					"Turn On".localized
				),
				ChecklistStep.outbound =>
				(
					"📲",
					"Outgoing",
					"Set up outbound calls".localized,
					"Verify your number so Daltalia can place calls for you. People see your caller ID and actually pick up.".localized,
					"Set Up".localized
				),
				ChecklistStep.callAnswering =>
				(
					"📞",
					"sIncomingCalls",
					"Set up call answering".localized,
					"Daltalia can pick up the calls you miss, handle what callers need, and keep you in the loop.".localized,
					"Set Up".localized
				),
				ChecklistStep.introduceDaltalia =>
				(
					"📣",
					"Megaphone",
					"Set up Introduce Daltalia".localized,
					"Record a short message in your own voice that plays before Daltalia answers, so callers know who they're talking to and how to talk to it.".localized,
					"Set Up".localized
				),
				ChecklistStep.pronunciation =>
				(
					"🗣\uFE0F",
					"waveform",
					"Name pronunciation".localized,
					"Get your name, and the names of the people you talk to most, pronounced right on every call.".localized,
					"Teach in Chat".localized
				),
				ChecklistStep.people =>
				(
					"🫂",
					"person.2",
					"Your important people".localized,
					"Tell Daltalia about your friends and family: when to transfer a call to you, who it should speak with differently, and who to block.".localized,
					"Set Up in Chat".localized
				),
				ChecklistStep.connectors =>
				(
					"🧩",
					"sConnectors",
					"Connect your apps".localized,
					"Connect apps like Slack, Gmail, and Notion so Daltalia can help with your work.".localized,
					"Connect Apps".localized
				),
				_ => emailStep()
			};

			this.setIcon(symbol, path);
			this.titleLabel.text = title;
			this.bodyLabel.text = body;
			this.actionButton.title = buttonTitle;
		}

		static (string, string, string, string, string) emailStep()
		{
			// An email counts as present only when the user exists and the email is non-empty;
			// then the wording asks to verify it rather than add it.
			var verified = (Observers.user.user?.raw.email ?? "").Length > 0;
			return
			(
				"✉\uFE0F",
				"sEmail",
				(verified ? "Verify your email" : "Add your email").localized,
				(verified ? "We'll email you a link to confirm it." : "Get receipts and account notices").localized,
				(verified ? "Verify" : "Add").localized
			);
		}

		public override void colorSubviews()
		{
			base.colorSubviews();
			this.progressView.backgroundColor = Theme.backControl;
		}

		public override void layoutSubviews()
		{
			this.titleLabel.pen = this.titlePen;
			this.bodyLabel.pen = this.bodyPen;
			this.actionButton.pen = this.actionPen;
			// Font sizes are multiplied by Units.S, so the text scales with the rest of the
			// layout.
			this.progressLabel.pen = new Pen(FontDaltalia.medium(12 * Units.S), Theme.textSubtle);
			this.laterButton.pen = new Pen(FontDaltalia.medium(14 * Units.S), Theme.textMonochrome,
				Screen.layoutIsRTL ? Alignment.left : Alignment.right);
			this.skipButton.pen = new Pen(FontDaltalia.medium(14 * Units.S), Theme.textMonochrome);

			// This 34-unit icon at 16,16 is the one that titleWidth and bodyWidth allow for.
			this.iconBackgroundView.topLeft(Units.s(16), Units.s(16), Units.s(34), Units.s(34));
			ViewMitraTheme.applyFixedCorners(this.iconBackgroundView, Units.s(11));
			this.iconView.center(0, 0, Units.s(18), Units.s(18));
			this.layoutEmoji();

			this.titleLabel.topLeft(
				this.iconBackgroundView.trailingEdge + Units.s(12),
				Units.s(16),
				titleWidth(this.width),
				titleHeight(this.width));
			// This is the 62-by-26 badge that titleWidth reserves space for.
			this.progressView.topRight(-Units.s(16), Units.s(16), Units.s(62), Units.s(26));
			ViewMitraTheme.applyFixedCorners(this.progressView, Units.s(11));
			this.progressLabel.topLeft(0, 0, this.progressView.width, this.progressView.height);

			this.bodyLabel.topLeft(
				this.titleLabel.leadingEdge,
				this.titleLabel.bottomEdge + Units.s(6),
				bodyWidth(this.width),
				bodyHeight(this.width));

			var buttonTop = this.bodyLabel.bottomEdge + Units.s(12);
			double buttonSlots = this.skipButton.isHidden ? 2 : 3;
			// The buttons share the body width with 8-unit gaps. For a 300-wide body: two slots
			// give (300-8)/2 = 146, and three give (300-16)/3 ≈ 94.7.
			var buttonWidth = (this.bodyLabel.width - Units.s(8) * (buttonSlots - 1)) / buttonSlots;
			this.actionButton.topLeft(
				this.bodyLabel.leadingEdge,
				buttonTop,
				buttonWidth,
				Units.s(34));
			this.actionButton.radius = -1;
			this.skipButton.topLeft(
				this.actionButton.trailingEdge + Units.s(8),
				buttonTop,
				buttonWidth,
				Units.s(34));
			// Later is pinned to the trailing side at the shared width, so with Skip shown the
			// three buttons fill the row.
			this.laterButton.topRight(-Units.s(16), buttonTop, buttonWidth, Units.s(34));
		}
	}
}
