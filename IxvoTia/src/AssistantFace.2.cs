/*
 * Builds a home-screen card for one assistant: an avatar, name, topic, chevron, a divider and a
 * "Today" row of three call stats. `load` looks up the assistant and its calls through
 * `Observers`, splits out today's calls, feeds them to `StatBox` and writes the accessibility name
 * and help text, which also cover lifetime totals. `layoutSubviews` places the views with the same
 * spacings that `faceHeight` adds up, so changing one means changing the other. `StatBox` splits
 * its width into thirds, and each `StatView` stacks a number above a caption.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Acheron;
using Microsoft.UI.Xaml.Automation;

namespace IxvoTia;

/// A permanent card that names one assistant.
public class AssistantFace: Face
{
    public readonly ImageView avatarView = new() { contentMode = ImageView.ContentMode.scaleAspectFill };
    public readonly Label nameLabel = new();
    public readonly Label topicLabel = new();
    ImageView chevronView;
    ColorView dividerView = new(ColorAcheron.clear);
    Label todayLabel = new();
    StatBox todayBox = new();

    string assistantId;
    Action<string> onTapped;

    public AssistantFace(string assistantId, Action<string> onTapped)
    {
        this.assistantId = assistantId;
        this.onTapped = onTapped;
        chevronView = new ImageView(ImageDaltalia.daltalia("chevron.forward"))
        { contentMode = ImageView.ContentMode.scaleAspectFit };
        new[] { avatarView, nameLabel, topicLabel, chevronView, dividerView }
            .Each(e => addSubview(e));
        todayLabel.text = "Today".localized;
        addSubview(todayLabel);
        addSubview(todayBox);
        // The closure uses the constructor parameter, so a tap always reports the id this card was
        // created with.
        addAction(() => onTapped(assistantId));
        colorSubviews();
    }

    /// <summary>
    /// Mirrors the vertical layout: 16 top margin, 44 avatar, 14 gap, 1 divider, 12 gap, 16 label,
    /// 6 gap, the stat row, then 16 bottom margin, each scaled by `.s()`.
    /// </summary>
    public override double faceHeight => 16.s() + 44.s() + 14.s() + 1.s() + 12.s()
                                       + 16.s() + 6.s() + StatBox.height + 16.s();
    public override CardZone zone => CardZone.permanent;
    /// <summary>
    /// Upper-casing makes ids that differ only in letter case produce the same identity.
    /// </summary>
    public override string identity => "assistant:" + assistantId.ToUpperInvariant();

    public override void load()
    {
        var a = Observers.assistants.assistant(assistantId);
        // A missing assistant, or a null or empty name, falls back to the localized "Daltalia"
        // label.
        var name = a?.name is { Length: > 0 } n ? n : "Daltalia".localized;
        nameLabel.text = name;
        topicLabel.text = a?.topic;
        avatarView.image = AssistantAvatar.image(a?.avatar ?? "", name, 44.s());
        var allCalls = Observers.calls.calls.Where(call => call.raw.assistantId == assistantId)
                                            .Select(call => call.raw).ToList();
        // Calls without a `startedAt` are left out of today's stats but still count in `allCalls`
        // for the lifetime totals.
        var todayCalls = allCalls.Where(call => call.startedAt is { } d && d.instant.LocalDateTime.Date == DateTime.Today).ToList();
        todayBox.load(todayCalls);
        AutomationProperties.SetName(this, name);
        var parts = new List<string>();
        // An empty topic is skipped, so help text reads like "Today. Incoming: 2. Outgoing: 1.
        // Minutes: 5. Lifetime. …".
        if (a?.topic is { Length: > 0 } topic) parts.Add(topic);
        parts.Add(accessibleStats("Today".localized, todayCalls));
        parts.Add(accessibleStats("Lifetime".localized, allCalls));
        AutomationProperties.SetHelpText(this, string.Join(". ", parts));
        setNeedsLayout();
    }

    static string accessibleStats(string period, List<ConversationStruct> calls)
    {
        // Only calls with both a start and an end add talk time; the rest add 0. Minutes are
        // truncated, so 150 seconds gives 2.
        double talk = calls.Sum(call =>
            call.startedAt is { } start && call.endedAt is { } end ? end.timeIntervalSince(start) : 0);
        return string.Join(". ", [period,
                $"{"Incoming".localized}: {calls.Count(call => call.direction == "inbound")}",
                $"{"Outgoing".localized}: {calls.Count(call => call.direction == "outbound")}",
                $"{"Minutes".localized}: {(int)(talk / 60)}"]);
    }

    public override void colorSubviews()
    {
        chevronView.tintColor = ColorAcheron.alpha(Theme.textSubtle, 0.65);
        dividerView.backgroundColor = Theme.separator;
        todayBox.colorSubviews();
    }

    public override void layoutSubviews()
    {
        nameLabel.pen = new Pen(FontDaltalia.medium(15 * Units.S), Theme.textTitle,
                                Alignment.left, lineCount: 1, isSelectable: false);
        topicLabel.pen = new Pen(FontDaltalia.regular(12 * Units.S), Theme.textSubtle,
                                 Alignment.left, lineCount: 1, isSelectable: false);
        todayLabel.pen = new Pen(FontDaltalia.medium(12 * Units.S), Theme.textSubtle,
                                 Alignment.center, willWrap: false, isSelectable: false);
        avatarView.topLeft(16.s(), 16.s(), 44.s(), 44.s());
        avatarView.cornerRadius = 22.s();
        chevronView.topRight(-16.s(), 26.s(), 24.s(), 24.s());
        // The width leaves a 12-point gap on each side, between the avatar and the chevron.
        nameLabel.topLeft(avatarView.trailingEdge + 12.s(), avatarView.topEdge + 1.s(),
                          chevronView.leadingEdge - avatarView.trailingEdge - 24.s(), 25.s());
        topicLabel.topLeft(nameLabel.leadingEdge, nameLabel.bottomEdge + 1.s(),
                           nameLabel.width, 18.s());
        dividerView.topLeft(16.s(), avatarView.bottomEdge + 14.s(), width - 32.s(), 1.s());
        todayLabel.topLeft(16.s(), dividerView.bottomEdge + 12.s(), width - 32.s(), 16.s());
        todayBox.top(0, todayLabel.bottomEdge + 6.s(), width - 32.s(), StatBox.height);
    }
}

/// Three call stats side by side: incoming, outgoing and minutes.
public class StatBox: AEView
{
    public const double valueSize = 20, captionSize = 11;
    public static double statHeight => StatView.height(valueSize, captionSize);
    /// <summary>
    /// The box is a single row, so its height equals one `StatView`.
    /// </summary>
    public static double height => statHeight;

    StatView[] stats = [new(valueSize, captionSize), new(valueSize, captionSize), new(valueSize, captionSize)];

    public StatBox()
    {
        stats.Each(c => addSubview(c));
        colorSubviews();
    }

    public void load(List<ConversationStruct> calls)
    {
        // Uses the same talk-time rule as the accessibility text, so the shown and spoken minutes
        // agree; 119 seconds shows as 1.
        double talk = calls.Sum(call => call.startedAt is { } start && call.endedAt is { } end ? end.timeIntervalSince(start) : 0);
        stats[0].load(calls.Count(call => call.direction == "inbound").ToString(), "Incoming".localized);
        stats[1].load(calls.Count(call => call.direction == "outbound").ToString(), "Outgoing".localized);
        stats[2].load(((int)(talk / 60)).ToString(), "Minutes".localized);
    }

    public void colorSubviews()
    {
        backgroundColor = ColorAcheron.clear;
        stats.Each(c => c.colorSubviews());
    }

    public override void layoutSubviews()
    {
        // Each stat gets a third of the width less a 10-point gap. The stats are centered at
        // −width/3, 0 and +width/3; for a width of 300 the centers sit at −100, 0 and 100.
        double w = width / 3 - 10.s();
        stats[0].center(-width / 3, 0, w, statHeight);
        stats[1].center(0, 0, w, statHeight);
        stats[2].center(width / 3, 0, w, statHeight);
    }
}

/// One stat: a number above a small caption.
public class StatView: AEView
{
    public readonly Label valueLabel = new();
    public readonly Label captionLabel = new();
    readonly double valueSize, captionSize;

    /// <summary>
    /// `StatBox` overrides the 30/14 defaults with 20/11.
    /// </summary>
    public StatView(double valueSize = 30, double captionSize = 14)
    {
        this.valueSize = valueSize;
        this.captionSize = captionSize;
        addSubview(valueLabel);
        addSubview(captionLabel);
    }

    public static double height(double valueSize, double captionSize) =>
        valueSize.s() + 4.s() + (captionSize + 4).s();

    public void load(string value, string label)
    {
        valueLabel.text = value;
        captionLabel.text = label;
    }

    /// <summary>
    /// Pens carrying theme colors are rebuilt in `layoutSubviews`, so requesting a layout is enough
    /// to recolor.
    /// </summary>
    public void colorSubviews() => setNeedsLayout();

    public override void layoutSubviews()
    {
        valueLabel.pen = new Pen(FontDaltalia.medium(valueSize * Units.S), Theme.textTitle,
                                 Alignment.center, lineCount: 1, isSelectable: false);
        captionLabel.pen = new Pen(FontDaltalia.regular(captionSize * Units.S), Theme.textSubtle,
                                   Alignment.center, willWrap: false, isSelectable: false);
        valueLabel.top(0, 0, width, valueSize.s());
        // The value is pinned to the top and the caption to the bottom, so any extra height
        // becomes space between them.
        captionLabel.bottom(0, 0, width, (captionSize + 4).s());
    }
}
