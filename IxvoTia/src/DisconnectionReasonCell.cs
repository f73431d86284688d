/*
 * Draws one call-ended row: a rounded, bordered pill holding an optional circular avatar, a tinted
 * phone icon and the reason text, with the end time placed outside the pill at the bottom right. A
 * load method sets the content and clears any swipe shift, then layoutSubviews sizes the pill to
 * fit whatever it holds. The app-icon notification and theme changes both act on the live cell. A
 * theme change recolors the cell and also requests layout, because the text pens take their colors
 * during layout.
 */
using Acheron;
using Image = Acheron.Image;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Windows.Foundation;
using static IxvoTia.Theme;

namespace IxvoTia;

/**
 * A transcript row showing why a call ended: an optional avatar, a phone
 * icon and the reason sentence, with the end time revealed on swipe.
 */
public class DisconnectionReasonCell : AEView
{
	/// <summary>
	/// Read by applyEndedTimestamp and updateTimestampReveal, so set it before calling a load
	/// method if the initial alpha is to match.
	/// </summary>
	public bool revealsTimestampOnSwipe;
	public readonly AEView containerView = new();
	private readonly Border containerShape = new() { BorderThickness = new Microsoft.UI.Xaml.Thickness(1f), IsHitTestVisible = false };
	public readonly ImageView iconView = new(Image.named("Phone")?.withRenderingMode(true)!) { contentMode = ImageView.ContentMode.scaleAspectFit };
	public readonly ImageView avatarView = new(null!) { contentMode = ImageView.ContentMode.scaleAspectFill };
	public readonly Label reasonLabel = new(null!, null!);
	public readonly Label timeLabel = new(null!, null!);

	// Whether the avatar currently shows the app icon, so an app icon change
	// can update it live.
	private bool isMitraAvatar;
	private readonly Scope scope = new();

	public DisconnectionReasonCell()
	{
		NotificationCenter.publisher("IxvoTiaIconDidChange").sink(scope, this, (cell, _) =>
			cell.onAppIconChanged());

		containerView.addSubview(containerShape);
		addSubview(containerView);

		containerView.addSubview(iconView);
		avatarView.isHidden = true;
		containerView.addSubview(avatarView);
		containerView.addSubview(reasonLabel);

		timeLabel.alpha = 0; // fades in as the cell is swiped
		addSubview(timeLabel);

		this.colorSubviews();
		this.ActualThemeChanged += (_, _) =>
		{
			this.colorSubviews();
			this.setNeedsLayout();
		};
	}

	private void onAppIconChanged()
	{
		if (isMitraAvatar) avatarView.image = Daltalia.appIconImage;
	}

	private void resetShift()
	{
		// Clears the translation on both views so a cell loaded again does not keep an earlier
		// swipe offset.
		containerView.Translation = System.Numerics.Vector3.Zero;
		timeLabel.Translation = System.Numerics.Vector3.Zero;
	}

	public void load(string reason, Date? endedAt = null)
	{
		resetShift();
		this.reasonLabel.text = reason;
		this.avatarView.isHidden = true;
		// The image is cleared as well, because loadWithAvatar does not set one and would
		// otherwise show a stale avatar.
		this.avatarView.image = null;
		this.isMitraAvatar = false;
		this.applyEndedTimestamp(endedAt);
		this.setNeedsLayout();
	}

	public void loadWithAvatar(Date? endedAt = null)
	{
		resetShift();
		// With no text, layoutSubviews gives the label no inner width, so the pill holds only the
		// avatar and icon; the avatar image is left as it was, so setMitraAvatar or
		// setAssistantAvatar supplies it.
		this.reasonLabel.text = null;
		this.avatarView.isHidden = false;
		this.isMitraAvatar = false;
		this.applyEndedTimestamp(endedAt);
		this.setNeedsLayout();
	}

	/** The reason carries its own end time; when the row reveals timestamps
	    on swipe it starts hidden like every other row. */
	private void applyEndedTimestamp(Date? endedAt)
	{
		this.timeLabel.text = (endedAt is { } t ? t.transcriptTime : null) ?? "";
		// The time is visible at once only when the row does not reveal on swipe and a time
		// exists; e.g. a non-swiping row with an end time gets alpha 1, while an empty time stays
		// at 0 either way.
		this.timeLabel.alpha = this.revealsTimestampOnSwipe || this.timeLabel.text.Length == 0 ? 0 : 1;
	}

	/** Fades the end time in as the cell is pulled left, exactly like every
	    other transcript row. */
	public void updateTimestampReveal(double progress)
	{
		// Rows that show their time statically must not have it faded by swipe progress.
		if (!this.revealsTimestampOnSwipe) return;
		TimestampHelper.applyReveal(this.timeLabel, progress, 60);
	}

	public void applyTimestampShift(double shift)
		=> TimestampHelper.applyBubbleShift(this.containerView, shift, 100, 160);

	public void setMitraAvatar()
	{
		this.avatarView.image = Daltalia.appIconImage;
		this.isMitraAvatar = true;
	}

	public void setAssistantAvatar(Assistant assistant)
	{
		this.avatarView.image = AssistantAvatar.image(assistant.avatar, assistant.name, Units.s(24));
		this.isMitraAvatar = false;
	}

	public void colorSubviews()
	{
		this.containerShape.Background = new SolidColorBrush(backControl);
		this.containerShape.BorderBrush = new SolidColorBrush(ColorAcheron.alpha(ColorAcheron.rgb(0x808080), 0.3));
		this.iconView.tintColor = textTitle;
	}

	public override void layoutSubviews()
	{
		// Pens are rebuilt on every layout so the setNeedsLayout in the theme-change handler
		// re-reads textTitle and textTimestamp.
		this.reasonLabel.pen = new Pen(FontDaltalia.medium(14 * Units.S), textTitle, Alignment.natural);
		this.timeLabel.pen = new Pen(FontDaltalia.regular(11 * Units.S), textTimestamp, Alignment.right);

		var iconPadding = Units.s(14);
		var avatarSize = Units.s(24);
		var labelWidth = this.reasonLabel.pen!.size(this.reasonLabel.text ?? "").Width;

		var hasAvatar = !this.avatarView.isHidden;
		var innerWidth = string.IsNullOrEmpty(this.reasonLabel.text) ? 0 : labelWidth + Units.s(10);
		// Pill width is s(16) padding, the avatar plus an s(10) gap when shown, the icon, the
		// label plus an s(10) gap when there is text, and s(16) closing padding.
		var containerWidth = Units.s(16) + (hasAvatar ? avatarSize + Units.s(10) : 0) + iconPadding + innerWidth + Units.s(16);
		var containerHeight = Units.s(40);
		this.containerView.top(0, Units.s(8), containerWidth, containerHeight);
		this.containerShape.topLeft(0, 0, containerWidth, containerHeight);
		this.containerShape.CornerRadius = new CornerRadius(Units.s(12));
		this.avatarView.left(Units.s(16), 0, avatarSize, avatarSize);
		// Half the side turns the square avatar into a circle.
		this.avatarView.cornerRadius = avatarSize / 2;
		this.iconView.left(Units.s(16) + (hasAvatar ? avatarSize + Units.s(10) : 0), 0, iconPadding, iconPadding);
		this.reasonLabel.left(this.iconView.trailingEdge + Units.s(10), 0, labelWidth, containerHeight);

		var timeSize = this.timeLabel.pen!.size(this.timeLabel.text ?? "");
		this.timeLabel.bottomRight(Units.s(-4), Units.s(-11), timeSize.Width, timeSize.Height);
	}

	public static double rowHeight => Units.s(72);
}
