/*
 * Converts markdown-style message text into an AttributedString for display. `process` is the
 * entry point: when the style renders blocks and `containsBlockMarkdown` finds block syntax,
 * `processDocument` turns each line or group of lines into a block and `appendBlock` joins the
 * blocks with newlines; otherwise the whole text gets body attributes and only the inline passes.
 * The inline passes rewrite the string in place in a fixed order: code spans, bold, italic,
 * strikethrough, markdown links, then plain URLs. Code spans, code blocks and tables carry the
 * `codeSpanKey` mark, and the later passes skip any range holding it. `previewLine` caches
 * flattened one-line renderings in a static dictionary that is emptied once it holds 200 entries.
 */
#nullable enable
using Acheron;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Windows.UI;
using Windows.UI.Text;
using ParagraphStyle = Acheron.ParagraphStyle;

namespace IxvoTia;

public static class MessageTextProcessor
{
	/// <summary>
	/// Fonts and colors for one rendering. `rendersBlocks` gates block parsing and also the inline
	/// code, italic and strikethrough passes. A null `linkColor` makes links keep the color their
	/// run already has.
	/// </summary>
	public class Style
	{
		public readonly Color textColor;
		public readonly Color? linkColor;
		public readonly Font font;
		public readonly Font boldFont;
		public readonly bool rendersBlocks;

		public Style(Color textColor, Color? linkColor, Font font, Font boldFont, bool rendersBlocks)
		{
			this.textColor = textColor;
			this.linkColor = linkColor;
			this.font = font;
			this.boldFont = boldFont;
			this.rendersBlocks = rendersBlocks;
		}
	}

	public static Font bodyFont => FontDaltalia.regular(14.0 * Units.S);

	/// <summary>
	/// User messages get white text, no link color and inline-only rendering, which means bold and
	/// links only. The other variant uses theme colors and renders blocks; `plainText` uses that
	/// variant.
	/// </summary>
	public static Style style(bool forUser) {
		var font = MessageTextProcessor.bodyFont;
		var boldFont = FontDaltalia.medium(font.size);
		return forUser
			? new Style(textColor: ColorAcheron.white, linkColor: null, font: font, boldFont: boldFont, rendersBlocks: false)
			: new Style(textColor: Theme.textAssistant, linkColor: Theme.linkTint, font: font, boldFont: boldFont, rendersBlocks: true);
	}

	public static Windows.Foundation.Size bodyLabelSize(AttributedString attributed, double maxWidth) => attributed.size(maxWidth);

	/// <summary>
	/// An empty list returns the input instance itself; otherwise the work is done on `to.copy()`.
	/// A range with a negative start or an end past the text is skipped whole rather than clipped.
	/// The medium weight keeps each run's own font size, or the body size when the run has no font.
	/// </summary>
	public static AttributedString applyAnnotationStyling(AttributedString to, List<TextRange> ranges) {
		if (ranges.Count == 0)
			return to;

		var result = to.copy();
		foreach (var range in ranges) {
			if (range.location < 0 || range.end > result.length) continue;
			result.update(range.location, range.length, attributes => attributes with {
				font = FontDaltalia.medium((attributes.font ?? MessageTextProcessor.bodyFont).size),
				thickened = true,
			});
		}
		return result;
	}

	/// <summary>
	/// The lazy `.*?` makes "**a** and **b**" two matches instead of one match spanning both.
	/// </summary>
	private static readonly Regex boldRegex =
		new Regex(@"\*\*(.*?)\*\*", RegexOptions.Compiled);
	private static readonly Regex markdownLinkRegex =
		new Regex(@"\[([^\]]*)\]\(([^)]*)\)", RegexOptions.Compiled);
	/// <summary>
	/// Link targets ending in these extensions, compared in lower case, are left as literal text
	/// and never linked.
	/// </summary>
	private static readonly string[] mediaExts = { ".mp3", ".wav", ".m4a", ".aac", ".ogg", ".flac", ".mp4", ".mov", ".m4v" };
	private static readonly Regex inlineCodeRegex =
		new Regex(@"`([^`\n]+)`", RegexOptions.Compiled);
	/// <summary>
	/// The opening `*` must not follow a word character or `*` and must not precede a blank or `*`;
	/// the closing one mirrors this. So "a *b* c" becomes "a b c" with b italic, while "2*3*4" is
	/// left alone.
	/// </summary>
	private static readonly Regex italicAsteriskRegex =
		new Regex(@"(?<![\w*])\*(?![\s*])([^*\n]+?)(?<![\s*])\*(?![\w*])", RegexOptions.Compiled);
	private static readonly Regex italicUnderscoreRegex =
		new Regex(@"(?<![\w_])_(?![\s_])([^_\n]+?)(?<![\s_])_(?![\w_])", RegexOptions.Compiled);
	private static readonly Regex strikethroughRegex =
		new Regex(@"~~([^~\n]+)~~", RegexOptions.Compiled);
	/// <summary>
	/// A heading needs whitespace after 1 to 6 hashes, so "#tag" and a line of seven hashes are not
	/// headings.
	/// </summary>
	private static readonly Regex headingRegex =
		new Regex(@"^(#{1,6})\s+(.+)$", RegexOptions.Compiled);
	/// <summary>
	/// Also matched by `bulletListRegex`, which is why `processDocument` tries the task form first.
	/// </summary>
	private static readonly Regex taskListRegex =
		new Regex(@"^([ \t]*)[-*+]\s+\[([ xX])\]\s+(.+)$", RegexOptions.Compiled);
	private static readonly Regex bulletListRegex =
		new Regex(@"^([ \t]*)[-*+]\s+(.+)$", RegexOptions.Compiled);
	/// <summary>
	/// Accepts 1 to 3 digits followed by "." or ")"; `orderedLine` always writes the number back
	/// with ".".
	/// </summary>
	private static readonly Regex orderedListRegex =
		new Regex(@"^([ \t]*)(\d{1,3})[.)]\s+(.+)$", RegexOptions.Compiled);
	/// <summary>
	/// Allows up to three leading blanks before `&gt;`, plus one optional space after it.
	/// </summary>
	private static readonly Regex quoteLineRegex =
		new Regex(@"^[ \t]{0,3}>\s?(.*)$", RegexOptions.Compiled);
	/// <summary>
	/// Matches only a run of three or more of the same character, so "---" qualifies but "- - -"
	/// does not.
	/// </summary>
	private static readonly Regex horizontalRuleRegex =
		new Regex(@"^[ \t]*(?:-{3,}|\*{3,}|_{3,})[ \t]*$", RegexOptions.Compiled);

	/// <summary>
	/// Mark set on inline code, code blocks and tables; `containsCodeSpan` looks for it so emphasis
	/// and links leave those ranges untouched.
	/// </summary>
	public const string codeSpanKey = "markdownCodeSpan";

	/// <summary>
	/// Key is "size|color|text". There is no eviction order: reaching 200 entries clears everything
	/// before the new entry is added.
	/// </summary>
	private static readonly Dictionary<string, AttributedString> previewMemory = new();

	/// <summary>
	/// A repeated key returns the same AttributedString object, so that instance is shared by every
	/// caller asking for the same line.
	/// </summary>
	public static AttributedString previewLine(string text, double size, Color color) {
		var key = $"{size}|{color}|{text}";
		if (previewMemory.TryGetValue(key, out var cached))
			return cached;

		var rendered = renderPreviewLine(text, size, color);
		if (previewMemory.Count >= 200)
			previewMemory.Clear();
		previewMemory[key] = rendered;
		return rendered;
	}

	/// <summary>
	/// Block markup is parsed (`rendersBlocks` is true) and then flattened into one line. For
	/// example, "# Title\n- a" processes to "Title\n•\ta" and ends as "Title • a", all at the
	/// requested size.
	/// </summary>
	private static AttributedString renderPreviewLine(string text, double size, Color color) {
		var style = new Style(
			textColor: color,
			linkColor: null,
			font: FontDaltalia.regular(size),
			boldFont: FontDaltalia.medium(size),
			rendersBlocks: true);

		var result = process(text, style);
		result.replaceOccurrences('\n', ' ');
		result.replaceOccurrences('\t', ' ');
		// Heading, code and table fonts are reset to the preview size with their family kept;
		// paragraph styles and attachments are dropped.
		result.update(attributes => attributes with {
			font = attributes.font is { } font && font.size != size ? font.withSize(size) : attributes.font,
			paragraph = null,
			attachment = null,
		});
		// Deletes U+FFFC characters (checkbox and quote-bar images). The loop runs backwards so
		// each deletion leaves the indexes still to be visited unchanged.
		for (var i = result.length - 1; i >= 0; i--) {
			if (result.@string[i] == '￼')
				result.deleteCharacters(i, 1);
		}
		// Leading and trailing whitespace are trimmed one character at a time, which keeps the
		// attributes of the remaining runs.
		while (result.length > 0 && char.IsWhiteSpace(result.@string[0]))
			result.deleteCharacters(0, 1);
		while (result.length > 0 && char.IsWhiteSpace(result.@string[result.length - 1]))
			result.deleteCharacters(result.length - 1, 1);
		return result;
	}

	public static AttributedString textViewText(string text, Style style, Alignment alignment = Alignment.left) {
		var processed = process(text, style);
		// Runs that have no paragraph style get a fresh one that carries only the alignment.
		if (alignment != Alignment.left) {
			// Alignment applies to the whole text, i.e. to all paragraphs, never per range
			processed.update(attributes => attributes with {
				paragraph = (attributes.paragraph ?? new ParagraphStyle()) with { alignment = alignment },
			});
		}
		return processed;
	}

	/// <summary>
	/// Returns only the characters of the assistant-style rendering. Markers are gone, but list
	/// bullets, tab separators, rule characters and image placeholder characters stay in the text.
	/// </summary>
	public static string plainText(string text) => process(text, MessageTextProcessor.style(false)).@string.Trim();

	/// <summary>
	/// With `rendersBlocks` false, block syntax stays literal, so "- item" keeps its dash.
	/// </summary>
	public static AttributedString process(string text, Style style) {
		// Blocks (lists, tables, code fences, quotes…) are only meaningful in a multi-line
		// rendering context; single-line contexts (chat previews) stay purely inline.
		if (style.rendersBlocks && containsBlockMarkdown(text))
			return processDocument(text, style);

		var result = new AttributedString(text, bodyAttributes(style));
		applyInlineMarkdown(result, style, style.boldFont);
		return result;
	}

	/// <summary>
	/// The code-span pass runs first so that its mark protects code from the later passes. Links
	/// run last, on a string whose emphasis markers are already removed. `boldFont` is a parameter
	/// so that bold inside a heading keeps the heading size.
	/// </summary>
	private static void applyInlineMarkdown(AttributedString result, Style style, Font boldFont) {
		// Code spans first (most-specific); other emphasis won't apply inside them.
		if (style.rendersBlocks)
			processInlineCode(result, style);
		processBold(result, boldFont);
		if (style.rendersBlocks) {
			processItalic(result);
			processStrikethrough(result);
		}
		processMarkdownLinks(result, style.linkColor);
		processPlainURLs(result, style.linkColor);
	}

	/// <summary>
	/// A new instance is built on each call, so `with` copies made from it never affect other
	/// blocks.
	/// </summary>
	private static TextAttributes bodyAttributes(Style style) => new() {
		color = style.textColor,
		font = style.font,
		paragraph = new ParagraphStyle { lineSpacing = Units.s(2.0) },
	};

	private static Font monospaced(double size, bool semibold = false) =>
		new Font(new Microsoft.UI.Xaml.Media.FontFamily("Consolas"), size,
			semibold ? Microsoft.UI.Text.FontWeights.SemiBold : Microsoft.UI.Text.FontWeights.Normal);

	/// <summary>
	/// A cheap pre-check that mirrors the tests in `processDocument`; a single block line switches
	/// the whole text to document mode. A table counts only when a separator line comes directly
	/// after a pipe row, as in "| a | b |\n|---|---|". A blank line resets that state.
	/// </summary>
	private static bool containsBlockMarkdown(string text) {
		var pendingTableHeader = false;
		foreach (var rawLine in text.Split('\n')) {
			var trimmed = rawLine.Trim(' ', '\t');
			if (trimmed.Length == 0) {
				pendingTableHeader = false;
				continue;
			}
			if (trimmed.StartsWith("```", StringComparison.Ordinal))
				return true;
			if (trimmed.StartsWith('>'))
				return true;
			// The first-character tests filter lines cheaply before the regex is run.
			if (trimmed.StartsWith('#') && headingRegex.IsMatch(rawLine))
				return true;
			if ((trimmed[0] == '-' || trimmed[0] == '*' || trimmed[0] == '+' || trimmed[0] == '_')
				&& (horizontalRuleRegex.IsMatch(rawLine) || bulletListRegex.IsMatch(rawLine)))
				return true;
			if (char.IsDigit(trimmed[0]) && orderedListRegex.IsMatch(rawLine))
				return true;
			if (isTableSeparator(rawLine) && pendingTableHeader)
				return true;
			// Remembers whether this line is a pipe row, so the next line can complete a table
			// header.
			pendingTableHeader = isTableRow(rawLine);
		}
		return false;
	}

	/// <summary>
	/// Works through the text line by line. Fences and tables consume several lines and skip the
	/// shared `index++`. Every block ends with the newline added by `appendBlock`, and a blank
	/// source line adds one more, so a blank line between paragraphs yields two newlines. Check
	/// order matters: rule before bullet, and task before bullet.
	/// </summary>
	private static AttributedString processDocument(string text, Style style) {
		var lines = text.Split('\n');
		var result = new AttributedString();
		var index = 0;
		while (index < lines.Length) {
			var line = lines[index];
			var trimmed = line.Trim(' ', '\t');

			// Fenced code block
			if (trimmed.StartsWith("```", StringComparison.Ordinal)) {
				var collected = new List<string>();
				index++;
				while (index < lines.Length && !lines[index].Trim(' ', '\t').StartsWith("```", StringComparison.Ordinal))
					collected.Add(lines[index++]);
				// Skips the closing fence. With an unclosed fence, the block runs to the end of
				// the text, `index` moves past `lines.Length`, and the loop ends.
				index++; // Skip closing fence (or the end of the text).
				appendBlock(result, codeBlock(collected, style), style);
				continue;
			}

			// GFM table: a pipe row followed by a separator row
			if (isTableRow(line) && index + 1 < lines.Length && isTableSeparator(lines[index + 1])) {
				var rows = new List<string> { line };
				index += 2;
				while (index < lines.Length && isTableRow(lines[index])) {
					rows.Add(lines[index]);
					index++;
				}
				appendBlock(result, table(rows, style), style);
				continue;
			}

			index++;

			if (trimmed.Length == 0) {
				result.append("\n", bodyAttributes(style));
				continue;
			}

			if (horizontalRuleRegex.IsMatch(line)) {
				appendBlock(result, horizontalRule(style), style);
				continue;
			}

			var headingMatch = headingRegex.Match(line);
			if (headingMatch.Success) {
				appendBlock(result, heading(headingMatch.Groups[1].Length, headingMatch.Groups[2].Value, style), style);
				continue;
			}

			var taskMatch = taskListRegex.Match(line);
			if (taskMatch.Success) {
				appendBlock(result, taskLine(taskMatch.Groups[1].Value, taskMatch.Groups[2].Value.ToLowerInvariant() == "x",
					taskMatch.Groups[3].Value, style), style);
				continue;
			}

			var bulletMatch = bulletListRegex.Match(line);
			if (bulletMatch.Success) {
				appendBlock(result, bulletLine(bulletMatch.Groups[1].Value, bulletMatch.Groups[2].Value, style), style);
				continue;
			}

			var orderedMatch = orderedListRegex.Match(line);
			if (orderedMatch.Success) {
				appendBlock(result, orderedLine(orderedMatch.Groups[1].Value, orderedMatch.Groups[2].Value,
					orderedMatch.Groups[3].Value, style), style);
				continue;
			}

			// A bare ">" would also match `quoteLineRegex` and produce an empty bar line; it
			// becomes a plain blank line instead.
			if (trimmed == ">") { // Empty quote line: just an empty line.
				result.append("\n", bodyAttributes(style));
				continue;
			}

			if (trimmed.StartsWith('>')) {
				var quoteMatch = quoteLineRegex.Match(line);
				if (quoteMatch.Success) {
					// A nested quote (indented `>`) drops the left bar and is just set deeper and dimmer.
					var nested = line.StartsWith(' ') || line.StartsWith('\t');
					appendBlock(result, nested ? indentedQuoteLine(quoteMatch.Groups[1].Value, style)
						: quoteLine(quoteMatch.Groups[1].Value, style), style);
					continue;
				}
			}

			// Fallback for plain paragraphs, including `>` lines that `quoteLineRegex` rejects,
			// such as those indented four or more blanks.
			appendBlock(result, inlineProcessed(line, bodyAttributes(style), style, style.boldFont), style);
		}
		// Capped by an implicit newline per block, so trim the trailing silence.
		while (result.length > 0 && result.@string.EndsWith('\n'))
			result.deleteCharacters(result.length - 1, 1);
		return result;
	}

	/// Appends a processed block followed by a paragraph-spacing newline.
	private static void appendBlock(AttributedString result, AttributedString block, Style style) {
		result.append(block);
		var trailing = new TextAttributes {
			font = style.font,
			color = style.textColor,
		};
		// Keep the block's paragraph style (e.g. for its indent), but as a spacer, not for lines.
		if (block.length > 0) {
			// The separator newline takes the paragraph style and font of the block's last
			// character, so its spacing and indent apply to the line break. An empty block, such
			// as a table with no columns, gets body font and color with no paragraph style.
			var last = block.attributes(block.length - 1);
			trailing = trailing with { paragraph = last.paragraph, font = last.font ?? style.font };
		}
		result.append("\n", trailing);
	}

	/// Same pipeline as `process`, seeded with known paragraph-level attributes (font, color,
	/// paragraph, …) — for block construction.
	private static AttributedString inlineProcessed(string text, TextAttributes attributes, Style style, Font boldFont) {
		var result = new AttributedString(text, attributes);
		applyInlineMarkdown(result, style, boldFont);
		return result;
	}

	/// <summary>
	/// Levels 1, 2 and 3 grow the body size by 5, 3 and 1 units, and levels 4 to 6 keep the body
	/// size in medium weight. For example, a 14-unit body gives a 19-unit level-1 heading. Levels 1
	/// and 2 get 10 units of space before them, and the rest get 8.
	/// </summary>
	private static AttributedString heading(int level, string text, Style style) {
		double grow;
		switch (level) {
		case 1:
			grow = 5;
			break;
		case 2:
			grow = 3;
			break;
		case 3:
			grow = 1;
			break;
		default:
			grow = 0;
			break;
		}
		var font = FontDaltalia.medium(style.font.size + grow * Units.S);
		var attributes = bodyAttributes(style) with {
			font = font,
			paragraph = new ParagraphStyle {
				lineSpacing = Units.s(3.0),
				paragraphSpacingBefore = Units.s(level <= 2 ? 10 : 8),
				paragraphSpacing = Units.s(3.0),
			},
		};
		return inlineProcessed(text, attributes, style, font);
	}

	/// Nesting level from the raw indent (1 level per 2 spaces or 1 tab, capped at 3 levels).
	private static int indentLevel(string whitespace) {
		var spaces = whitespace.Count(c => c != '\t');
		return Math.Min((whitespace.Length - spaces) + spaces / 2, 3);
	}

	/// <summary>
	/// The marker sits at `indent` on the first line. The tab stop and wrapped lines sit at `indent
	/// + hangWidth`, so the text lines up after the marker. At level 2 with a bullet, the indent is
	/// 2×Units.s(18) and the text starts Units.s(20) further in.
	/// </summary>
	private static ParagraphStyle listParagraphStyle(int indentLevel, double hangWidth) {
		var indent = indentLevel * Units.s(18.0);
		return new ParagraphStyle {
			lineSpacing = Units.s(2.0),
			paragraphSpacing = Units.s(3.0),
			firstLineHeadIndent = indent,
			headIndent = indent + hangWidth,
			tabStop = indent + hangWidth,
		};
	}

	private static AttributedString bulletLine(string indent, string content, Style style) {
		var attributes = bodyAttributes(style) with { paragraph = listParagraphStyle(indentLevel(indent), Units.s(20.0)) };
		var result = new AttributedString("•\t", attributes);
		result.append(inlineProcessed(content, attributes, style, style.boldFont));
		return result;
	}

	/// <summary>
	/// The number is kept as written, so "1. 1. 1." is not renumbered. The wider hang leaves room
	/// for three digits.
	/// </summary>
	private static AttributedString orderedLine(string indent, string number, string content, Style style) {
		var attributes = bodyAttributes(style) with { paragraph = listParagraphStyle(indentLevel(indent), Units.s(26.0)) };
		var result = new AttributedString($"{number}.\t", attributes);
		result.append(inlineProcessed(content, attributes, style, style.boldFont));
		return result;
	}

	/// GFM task-list item, rendered as a checkbox symbol image or box glyphs as fallback.
	private static AttributedString taskLine(string indent, bool @checked, string content, Style style) {
		var attributes = bodyAttributes(style) with { paragraph = listParagraphStyle(indentLevel(indent), Units.s(26.0)) };
		var result = new AttributedString();
		var size = style.font.size;
		var tint = @checked ? Theme.checkmarkTint : ColorAcheron.alpha(style.textColor, 0.4);
		if (ImageDaltalia.daltalia(@checked ? "checkmark.square.fill" : "square") is { } box) {
			result.append("￼", attributes with {
				attachment = new TextAttachment(box, new Windows.Foundation.Size(size, size), (style.font.size * 0.7 - size) / 2.0, tint),
			});
		} else {
			result.append(@checked ? "☑" : "☐", attributes);
		}
		result.append("\t", attributes);
		var body = inlineProcessed(content, attributes, style, style.boldFont);
		if (@checked) {
			body.update(run => run with {
				strikethrough = true,
				color = ColorAcheron.alpha(style.textColor, 0.55),
			});
		}
		result.append(body);
		return result;
	}

	/// <summary>
	/// The bar height comes from measuring "Ag" in the body font, and the bar is lowered by 0.22 of
	/// the font size. The hang width is the bar width plus 8 units, so wrapped lines align with the
	/// text after the tab. Each quote line draws its own bar.
	/// </summary>
	private static AttributedString quoteLine(string content, Style style) {
		// Left bar, drawn as an image (U+FFFC): as high as the quote text.
		var barW = Units.s(3.0);
		var measured = new Pen(font: style.font).size("Ag");
		var barH = measured.Height;
		var barColor = ColorAcheron.alpha(style.linkColor ?? style.textColor, 0.6);
		var bar = ImageRenderer.render(new Windows.Foundation.Size(barW, barH), context => {
			context.fill(new Windows.Foundation.Rect(0, 0, barW, barH), barColor, barW / 2.0);
		});
		var attributes = bodyAttributes(style) with {
			paragraph = listParagraphStyle(0, barW + Units.s(8.0)),
			color = ColorAcheron.alpha(style.textColor, 0.75),
		};
		// The bar: a single U+FFFC with image + size on the attributes
		var result = new AttributedString("￼", attributes with {
			attachment = new TextAttachment(bar, new Windows.Foundation.Size(barW, barH), -style.font.size * 0.22),
		});
		result.append("\t", attributes);
		result.append(inlineProcessed(content, attributes, style, style.boldFont));
		return result;
	}

	/// <summary>
	/// Has no bar; a fixed 14-unit indent and dimmed text mark the deeper level.
	/// </summary>
	private static AttributedString indentedQuoteLine(string content, Style style) {
		var attributes = bodyAttributes(style) with {
			paragraph = new ParagraphStyle {
				lineSpacing = Units.s(2.0),
				paragraphSpacing = Units.s(2.0),
				firstLineHeadIndent = Units.s(14.0),
				headIndent = Units.s(14.0),
			},
			color = ColorAcheron.alpha(style.textColor, 0.75),
		};
		return inlineProcessed(content, attributes, style, style.boldFont);
	}

	/// Code block: monospaced, on a faint background.
	private static AttributedString codeBlock(List<string> codeLines, Style style) {
		var code = string.Join("\n", codeLines);
		return new AttributedString(code.Length == 0 ? " " : code, new TextAttributes {
			font = monospaced(Math.Max(11.0 * Units.S, style.font.size - 3.0 * Units.S)),
			color = style.textColor,
			paragraph = new ParagraphStyle {
				lineSpacing = Units.s(3.0),
			},
			background = ColorAcheron.alpha(style.textColor, 0.07),
			mark = codeSpanKey,
		});
	}

	private static AttributedString horizontalRule(Style style) {
		var lineAttributes = new TextAttributes {
			font = FontDaltalia.regular(Math.Max(10.0 * Units.S, style.font.size - 5.0 * Units.S)),
			color = ColorAcheron.alpha(style.textColor, 0.25),
			paragraph = new ParagraphStyle {
				paragraphSpacingBefore = Units.s(6.0),
				paragraphSpacing = Units.s(6.0),
			},
		};
		// Always 18 characters, whatever the available width.
		return new AttributedString(new string('─', 18), lineAttributes);
	}

	private static bool isTableRow(string line) {
		var trimmed = line.Trim(' ', '\t');
		// The row must start with a pipe and contain more than that one pipe.
		return trimmed.StartsWith('|') && trimmed.Length > 1;
	}

	private static bool isTableSeparator(string line) {
		var trimmed = line.Trim(' ', '\t');
		// The line needs at least one `-` and one `|` and nothing but blanks, `-`, `:` and `|`.
		// "|---|:--:|" qualifies; "---" does not, so horizontal rules are not taken for
		// separators.
		if (!trimmed.Contains('-') || !trimmed.Contains('|'))
			return false;
		return trimmed.All(c => c == ' ' || c == '-' || c == ':' || c == '|');
	}

	/// <summary>
	/// Strips one outer pipe on each side, then splits and trims, so "| a | **b** |" gives ["a",
	/// "b"]. Bold markers are removed because cells are shown in monospace.
	/// </summary>
	private static List<string> tableCells(string line) {
		var content = line.Trim(' ', '\t');
		if (content.StartsWith('|'))
			content = content.Substring(1);
		if (content.EndsWith('|'))
			content = content.Substring(0, content.Length - 1);
		return content.Split('|').Select(cell => cell.Trim(' ', '\t').Replace("**", "")).ToList();
	}

	/// Aligned table: bold markers are stripped (cells are monospaced), columns
	/// padded to their content width (at most 16).
	private static AttributedString table(List<string> rawRows, Style style) {
		var rows = rawRows.Select(tableCells).ToList();
		var columnCount = rows.Count == 0 ? 0 : rows.Max(row => row.Count);
		if (columnCount == 0)
			return new AttributedString();

		var widths = new int[columnCount];
		foreach (var row in rows)
			for (var i = 0; i < row.Count; i++)
				widths[i] = Math.Max(widths[i], Math.Min(row[i].Length, 16));

		string PadRow(List<string> row) {
			return string.Join("  ", Enumerable.Range(0, columnCount).Select(c => {
				var cell = c < row.Count ? row[c] : "";
				if (cell.Length > widths[c])
					cell = cell.Substring(0, Math.Max(0, widths[c] - 1)) + "…";
				return cell + new string(' ', Math.Max(0, widths[c] - cell.Length));
			}));
		}

		var size = Math.Max(10.0 * Units.S, style.font.size - 4.0 * Units.S);
		var rowAttributes = new TextAttributes {
			color = style.textColor,
			paragraph = new ParagraphStyle {
				lineSpacing = Units.s(3.0),
			},
			mark = codeSpanKey,
		};
		// Column widths plus two blanks per gap; widths [3, 5] give a rule 10 characters long.
		var totalWidth = widths.Sum() + 2 * Math.Max(0, columnCount - 1);
		var result = new AttributedString();
		result.append(PadRow(rows[0]) + "\n", rowAttributes with { font = monospaced(size, semibold: true) });
		result.append(new string('─', totalWidth) + "\n", rowAttributes with {
			font = monospaced(size),
			color = ColorAcheron.alpha(style.textColor, 0.35),
		});
		result.append(string.Join("\n", rows.Skip(1).Select(PadRow)), rowAttributes with { font = monospaced(size) });
		return result;
	}

	/// <summary>
	/// A zero or negative length, or a range running past the end, gives false.
	/// </summary>
	private static bool containsCodeSpan(AttributedString attributed, int location, int length) {
		if (length <= 0 || location + length > attributed.length) return false;
		return attributed.runs(location, length).Any(run => run.Item3.mark == codeSpanKey);
	}

	/// <summary>
	/// The font is 2 units below the body size, with a floor of 11 units. A span cannot cross a
	/// newline or contain a backtick.
	/// </summary>
	private static void processInlineCode(AttributedString attributed, Style style) {
		var font = monospaced(Math.Max(11.0 * Units.S, style.font.size - 2.0 * Units.S));
		// Matches are taken once from the current string and applied from last to first, so
		// removing backticks never shifts a match still waiting to be applied.
		foreach (Match match in inlineCodeRegex.Matches(attributed.@string).Reverse()) {
			var code = match.Groups[1].Value;
			attributed.replaceCharacters(match.Index, match.Length, code);
			attributed.update(match.Index, code.Length, attributes => attributes with {
				font = font,
				background = ColorAcheron.alpha(style.textColor, 0.08),
				mark = codeSpanKey,
			});
		}
	}

	/// <summary>
	/// The asterisk pass finishes before the underscore pass searches the updated string. Family,
	/// size and weight are kept, so bold text can also be italic; runs with no font stay unset.
	/// </summary>
	private static void processItalic(AttributedString attributed) {
		foreach (var regex in new[] { italicAsteriskRegex, italicUnderscoreRegex })
			foreach (Match match in regex.Matches(attributed.@string).Reverse()) {
				if (containsCodeSpan(attributed, match.Index, match.Length)) continue;
				var inner = match.Groups[1].Value;
				attributed.replaceCharacters(match.Index, match.Length, inner);
				attributed.update(match.Index, inner.Length, attributes => attributes with {
					font = attributes.font is { } font
						? new Font(font.family, font.size, font.weight, Windows.UI.Text.FontStyle.Italic)
						: null,
				});
			}
	}

	private static void processStrikethrough(AttributedString attributed) {
		foreach (Match match in strikethroughRegex.Matches(attributed.@string).Reverse()) {
			if (containsCodeSpan(attributed, match.Index, match.Length)) continue;
			var inner = match.Groups[1].Value;
			attributed.replaceCharacters(match.Index, match.Length, inner);
			attributed.update(match.Index, inner.Length, attributes => attributes with {
				strikethrough = true,
			});
		}
	}

	/// <summary>
	/// Replaces the run's whole font with `boldFont`, including any italic or monospaced font set
	/// earlier.
	/// </summary>
	private static void processBold(AttributedString attributed, Font boldFont) {
		foreach (Match match in boldRegex.Matches(attributed.@string).Reverse()) {
			if (containsCodeSpan(attributed, match.Index, match.Length)) continue;
			var inner = match.Groups[1].Value;
			attributed.replaceCharacters(match.Index, match.Length, inner);
			attributed.update(match.Index, inner.Length, attributes => attributes with {
				font = boldFont,
			});
		}
	}

	// Earlier processed text shifts indexes, which is why we iterate backwards.

	private static void link(AttributedString attributed, int location, int length, string rawLink, Color? linkColor) {
		if (!Uri.TryCreate(rawLink.ToLowerInvariant().StartsWith("www.", StringComparison.Ordinal) ? "https://" + rawLink : rawLink, UriKind.Absolute, out var url))
			return;
		attributed.update(location, length, attributes => attributes with {
			link = url,
			underline = true,
			color = linkColor ?? attributes.color,
		});
	}

	/// <summary>
	/// Tabs and Unicode space separators count; newlines do not, so the placeholder scan below can
	/// cross them.
	/// </summary>
	private static bool isSpace(char c) => c == '\t' || char.GetUnicodeCategory(c) == UnicodeCategory.SpaceSeparator;

	/// <summary>
	/// Media targets and image syntax "![..](..)" are left as literal text. "[]()" is removed,
	/// "[text]()" becomes plain text, and "[](url)" shows the URL itself as the link text.
	/// </summary>
	private static void processMarkdownLinks(AttributedString attributed, Color? linkColor) {
		foreach (Match match in markdownLinkRegex.Matches(attributed.@string).Reverse()) {
			if (containsCodeSpan(attributed, match.Index, match.Length)) continue;
			var linkText = match.Groups[1].Value;
			var rawUrl = match.Groups[2].Value;
			var urlLower = rawUrl.ToLowerInvariant();
			if (mediaExts.Any(ext => urlLower.EndsWith(ext, StringComparison.Ordinal))) continue; // media tag
			var stringBefore = attributed.@string;
			if (match.Index > 0 && stringBefore[match.Index - 1] == '!') continue; // image markdown
			if (linkText.Length == 0 && rawUrl.Length == 0) {
				// "[]()": empty placeholder — cut it off together with adjacent punctuation,
				// bounded by letters, digits or blanks
				var start = match.Index;
				var end = match.Index + match.Length;
				// `floor` is the end of the nearest earlier link match, so the backward scan never
				// cuts into another link.
				var floor = markdownLinkRegex.Matches(stringBefore).Where(m => m.Index + m.Length <= match.Index)
					.Select(m => m.Index + m.Length).DefaultIfEmpty(0).Max();
				// Example: "Done.[]()!" scans back over "." and forward over "!", then removes
				// ".[]()!", leaving "Done".
				while (start > floor && !char.IsLetterOrDigit(stringBefore[start - 1])) {
					if (isSpace(stringBefore[start - 1])) break;
					start--;
				}
				while (end < stringBefore.Length && !char.IsLetterOrDigit(stringBefore[end])) {
					if (isSpace(stringBefore[end])) break;
					end++;
				}
				attributed.replaceCharacters(start, end - start, "");
				continue;
			}
			if (rawUrl.Length == 0) {
				// "[text]()": empty target — keep only the text, without link.
				attributed.replaceCharacters(match.Index, match.Length, linkText);
				continue;
			}
			var display = linkText.Length == 0 ? rawUrl : linkText;
			attributed.replaceCharacters(match.Index, match.Length, display);
			link(attributed, match.Index, display.Length, rawUrl, linkColor);
		}
	}

	private static void processPlainURLs(AttributedString attributed, Color? linkColor) {
		// Ranges from `Message.detectedLinks` are applied from last to first. Ranges inside code
		// spans, and matches ending in a media extension, are skipped.
		foreach (var (range, match) in Enumerable.Reverse(Message.detectedLinks(attributed.@string))) {
			if (containsCodeSpan(attributed, range.location, range.length)) continue;
			{
				var lower = match.ToLowerInvariant();
				if (mediaExts.Any(ext => lower.EndsWith(ext, StringComparison.Ordinal))) continue;
			}
			link(attributed, range.location, range.length, match, linkColor);
		}
	}
}
