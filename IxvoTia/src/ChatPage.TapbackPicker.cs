/*
 * Shows a full-size overlay with a scrollable emoji strip above an anchor rect and an optional
 * action menu below it. present removes any earlier picker, converts the bubble's bounds into
 * container coordinates and fades the new picker in. Picking an emoji or a menu row runs the
 * callback and fades the overlay out before removing it. The plus button hides the strip and menu
 * and shows a centred EmojiSheet instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Acheron;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Windows.Foundation;
using Image = Acheron.Image;

namespace IxvoTia {
	/// <summary>Tapback menu: emoji strip, action menu and full emoji picker.</summary>
	public class TapbackPicker : AEView {
		public record Item(
			string title,
			Image image,
			Action handler
		);

		readonly GlassView capsule = GlassView.glass( DaltaliaGlassStyle.regular, false, null );
		readonly ScrollViewer scroller = new() {
			HorizontalScrollMode = ScrollMode.Enabled,
			HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden,
			VerticalScrollMode = ScrollMode.Disabled,
			VerticalScrollBarVisibility = ScrollBarVisibility.Disabled,
			ZoomMode = ZoomMode.Disabled,
		};
		readonly TapbackStrip strip = new();
		readonly List<string> emojis;
		readonly List<AEButton> buttons = [];
		readonly AEButton moreButton = new(image: ImageDaltalia.daltalia("plus"));

		EmojiSheet? sheet;

		readonly GlassView menu = GlassView.glass( DaltaliaGlassStyle.regular, false, null );
		readonly List<AEButton> rows = [];
		readonly List<Label> rowLabels = [];
		readonly List<ImageView> rowIcons = [];
		readonly List<AEView> separators = [];

		readonly Tapback? chosen;
		readonly Rect anchor;
		readonly Action<Tapback?> onPick;

		TapbackPicker(
			Tapback? chosen,
			List<Item> items,
			Rect anchor,
			Action<Tapback?> onPick
		) {
			this.chosen = chosen;
			this.anchor = anchor;
			this.onPick = onPick;

			this.backgroundColor = ColorAcheron.alpha(ColorAcheron.black, 0.12);
			capsule.borderColor = Theme.separator;
			this.addSubview( capsule );
			// Strip order is every case in allCases, then the chosen emoji if it is not classic,
			// then recent, then quick. Distinct keeps the first occurrence, so a repeated emoji
			// stays in its earlier slot.
			emojis = [.. Tapback.allCases
				.Select( tapback => tapback.emoji )
				.Concat(chosen is { isClassic: false } picked ? [picked.emoji] : [])
				.Concat( Tapback.recent )
				.Concat( Tapback.quick )
				.Distinct()];
			scroller.Content = strip;
			capsule.contentView.addSubview( scroller );

			foreach (var emoji in emojis) {
				var tapback = Tapback.fromEmoji( emoji );
				var button = new AEButton( title: emoji );
				AutomationProperties.SetName( button, tapback.label );
				// Marks the current reaction, which a second tap removes in pick.
				if (tapback == chosen) {
					button.backgroundColor = ColorAcheron.alpha( Theme.linkTint, 0.35 );
				}

				// The local function captures this iteration's tapback, so each button picks its
				// own emoji.
				void choose() => pick( tapback );
				button.addAction( choose );
				strip.addSubview( button );
				buttons.Add( button );
			}

			moreButton.tintColor = Theme.textSubtle;
			moreButton.backgroundColor = Theme.backControl;
			AutomationProperties.SetName( moreButton, "More Emoji".localized );
			void openSheet() => browse();
			moreButton.addAction( openSheet );
			strip.addSubview( moreButton );

			menu.borderColor = Theme.separator;
			menu.isHidden = items.Count == 0;
			this.addSubview( menu );
			for (var index = 0; index < items.Count; index++) {
				var item = items[index];

				var label = new Label { text = item.title, IsHitTestVisible = false };
				var icon = new ImageView {
					image = item.image,
					tintColor = Theme.textAssistant,
					contentMode = ImageView.ContentMode.scaleAspectFit,
					IsHitTestVisible = false,
				};
				var button = new AEButton();
				button.addSubview( label );
				button.addSubview( icon );
				void action() {
					dismiss();
					item.handler();
				}
				button.addAction( action );
				menu.contentView.addSubview( button );
				rows.Add( button );
				rowLabels.Add( label );
				rowIcons.Add( icon );

				// Separators go only between rows, so there are items.Count - 1 of them; layout
				// places separator i under row i.
				if (index > 0) {
					var separator = new AEView { backgroundColor = Theme.separator };
					menu.contentView.addSubview( separator );
					separators.Add( separator );
				}
			}

			void dismissPicker() => dismiss();
			// The overlay's own action dismisses without calling onPick, so the reaction is left
			// unchanged.
			this.addAction( dismissPicker );
		}

		void pick(Tapback tapback) {
			// Tapping the active tapback again removes it, like in Messages.
			onPick( tapback == chosen ? null : tapback );
			dismiss();
		}

		void browse() {
			sheet = new EmojiSheet(
				chosen: chosen?.emoji,
				onPick: emoji => {
					var tapback = Tapback.fromEmoji( emoji );
					Tapback.remember( tapback );
					pick( tapback );
				}
			);
			// With the capsule and menu hidden, only the sheet remains; setNeedsLayout sizes it
			// through the sheet?.center call in layoutSubviews.
			this.addSubview( sheet! );
			capsule.isHidden = true;
			menu.isHidden = true;
			setNeedsLayout();
			sheet!.focusSearch();
		}

		void dismiss() {
			void withdraw() => this.alpha = 0;
			// Removal waits for the 0.15 s fade, so the picker stays in the view tree until then.
			ViewAnimation.animate( duration: 0.15, animations: withdraw, completion: () => this.removeFromSuperview() );
		}

		public override void layoutSubviews() {
			base.layoutSubviews();

			var inset = Units.s( 8 );
			var cell = Units.s( 42 );
			var stride = Units.s( 44 );
			// Sized for 7.5 button strides, so a partial button shows at the edge: 2×8 + 44×7.5 =
			// 346 wide and 2×8 + 42 = 58 tall, shrunk on narrow views to keep 8 free on each side.
			var capsuleWidth = Math.Min(inset * 2 + stride * 7.5, this.width - Units.s( 16 ));
			var capsuleHeight = inset * 2 + cell;
			// Sits 10 above the anchor, but never closer than 8 to the top.
			capsule.topLeft(
				leadingX( capsuleWidth ),
				Math.Max(anchor.Top - capsuleHeight - Units.s( 10 ), Units.s( 8 )),
				capsuleWidth,
				capsuleHeight,
				true
			);
			capsule.applyCapsuleCorners();
			capsule.borderWidth = Units.s( 0.5 );
			scroller.topLeft( 0, 0, capsuleWidth, capsuleHeight );
			// Covers every emoji stride plus room for the plus button so the scroller can reach
			// it; InvalidateMeasure makes the scroller pick up the new width.
			strip.stripWidth = inset * 2 + stride * buttons.Count + Units.s( 40 );
			strip.InvalidateMeasure();
			for (var index = 0; index < buttons.Count; index++) {
				buttons[index].topLeft(
					inset + stride * index,
					inset,
					cell,
					cell
				);
				buttons[index].cornerRadius = cell / 2;
				buttons[index].pen = new Pen(
					font: Font.system( 22 * Units.S ),
					color: Theme.textAssistant,
					alignment: Alignment.center
				);
			}

			// Takes the slot after the last emoji, 2 in from the 42 cell, so the 38 circle is
			// centred in it.
			moreButton.topLeft(
				inset + stride * buttons.Count + Units.s( 2 ),
				inset + Units.s( 2 ),
				Units.s( 38 ),
				Units.s( 38 )
			);
			moreButton.cornerRadius = Units.s( 19 );
			moreButton.imageSize = Units.s( 17 );
			sheet?.center(
				0,
				0,
				Math.Min(Units.s( 400 ), this.width - Units.s( 32 )),
				Math.Min(Units.s( 460 ), this.height - Units.s( 32 ))
			);

			var rowWidth = Units.s( 230 );
			var rowHeight = Units.s( 48 );
			var menuHeight = rowHeight * rows.Count;
			menu.topLeft(
				leadingX( rowWidth ),
				Math.Min(anchor.Bottom + Units.s( 10 ), this.height - Units.s( 8 ) - menuHeight),
				rowWidth,
				menuHeight,
				true
			);
			menu.cornerRadius = Units.s( 14 );
			menu.borderWidth = Units.s( 0.5 );
			for (var index = 0; index < rows.Count; index++) {
				rows[index].topLeft( 0, rowHeight * index, rowWidth, rowHeight );
				rowLabels[index].pen = new Pen(
					font: FontDaltalia.regular( 15 * Units.S ),
					color: Theme.textAssistant,
					alignment: Alignment.natural
				);
				rowLabels[index].left( Units.s( 16 ), 0, rowWidth - Units.s( 64 ), rowHeight );
				rowIcons[index].right( -Units.s( 16 ), 0, Units.s( 20 ), Units.s( 20 ) );
			}

			for (var index = 0; index < separators.Count; index++) {
				separators[index].topLeft( 0, rowHeight * (index + 1), rowWidth, Units.s( 0.5 ) );
			}
		}

		double leadingX(double w) {
			// Aligns to the anchor's right edge in right-to-left layout and to its left edge
			// otherwise, then clamps into [8, width − w − 8]. For example, width 400, w 230 and
			// anchor.Left 300 give min(max(300, 8), 162) = 162.
			var preferred = Screen.layoutIsRTL ? anchor.Right - w : anchor.Left;
			return Math.Min(Math.Max( preferred, Units.s( 8 ) ), this.width - w - Units.s( 8 ));
		}

		public static void present(
			Tapback? chosen,
			List<Item> items,
			AEView bubble,
			AEView container,
			Action<Tapback?> onPick
		) {
			// Keeps one picker per container, removing earlier ones without a fade; ToList copies
			// the matches first, so removal does not change the sequence being walked.
			foreach (var existing in container.subviews.OfType<TapbackPicker>().ToList()) {
				existing.removeFromSuperview();
			}

			var anchor = bubble.convert(
				new Rect( 0, 0, bubble.width, bubble.height ),
				container
			);
			var picker = new TapbackPicker( chosen, items, anchor, onPick );
			container.addSubview( picker );
			picker.topLeft( 0, 0, container.width, container.height );
			picker.alpha = 0;
			ViewAnimation.animate( duration: 0.15, animations: () => picker.alpha = 1 );
		}
	}
}
