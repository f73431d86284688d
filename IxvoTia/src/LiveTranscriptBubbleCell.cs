/*
 * Renders one row of a live call transcript: an avatar beside attributed text, plus a timestamp
 * that starts hidden. load fills a reused cell from a transcript line and picks a participant or
 * assistant avatar. Before doing so, it resets the offsets that the timestamp reveal and shift
 * methods may have left. rowHeight measures with the same labelWidth that layoutSubviews uses, so
 * the computed height matches the laid-out label.
 */
using System.Collections.Generic;
using Acheron;
using Microsoft.UI.Xaml.Media;
using Windows.Foundation;
using Windows.UI;

namespace IxvoTia;

public class LiveTranscriptBubbleCell : AEView {
    public readonly AEView bubbleView = new AEView { Background = null };
    public readonly ImageView daltaliaAvatarView = new ImageView(default) { contentMode = ImageView.ContentMode.scaleAspectFill };
    public readonly CombinedAvatarView combinedAvatarView = new CombinedAvatarView();
    public readonly AttributedLabel label = new AttributedLabel { numberOfLines = 0 };
    public readonly Label timeLabel = new Label();

    bool isUserMessage;
    /// <summary>
    /// The app-icon notification subscription made in the constructor is attached to this scope.
    /// </summary>
    readonly Scope scope = new Scope();

    public LiveTranscriptBubbleCell() {
        this.addSubview(bubbleView);
        NotificationCenter.publisher("IxvoTiaIconDidChange").sink(scope, this, (cell, _) => cell.onAppIconChanged());
        bubbleView.addSubview(label);
        bubbleView.addSubview(combinedAvatarView);
        bubbleView.addSubview(daltaliaAvatarView);
        timeLabel.alpha = 0;
        this.addSubview(timeLabel);
    }

    void onAppIconChanged() {
        // User rows keep their participant avatar; on assistant rows the current image, including
        // a specific assistant avatar, is replaced by the app icon.
        if (!isUserMessage) daltaliaAvatarView.image = Daltalia.appIconImage;
    }

    public void load(CallDelegate call, TranscriptLine line, bool isCurrent) {
        // Cells are reused, so translations that applyTimestampShift or updateTimestampReveal set
        // for a previous line are cleared first.
        bubbleView.Translation = System.Numerics.Vector3.Zero;
        timeLabel.Translation = System.Numerics.Vector3.Zero;
        timeLabel.alpha = 0;

        isUserMessage = line.isUser;
        label.attributedText = text(line);
        label.alpha = isCurrent ? 1.0 : 0.45;
        timeLabel.text = line.time?.transcriptTime ?? "";

        if (isUserMessage) {
            daltaliaAvatarView.isHidden = true;
            combinedAvatarView.isHidden = false;
            // User avatars fall back in order: the line's phone number, then its active
            // participants, then the call itself.
            if (line.phoneNumber is string phone) {
                combinedAvatarView.load(new List<string> { phone });
            } else if (line.activeParticipants.Count > 0) {
                combinedAvatarView.load(line.activeParticipants);
            } else {
                combinedAvatarView.load(call);
            }
        } else {
            daltaliaAvatarView.isHidden = false;
            combinedAvatarView.isHidden = true;
            daltaliaAvatarView.image = line.assistant(call.assistantId) is Assistant assistant
                ? AssistantAvatar.image(assistant.avatar, assistant.name, Units.s(24))
                : Daltalia.appIconImage;
        }
        setNeedsLayout();
    }

    public void applyWordReveal(List<double> starts, double duration, double now, TranscriptLine line) {
        TranscriptFunctions.applyTranscriptWordReveal(label, starts, duration, now, line, Theme.textTitle);
    }

    public void updateTimestampReveal(double progress) {
        TimestampHelper.applyReveal(timeLabel, progress, startingOffset: 60);
    }

    public void applyTimestampShift(double shift) {
        TimestampHelper.applyBubbleShift(bubbleView, shift, 100, 160);
    }

    public override void layoutSubviews() {
        // Clips to the cell's bounds so a shifted bubble or offset timestamp is not drawn outside
        // the row.
        Clip = new Microsoft.UI.Xaml.Media.RectangleGeometry { Rect = new Rect(0, 0, this.width, this.height) };
        timeLabel.pen = new Pen(FontDaltalia.regular(11 * Units.S), Theme.textTimestamp, Alignment.natural);
        bubbleView.topLeft(0, 0, this.width, this.height);
        double avatarSize = Units.s(24);
        daltaliaAvatarView.topLeft(Units.s(4), Units.s(4), avatarSize, avatarSize);
        daltaliaAvatarView.cornerRadius = avatarSize / 2;
        combinedAvatarView.topLeft(Units.s(4), Units.s(4), avatarSize, avatarSize);
        var size = label.sizeThatFits(labelWidth(this.width));
        // The label starts after the s(4) inset, the s(24) avatar and an s(8) gap, s(36) from the
        // left.
        label.topLeft(Units.s(4) + avatarSize + Units.s(8), Units.s(4), size.Width, size.Height);
        var timeSize = timeLabel.pen.size(timeLabel.text ?? "");
        timeLabel.bottomRight(Units.s(-4), Units.s(-11), timeSize.Width, timeSize.Height);
    }

    static AttributedString text(TranscriptLine line) {
        return TranscriptFunctions.transcriptText(line, Theme.textTitle, secondaryColor: Theme.textTitle.alpha(0.55));
    }

    static double labelWidth(double width) {
        // Removes the avatar plus s(16) of margins, the s(36) left offset and s(4) on the right;
        // if s(n) equals n, width 300 leaves 260 for text.
        return width - Units.s(24) - Units.s(16);
    }

    public static double rowHeight(TranscriptLine line, double width) {
        // Adds s(32) to the measured text height; if s(n) equals n, a 40-high text block gives a
        // 72-high row.
        return text(line).size(labelWidth(width), 0).Height + Units.s(32);
    }
}
