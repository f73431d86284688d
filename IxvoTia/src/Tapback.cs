/*
 * Models a message reaction as either one of six named classic reactions or a single arbitrary
 * emoji, both carried in rawValue. emoji and label map the classic names and otherwise fall back
 * to rawValue. from validates stored raw values, fromEmoji folds emoji back onto classic cases,
 * and remember keeps a short recent list in UserDefaults. TapbackBadge shows a message's reaction
 * and uses a static per-message record of what it last displayed to decide whether to animate.
 * TapbackStrip is a view that reports a fixed measured width.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Windows.Foundation;

namespace IxvoTia;

public readonly record struct Tapback
{
    public string rawValue { get; }

    private Tapback(string rawValue)
    {
        this.rawValue = rawValue;
    }

    public static readonly Tapback love = new("love");
    public static readonly Tapback like = new("like");
    public static readonly Tapback dislike = new("dislike");
    public static readonly Tapback laugh = new("laugh");
    public static readonly Tapback emphasize = new("emphasize");
    public static readonly Tapback question = new("question");

    public static readonly IReadOnlyList<Tapback> allCases = new[] { love, like, dislike, laugh, emphasize, question };
    public static readonly IReadOnlyList<string> quick = new[] { "🔥", "🙏", "😍", "🥹", "😮", "😢", "🎉", "💯", "👏", "🤔", "👀", "😭" };

    /// <summary>
    /// Accepts a classic name or a single emoji; anything else, including null, gives null.
    /// </summary>
    public static Tapback? from(string? rawValue)
    {
        if (rawValue is null) return null;
        if (allCases.Any(t => t.rawValue == rawValue) || isEmoji(rawValue)) return new Tapback(rawValue);
        return null;
    }

    /// <summary>
    /// Compares with the U+FE0F variation selector stripped, so a heart without it still maps to
    /// love; unmatched emoji become custom tapbacks.
    /// </summary>
    public static Tapback fromEmoji(string emoji)
    {
        foreach (var tapback in allCases)
            if (bare(tapback.emoji) == bare(emoji)) return tapback;
        return new Tapback(emoji);
    }

    public string emoji => rawValue switch
    {
        "love" => "❤️",
        "like" => "👍",
        "dislike" => "👎",
        "laugh" => "😂",
        "emphasize" => "‼️",
        "question" => "❓",
        _ => rawValue,
    };

    public string label => rawValue switch
    {
        "love" => "Love".localized,
        "like" => "Like".localized,
        "dislike" => "Dislike".localized,
        "laugh" => "Haha".localized,
        "emphasize" => "Emphasize".localized,
        "question" => "Question".localized,
        _ => rawValue,
    };

    /// <summary>
    /// Record struct equality compares rawValue, so any value built from a classic name counts as
    /// classic.
    /// </summary>
    public bool isClassic => allCases.Contains(this);

    /// <summary>
    /// Requires exactly one grapheme cluster. It is accepted if its first code point is an
    /// OtherSymbol or a regional indicator letter, or if the cluster carries the U+FE0F variation
    /// selector or the combining keycap mark.
    /// </summary>
    public static bool isEmoji(string? text)
    {
        if (string.IsNullOrEmpty(text)) return false;
        if (new System.Globalization.StringInfo(text).LengthInTextElements != 1) return false;
        var rune = System.Text.Rune.GetRuneAt(text, 0);
        if (System.Text.Rune.GetUnicodeCategory(rune) == System.Globalization.UnicodeCategory.OtherSymbol) return true;
        var code = rune.Value;
        if (code >= 0x1F1E6 && code <= 0x1F1FF) return true;
        return text.Contains('\uFE0F') || text.Contains('⃣');
    }

    static string bare(string emoji) => emoji.Replace("\uFE0F", "");

    const string recentKey = "recentTapbacks";
    /// <summary>
    /// Most recent first, at most 8 entries.
    /// </summary>
    public static List<string> recent => (UserDefaults.standard.stringArray(recentKey) ?? new()).Take(8).ToList();
    public static void remember(Tapback tapback)
    {
        // Only custom emoji enter the recent list. The new one moves to the front, its duplicate
        // is dropped and the list is cut to 8.
        if (tapback.isClassic) return;
        var raw = tapback.rawValue;
        UserDefaults.standard.@set(new[] { raw }.Concat(recent.Where(e => e != raw)).Take(8).ToList(), recentKey);
    }
}

public class TapbackBadge : AEView
{
    /// <summary>
    /// Last raw value shown per message id, with an empty string meaning no reaction. It is shared
    /// by all badges, so a reused badge can tell whether this message's reaction changed.
    /// </summary>
    static readonly Dictionary<long, string> shown = new();

    readonly Label emojiLabel;
    Tween? motion;
    Tapback? current;

    public TapbackBadge()
    {
        emojiLabel = new Label(null, null) { IsHitTestVisible = false };
        backgroundColor = Theme.backAssistant;
        borderColor = Theme.separator;
        addSubview(emojiLabel);
        isHidden = true;
    }

    public void load(Tapback? tapback, long? messageId)
    {
        var previous = messageId is long id && shown.TryGetValue(id, out var raw) ? raw : null;
        var current = tapback?.rawValue ?? "";
        if (messageId is long messageId_) shown[messageId_] = current;
        motion?.cancel();
        this.current = tapback;

        // With no prior record or no change, the final state is set without animation.
        if (previous is null || previous == current)
        {
            isHidden = tapback is null;
            emojiLabel.text = tapback?.emoji;
            transform = ViewTransform.identity;
            alpha = 1;
            return;
        }
        isHidden = false;
        // On removal, the old reaction stays visible while it fades out.
        var displayed = tapback ?? Tapback.from(previous);
        emojiLabel.text = displayed?.emoji;
        if (tapback is null)
        {
            motion = Tween.run(0.18, t =>
            {
                transform = new ViewTransform(0, 0, 0, 1 - 0.7 * t, 1 - 0.7 * t);
                alpha = 1 - t;
            }, _ =>
            {
                // A newer load may have set a tapback during the fade, and in that case the badge
                // stays visible.
                if (this.current is not null) return;
                isHidden = true;
                transform = ViewTransform.identity;
                alpha = 1;
            }, Tween.easeIn);
        }
        else
        {
            // A first reaction grows from 0.3 and fades in, while a replaced one grows from 0.6
            // already opaque.
            var from = previous.Length == 0 ? 0.3 : 0.6;
            alpha = previous.Length == 0 ? 0 : 1;
            motion = Tween.run(0.45, t =>
            {
                var scale = from + (1 - from) * t;
                transform = new ViewTransform(0, 0, 0, scale, scale);
                // Opacity only rises, reaching 1 by a third of the way through the tween.
                alpha = Math.Max(alpha, Math.Min(1, t * 3));
            }, null, Tween.spring(0.5));
        }
    }

    public override void layoutSubviews()
    {
        base.layoutSubviews();
        // A corner radius of half the width rounds the badge's ends.
        cornerRadius = width / 2;
        borderWidth = Units.s(0.5);
        emojiLabel.pen = new Pen(Font.system(17 * Units.S), Theme.textAssistant, Alignment.center);
        emojiLabel.center(0, 0, Units.s(30), Units.s(26));
    }
}

class TapbackStrip : AEView
{
    /// <summary>
    /// The width MeasureOverride reports regardless of content; the height takes all that is
    /// available.
    /// </summary>
    public double stripWidth;
    protected override Size MeasureOverride(Size availableSize)
    {
        base.MeasureOverride(new Size(stripWidth, availableSize.Height));
        return new Size(stripWidth, availableSize.Height);
    }
}
