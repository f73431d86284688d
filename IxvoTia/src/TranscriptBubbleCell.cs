/*
 * Builds the styled text of a transcript row and animates it word by word. transcriptText lays out
 * plain or translated text, and scheduleTranscriptWordReveals keeps a start time per word across
 * reparses of the transcript. On each call, applyTranscriptWordReveal turns those starts into
 * per-word alpha. TranscriptBubbleCell hosts that text beside an avatar and a right-aligned time.
 * Its rowHeight measures the same attributed text at the same label width that layoutSubviews
 * uses, so the measured height and the laid-out label agree.
 */
using Acheron;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Windows.Foundation;
using static IxvoTia.Theme;

namespace IxvoTia;

public static class TranscriptFunctions
{
	public static AttributedString transcriptText(TranscriptLine line, Windows.UI.Color primaryColor, Windows.UI.Color? secondaryColor = null)
	{
		var secondary = secondaryColor ?? textTimestamp;
		var text = new AttributedString();
		var primary = new TextAttributes { font = FontDaltalia.regular(18 * Units.S), color = primaryColor };
		var translated = new TextAttributes { font = FontDaltalia.regular(15 * Units.S), color = secondary };
		var label = new TextAttributes { font = FontDaltalia.medium(12 * Units.S), color = secondary };

		// A translated row leads with the translation in the large primary style, then an
		// 'Original' header, then the source text smaller in the secondary color; sourceLanguage
		// is trimmed before the name lookup, and a blank one drops the language name from the
		// header.
		if (line.translatedText is { } translatedText && line.hasTranslation)
		{
			text.append(translatedText, primary);
			var originalLabel = "Original".localized;
			var language = line.sourceLanguage?.Trim() ?? "";
			var languageName = language.Length == 0 ? null : Daltalia.localizedLanguageName(language);
			text.append(languageName is not null
				? $"\n\n{originalLabel} · {languageName}\n"
				: $"\n\n{originalLabel}\n", label);
			text.append(line.text, translated);
			return text;
		}

		text.append(line.text, primary);
		return text;
	}

	private static readonly System.Text.RegularExpressions.Regex wordRegex =
		new(@"\S+", System.Text.RegularExpressions.RegexOptions.Compiled);

	/// <summary>
	/// Splits on runs of non-whitespace, like the whitespace Split in
	/// scheduleTranscriptWordReveals, so word index n refers to the same word in both.
	/// </summary>
	public static List<(int Position, int Length)> transcriptWordRanges(string text)
		=> wordRegex.Matches(text).Select(match => (match.Index, match.Length)).ToList();

	/** Colors each word from its start time until the reveal duration completes. */
	public static void applyTranscriptWordReveal(
		AttributedLabel label,
		List<double> starts,
		double duration,
		double now,
		TranscriptLine line,
		Windows.UI.Color color)
	{
		// Translated rows are skipped because their attributed text starts with the translation,
		// so offsets taken from line.text would not point at the right words.
		if (line.hasTranslation || label.attributedText is not { } attributed) return;
		var result = attributed.copy();
		var ranges = transcriptWordRanges(line.text);
		for (var index = 0; index < ranges.Count; index++)
		{
			var range = ranges[index];
			// Stops at the first word with no start time or whose range runs past the text,
			// leaving the remaining words as they are.
			if (index >= starts.Count || range.Position + range.Length > result.length) break;
			var progress = (now - starts[index]) / duration;
			// Before its start a word gets alpha 0, and after start plus duration it gets alpha 1;
			// e.g. with duration 0.3, a word started 0.15 s ago gets alpha 0.5. Alpha is applied
			// to the passed base color rather than the existing one, so repeated calls do not
			// compound.
			var clamped = Math.Clamp(progress, 0, 1);
			result.update(
				range.Position,
				range.Length,
				attributes => attributes with { color = ColorAcheron.alpha(color, clamped) });
		}

		label.attributedText = result;
	}

	/**
	 * Reconciles the per-row word reveal state with a fresh parse. A row
	 * whose text only gained trailing words between reconciliations keeps
	 * its earlier words' starts, so only the new words animate, staggered
	 * by `stagger` seconds per word. Translated rows drop their reveal
	 * state. Mutates the per-row state in place.
	 */
	public static void scheduleTranscriptWordReveals(
		List<TranscriptLine> newLines,
		int oldCount,
		Dictionary<int, string> lineTexts,
		Dictionary<int, List<double>> wordRevealStarts,
		double stagger)
	{
		var now = DisplayLink.timestamp;
		var texts = new Dictionary<int, string>();
		for (var row = 0; row < newLines.Count; row++)
		{
			var line = newLines[row];
			if (line.isAnnouncement) continue;
			texts[row] = line.text;
			// Only an existing, untranslated row whose text changed since the last pass is
			// rescheduled; other untranslated rows keep whatever starts they already have, which
			// for a new row is none.
			if (row < oldCount && !line.hasTranslation && lineTexts.GetValueOrDefault(row) is { } previousText && previousText != line.text)
			{
				// The row was rewritten in place: reveal only the words
				// added since the last reconciliation of this row.
				var oldWords = previousText.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries);
				var newWords = line.text.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries);
				var prefix = 0;
				while (prefix < oldWords.Length && prefix < newWords.Length && oldWords[prefix] == newWords[prefix]) prefix++;
				if (newWords.Length > prefix)
				{
					var previous = wordRevealStarts.GetValueOrDefault(row) ?? new List<double>();
					var starts = new List<double>();
					for (var word = 0; word < newWords.Length; word++)
					{
						// E.g. old 'hello there' and new 'hello there my friend' share a prefix of
						// 2, so those words keep their earlier starts (0 if none were recorded)
						// and the others start at now and now + stagger. If no word follows the
						// prefix, as when the text shrank, the stored starts stay as they were.
						starts.Add(word < prefix
							? (word < previous.Count ? previous[word] : 0)
							: now + (word - prefix) * stagger);
					}

					wordRevealStarts[row] = starts;
				}
			}
			else if (!line.hasTranslation)
			{
				continue;
			}
			else
			{
				// Translated rows lose their reveal state, since applyTranscriptWordReveal ignores
				// them.
				wordRevealStarts.Remove(row);
			}
		}

		// lineTexts is replaced wholesale, so announcement rows and rows past the new count drop
		// out and are compared afresh next time.
		lineTexts.Clear();
		foreach (var (row, text) in texts)
		{
			lineTexts[row] = text;
		}

		// Starts are removed for rows that are now announcements or no longer exist; ToList copies
		// the keys first so the dictionary can be changed during the loop.
		foreach (var row in wordRevealStarts.Keys.Where(row => !texts.ContainsKey(row)).ToList())
		{
			wordRevealStarts.Remove(row);
		}
	}
}

public class TranscriptBubbleCell : AEView
{
	public readonly ImageView mitraAvatarView = new(null!) { contentMode = ImageView.ContentMode.scaleAspectFill };
	public readonly CombinedAvatarView combinedAvatarView = new(null, true);
	public readonly AttributedLabel label = new() { numberOfLines = 0 };
	public readonly Label timeLabel = new(null!, null!);

	// Whether the row belongs to the user; other rows show the app icon
	// again when it changes.
	private bool isUserMessage;
	private readonly Scope scope = new();

	public TranscriptBubbleCell()
	{
		this.addSubview(this.label);
		this.addSubview(this.timeLabel);
		this.addSubview(this.combinedAvatarView);
		this.addSubview(this.mitraAvatarView);
		NotificationCenter.publisher("IxvoTiaIconDidChange").sink(scope, this, (cell, _) =>
			cell.onAppIconChanged());
	}

	private void onAppIconChanged()
	{
		if (!this.isUserMessage) this.mitraAvatarView.image = Daltalia.appIconImage;
	}

	public void load(CallDelegate call, TranscriptLine line, bool dimmed = false)
	{
		this.isUserMessage = line.isUser;
		this.label.attributedText = TranscriptFunctions.transcriptText(line, textColor(line));
		this.label.alpha = dimmed ? 0.45 : 1;
		this.timeLabel.text = line.time?.transcriptTime ?? "";
		if (line.isUser)
		{
			this.mitraAvatarView.isHidden = true;
			this.combinedAvatarView.isHidden = false;
			// User avatars prefer the line's own phone number, then its active participants, and
			// fall back to the call.
			if (line.phoneNumber is not null) this.combinedAvatarView.load(new string[] { line.phoneNumber });
			else if (line.activeParticipants.Count > 0) this.combinedAvatarView.load(line.activeParticipants);
			else this.combinedAvatarView.load(call);
		}
		else
		{
			this.mitraAvatarView.isHidden = false;
			this.combinedAvatarView.isHidden = true;
			// Non-user rows show the line's assistant, with the call's assistant as fallback, or
			// the app icon when no assistant is found.
			this.mitraAvatarView.image = line.assistant(call.assistantId) is { } assistant
				? AssistantAvatar.image(assistant.avatar, assistant.name, Units.s(24))
				: Daltalia.appIconImage;
		}
		this.setNeedsLayout();
	}

	public void applyWordReveal(List<double> starts, double duration, double now, TranscriptLine line)
	{
		TranscriptFunctions.applyTranscriptWordReveal(
			this.label,
			starts,
			duration,
			now,
			line,
			textColor(line)
		);
	}

	public void setSelected(bool selected)
	{
		this.backgroundColor = selected ? ColorMitra.mitraAccent : ColorAcheron.clear;
	}

	public override void layoutSubviews()
	{
		this.cornerRadius = Units.s(12);
		this.timeLabel.pen = new Pen(FontDaltalia.regular(11 * Units.S), textTimestamp, Alignment.right);

		var avatarSize = Units.s(24);
		this.mitraAvatarView.topLeft(Units.s(4), Units.s(4), avatarSize, avatarSize);
		this.mitraAvatarView.cornerRadius = avatarSize / 2;
		this.combinedAvatarView.topLeft(Units.s(4), Units.s(4), avatarSize, avatarSize);

		// Uses the same labelWidth helper as rowHeight, so the laid-out label matches the measured
		// height.
		var labelSize = this.label.sizeThatFits(labelWidth(this.width));
		this.label.topLeft(Units.s(4) + avatarSize + Units.s(8), Units.s(4), labelSize.Width, labelSize.Height);

		var timeSize = this.timeLabel.pen!.size(this.timeLabel.text ?? "");
		this.timeLabel.bottomRight(Units.s(-4), Units.s(-11), timeSize.Width, timeSize.Height);
	}

	private static Windows.UI.Color textColor(TranscriptLine line)
	{
		return line.isUser ? textBold : ColorMitra.mitraLavender;
	}

	private static double labelWidth(double width)
	{
		var avatarSize = Units.s(24);
		return width - avatarSize - Units.s(16);
	}

	public static double rowHeight(TranscriptLine line, double width)
	{
		return TranscriptFunctions.transcriptText(line, textColor(line)).size(labelWidth(width), 0).Height + Units.s(32);
	}
}
