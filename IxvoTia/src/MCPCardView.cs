/*
 * Builds a settings footer with an optional note, an "MCP" caption and a rounded card holding an
 * icon, a plus sign, three overlapping client tiles, a headline, three numbered steps with a
 * copy-URL button after the first, and a "Learn more" button. The constructor builds the view tree
 * once and wires the actions. layoutSubviews then places everything with the same spacing that
 * cardHeight and footerHeight add up, so the height a caller reserves matches the laid-out
 * content. Pointer enter and exit on the card flip `spread`, and the tiles animate between
 * overlapping and fanned out.
 */
using System;
using Microsoft.UI.Xaml.Automation;
using Acheron;
using static Acheron.Units;

namespace IxvoTia
{
	public sealed class MCPCardView: AEView
	{
		public const string url = "https://mcp.service.example/mcp";

		/// <summary>
		/// Null when no footer note is given; noteHeight then stays 0, so the caption starts s(20)
		/// from the top.
		/// </summary>
		readonly SettingsSectionFooterView? note;
		readonly double noteHeight;
		/// <summary>
		/// Taken once from the table view in the constructor, so a later change in table width is
		/// not picked up.
		/// </summary>
		readonly double cardWidth;

		readonly Label header = new (null, null!) { text = "MCP" };
		readonly AEView card = new ();

		readonly ImageView daltalia = new (Image.named("Icon-Black")!) { contentMode = ImageView.ContentMode.scaleAspectFill };
		readonly Label plus = new (null, null!) { text = "+" };
		/// <summary>
		/// The first two tiles hold the logos and the third holds the code label; layoutTiles lays
		/// them out left to right in this order.
		/// </summary>
		readonly AEView[] clients = { new (), new (), new () };
		readonly ImageView[] logos = {
			new (Image.named("McpClaude")!) { contentMode = ImageView.ContentMode.scaleAspectFit },
			new (Image.named("McpOpenAI")?.withRenderingMode(true)) { contentMode = ImageView.ContentMode.scaleAspectFit },
		};
		readonly Label code = new (null, null!) { text = "</>" };

		readonly Label headline = new (null, null!) { numberOfLines = 0, text = "Bring your representative to your AI tools".localized };
		readonly Label[] numbers = { new (null, null!) { text = "1." }, new (null, null!) { text = "2." }, new (null, null!) { text = "3." } };
		/// <summary>
		/// numbers, steps and the step texts are walked with one shared index, so all three need
		/// the same length.
		/// </summary>
		readonly Label[] steps = { new (null, null!) { numberOfLines = 0 }, new (null, null!) { numberOfLines = 0 }, new (null, null!) { numberOfLines = 0 } };

		readonly AEButton urlButton = AEButtonMitra.mitraCustom();
		readonly AEButton learnButton = AEButtonMitra.mitraCustom();
		/// <summary>
		/// True while the pointer is over the card; layoutTiles reads it to choose the gap between
		/// tiles.
		/// </summary>
		bool spread;

		public MCPCardView(string? footerNote, AETableView tableView, System.Action? onCopy = null)
		{
			cardWidth = SettingsSectionFooterView.width(tableView);

			if (footerNote != null) {
				note = new SettingsSectionFooterView(footerNote, tableView);
				// Uses the same static measurement the note view lays itself out with, so
				// footerHeight agrees with the note's real height.
				noteHeight = SettingsSectionFooterView.height(footerNote, tableView);
				this.addSubview(note);
			}

			this.addSubview(header);
			this.addSubview(card);

			var stepTexts = new[] {
				"In your AI tool, add Daltalia MCP using the public URL".localized,
				"Authenticate via the browser OAuth flow.".localized,
				"Chat, call, and work through your representative anywhere.".localized,
			};
			for (int i = 0; i < steps.Length; i++) steps[i].text = stepTexts[i];

			clients[0].addSubview(logos[0]);
			clients[1].addSubview(logos[1]);
			clients[2].addSubview(code);

			card.addSubview(daltalia);
			card.addSubview(plus);
			foreach (var client in clients) card.addSubview(client);
			card.addSubview(headline);
			foreach (var number in numbers) card.addSubview(number);
			foreach (var step in steps) card.addSubview(step);
			card.addSubview(urlButton);
			card.addSubview(learnButton);

			urlButton.title = url + "  ⧉";
			AutomationProperties.SetName(urlButton, "Copy".localized + " MCP URL");
			// After a copy the title keeps its check mark for the life of the view. The button's
			// width is recomputed from the new title on the next layout.
			urlButton.addAction(() => {
				Pasteboard.general.@string = url;
				urlButton.title = url + "  ✓";
				onCopy?.Invoke();
			});

			learnButton.title = "Learn more".localized + "  ↗";

			card.PointerEntered += (_, _) => hover(true);
			card.PointerExited += (_, _) => hover(false);
			learnButton.addAction(() => ApplicationDaltalia.openDaltalia(new Uri("https://www.service.example/mcp")));
		}

		void hover(bool inside) {
			// Repeated events in the same state return here, so the animation is not restarted.
			if (inside == spread) return;
			spread = inside;
			ViewAnimation.animate(0.25, layoutTiles, null);
		}

		void layoutTiles() {
			// Each tile starts at the previous tile's trailing edge plus 4, or minus 8 when not
			// spread, so the 40-wide tiles overlap. In unscaled units, the icon ends at 60 and the
			// plus at 84, so the tiles start at 92, 136 and 180 when spread, or at 92, 124 and 156
			// when not.
			var left = plus.trailingEdge + s(8);
			foreach (var client in clients) {
				client.topLeft(left, pad, s(40), s(40));
				left = client.trailingEdge + (spread ? s(4) : -s(8));
			}
		}

		double pad        => s(20);
		double textWidth  => cardWidth - 2 * pad;
		double indent     => s(22);
		Pen stepPen       => new (FontDaltalia.regular(14 * S), Theme.textSubtle);
		Pen headlinePen   => new (FontDaltalia.book(26 * S), Theme.textTitle);

		double cardHeight
		{
			get {
				// Mirrors layoutSubviews: a 40 icon row, a 36 gap, the rounded headline height and
				// an 18 gap, then each step plus 12. After the first step, 26+6 covers the URL
				// button, which sits 6 into the 12 gap and is followed by another 12. The total is
				// then padded and gets the 8 gap, the 32-high Learn button and the bottom pad.
				var h = s(40) + s(36) + Math.Ceiling(headlinePen.size(headline.text ?? "", textWidth).Height) + s(18);
				for (int i = 0; i < steps.Length; i++) {
					h += Math.Ceiling(stepPen.size(steps[i].text ?? "", textWidth - indent).Height) + s(12);
					if (i == 0) h += s(26) + s(6);
				}
				return pad + h + s(8) + s(32) + pad;
			}
		}

		/// <summary>
		/// Note height, 20 above the caption, the 18-high caption, an 8 gap, the card, and a 32
		/// bottom margin.
		/// </summary>
		public double footerHeight => noteHeight + s(20) + s(18) + s(8) + cardHeight + s(32);

		public override void layoutSubviews() {
			// Centres the fixed-width card in whatever width this view is given.
			var x = (this.width - cardWidth) / 2;
			var head = noteHeight + s(20);

			note?.topLeft(0, 0, this.width, noteHeight);

			header.pen = new Pen(FontDaltalia.medium(13 * S), Theme.textSubtle);
			header.topLeft(x + pad, head, cardWidth - pad, s(18));
			card.topLeft(x, header.bottomEdge + s(8), cardWidth, cardHeight);

			card.cornerRadius = s(12);
			card.backgroundColor = Theme.backControl;
			card.borderColor = Theme.separator;
			card.borderWidth = s(0.5);

			daltalia.topLeft(pad, pad, s(40), s(40));
			daltalia.cornerRadius = s(10);
			plus.pen = new Pen(FontDaltalia.regular(16 * S), Theme.textSubtle, alignment: Alignment.center);
			plus.topLeft(daltalia.trailingEdge + s(8), pad, s(16), s(40));

			layoutTiles();

			foreach (var client in clients) {
				client.cornerRadius = s(10);
				client.backgroundColor = Theme.backMain;
				client.borderColor = Theme.separator;
				client.borderWidth = s(0.5);
			}
			// Only the second logo is tinted; it is the one loaded with withRenderingMode(true).
			logos[1].tintColor = Theme.textTitle;
			foreach (var logo in logos) logo.topLeft(s(10), s(10), s(20), s(20));

			code.pen = new Pen(FontDaltalia.regular(13 * S), Theme.textTitle, alignment: Alignment.center);
			code.topLeft(0, 0, s(40), s(40));

			headline.pen = headlinePen;
			headline.topLeft(pad, daltalia.bottomEdge + s(36), textWidth, Math.Ceiling(headline.textHeight(textWidth)));

			var y = headline.bottomEdge + s(18);
			for (int i = 0; i < steps.Length; i++) {
				numbers[i].pen = stepPen;
				numbers[i].topLeft(pad, y, indent, s(20));
				steps[i].pen = stepPen;
				steps[i].topLeft(pad + indent, y, textWidth - indent, Math.Ceiling(steps[i].textHeight(textWidth - indent)));
				y = steps[i].bottomEdge + s(12);
				if (i == 0) {
					urlButton.pen = new Pen(FontDaltalia.regular(14 * S), Theme.linkTint, alignment: Alignment.center);
					urlButton.fillColor = Theme.linkTint.alpha(0.16);
					urlButton.radius = s(6);
					// Title width plus 20 of padding, capped at the step text column so a long URL
					// cannot run past the card.
					var size = Math.Min(urlButton.pen.size(urlButton.title ?? "").Width + s(20), textWidth - indent);
					urlButton.topLeft(pad + indent, y - s(6), size, s(26));
					y = urlButton.bottomEdge + s(12);
				}
			}

			learnButton.pen = new Pen(FontDaltalia.regular(14 * S), Theme.backMain, alignment: Alignment.center);
			learnButton.fillColor = Theme.textTitle;
			learnButton.radius = s(16);
			// The button's top sits 8 below the last step's gap, which matches the s(8) in
			// cardHeight.
			learnButton.topLeft(pad, y + s(8), learnButton.pen.size(learnButton.title ?? "").Width + s(28), s(32));
		}
	}
}
