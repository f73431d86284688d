using Acheron;
using System;
using System.Linq;
using Microsoft.UI.Xaml.Automation;

namespace IxvoTia
{
	// Activity pane cell: a bubble holding the avatar, the name, the title and a day column.
	public class ActivityCell : AEView
	{
		// -- State ---------------------------------------------------------
		/// <summary>The bound controller; null until load() assigns it.</summary>
		public ActivityController controller;

		public CallDelegate call;

		// The call the current press started on; the tap uses it and clears it.
		CallDelegate pressedCall;

		// -- Subviews ------------------------------------------------------
		public readonly AEView bubbleView;
		public readonly CombinedAvatarView combinedAvatarView;
		public readonly Acheron.Label nameLabel;
		public readonly Acheron.Label titleLabel;
		public readonly Acheron.Label dayLabel;

		/// <summary>Tap handler; when null the tap goes to the controller.</summary>
		public Action<CallDelegate> onTapped;

		public ActivityCell()
		{
			bubbleView = new AEView();
			combinedAvatarView = new CombinedAvatarView(/* 36.s */Units.s(36));
			nameLabel = new Acheron.Label();
			titleLabel = new Acheron.Label();
			dayLabel = new Acheron.Label();

			bubbleView.backgroundColor = Acheron.ColorAcheron.clear;

			this.addSubview(bubbleView);
			bubbleView.addSubview(nameLabel);
			bubbleView.addSubview(titleLabel);
			bubbleView.addSubview(dayLabel);
			bubbleView.addSubview(combinedAvatarView);

			this.addAction(onTap);

			// The bubble dims while pressed.
			PointerPressed += (_, _) => { pressedCall = call; setBubbleDimmed(true); };
			PointerReleased += (_, _) => setBubbleDimmed(false);
			PointerCanceled += (_, _) => setBubbleDimmed(false);
			PointerCaptureLost += (_, _) => setBubbleDimmed(false);
		}

		// -- Intents -------------------------------------------------------

		/// <summary>Binds a call: the avatar, the resolved name, the title (hidden when
		/// empty), the day and the accessibility name and help text.</summary>
		public void load(CallDelegate call, ActivityController controller = null)
		{
			this.controller = controller;

			this.call = call;
			combinedAvatarView.load(call);

			// The avatar only takes taps when it can expand over more than one participant.
			combinedAvatarView.isUserInteractionEnabled = combinedAvatarView.expandable && combinedAvatarView.participantCount > 1;

			nameLabel.text = call.resolvedName;
			// Schedules and active calls prefer their message over the title.
			var title = (call as Schedule) == null && !Call.isActive(call) ? call.title : call.message ?? call.title;
			var titleText = (title ?? "").Trim();
			titleLabel.text = titleText;
			titleLabel.isHidden = titleText.Length == 0;
			dayLabel.text = call.start_timestamp is { } timestamp ? formatWhen(timestamp) : "";

			AutomationProperties.SetName(this, call.resolvedName);
			// Empty parts are left out, so a call with no title and no day gets empty help text
			// rather than a stray ". ".
			AutomationProperties.SetHelpText(this, string.Join(". ", new[] { titleText, dayLabel.text ?? "" }.Where(value => value.Length > 0)));

			setNeedsLayout();
		}

		void onTap()
		{
			// Falls back to the bound call when the tap came without a pointer press.
			var call = pressedCall ?? this.call;
			pressedCall = null;
			if (onTapped != null) onTapped(call); else controller?.onActivityCellTapped(call);
		}

		// Dims the bubble on press (0.05s) and restores it (0.3s); the avatar keeps full weight.
		void setBubbleDimmed(bool dimmed)
		{
			ViewAnimation.animate(dimmed ? 0.05 : 0.3, () =>
			{
				bubbleView.alpha = dimmed ? 0.6 : 1;
			});
		}

		public override void layoutSubviews()
		{
			// The bubble is inset 8.s horizontally and 3.s vertically.
			Acheron.ViewAcheron.center(bubbleView, 0, 0, this.width - Units.s(16), this.height - Units.s(6));

			ViewMitraTheme.applyFixedCorners(bubbleView, Units.s(6));
			(nameLabel).pen = new Acheron.Pen(FontDaltalia.medium(13 * Units.S), Theme.textTitle, Acheron.Alignment.natural);
			(titleLabel).pen = new Acheron.Pen(FontDaltalia.regular(12 * Units.S), Theme.textSubtle, Acheron.Alignment.natural);
			(dayLabel).pen = new Acheron.Pen(FontDaltalia.regular(11 * Units.S), Theme.textSubtle, Acheron.Screen.layoutIsRTL ? Acheron.Alignment.left : Acheron.Alignment.right);

			var avatarSize = /* 36.s */Units.s(36);
			var trailingInset = /* 20.s */Units.s(20);
			var columnGap = /* 12.s */Units.s(12);
			Acheron.ViewAcheron.left(combinedAvatarView, /* 20.s */Units.s(20), 0, avatarSize, avatarSize);

			// The day column is at least 56.s wide and pinned to the bubble's trailing edge.
			var dayFull = Math.Max(dayLabel.pen.size(dayLabel.text ?? "").Width, Units.s(56));
			var textLeft = combinedAvatarView.trailingEdge + columnGap;
			var nameWidth = bubbleView.width - trailingInset - dayFull - columnGap - textLeft;
			var titleWidth = bubbleView.width - trailingInset - textLeft;
			var nameHeight = nameLabel.pen.size("Ag").Height;
			var titleHeight = titleLabel.pen.size("Ag").Height;
			var tellGap = /* 2.s */Units.s(2);
			// The name/title block is centered vertically in the bubble.
			var blockHeight = nameHeight + (titleLabel.isHidden ? 0 : tellGap + titleHeight);
			// With the title hidden the block is only the name's height, so the name centers
			// alone.
			var blockTop = (bubbleView.height - blockHeight) / 2;
			Acheron.ViewAcheron.topLeft(nameLabel, textLeft, blockTop, nameWidth, nameHeight);
			Acheron.ViewAcheron.topLeft(dayLabel, bubbleView.width - trailingInset - dayFull, blockTop, dayFull, nameHeight);
			Acheron.ViewAcheron.topLeft(titleLabel, textLeft, blockTop + nameHeight + tellGap, titleWidth, titleHeight);
		}

		/// <summary>The short time for a timestamp of today, the relative day otherwise.</summary>
		static string formatWhen(long timestamp)
		{
			// start_timestamp is in milliseconds; Date takes seconds, so 1,700,000,000,000 becomes
			// 1,700,000,000.
			var date = new Date(timestamp / 1000);
			var instant = date.instant.ToLocalTime();
			// Today is judged in local time, matching the local clock the short time shows.
			return instant.Date == DateTime.Today ? date.shortTime : DateDaltalia.relativeDay(date);
		}
	}
}
