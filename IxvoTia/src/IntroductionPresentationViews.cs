/*
 * Table cells for an introduction screen: each cell creates its subviews once in its constructor,
 * takes data through `load`, and sets pens and frames in `layoutSubviews`, so fonts and theme
 * colours are applied again on each layout. Frames are measured from `ScreenSettings.rowInset` and
 * scaled with `Units.s`. Trailing views (checkmark, switch, value or status label) are placed
 * first because title widths are computed from their leading edges, so that order inside
 * `layoutSubviews` matters. Owners subscribe through `onToggled`, `onReplace` and `onDelete`. The
 * transcript cell exposes a static pen and `height` so a table can size the row with the same text
 * and font the label draws.
 */
using System;
using Acheron;
using Microsoft.UI.Xaml.Automation;
using PhoneNumbers;
using Windows.UI;

namespace IxvoTia;

public class IntroductionOptionCell : DMTableViewCell
{
    private readonly Label titleLabel = new();
    private readonly Label detailLabel = new();
    private readonly ImageView checkmarkView = new()
    {
        contentMode = ImageView.ContentMode.scaleAspectFit
    };

    public IntroductionOptionCell() : base(Style.@default)
    {
        addSubview(titleLabel);
        addSubview(detailLabel);

        checkmarkView.image = ImageDaltalia.daltalia("checkmark");
        addSubview(checkmarkView);
    }

    public void load(string title, string detail, bool isSelected)
    {
        titleLabel.text = title;
        detailLabel.text = detail;
        checkmarkView.tintColor = Theme.checkmarkTint;
        // The checkmark is hidden with alpha 0 rather than removed, so the title width stays the
        // same whether or not the row is selected.
        checkmarkView.alpha = isSelected ? 1 : 0;
        // Screen readers hear a "Selected" status; the empty string clears it when a reused cell
        // loads an unselected option.
        AutomationProperties.SetItemStatus(this, isSelected ? "Selected".localized : "");
    }

    public override void layoutSubviews()
    {
        base.layoutSubviews();

        titleLabel.pen = new Pen(FontSettings.rowTitle, Theme.textBold, Alignment.natural);
        detailLabel.pen = new Pen(FontDaltalia.regular(12 * Units.S), Theme.textSubtle, Alignment.natural);

        // This must run before the title layout, which reads `checkmarkView.leadingEdge`.
        checkmarkView.right(-ScreenSettings.rowInset, 0, Units.s(22), Units.s(22));

        // Title starts at the inset and ends s(10) before the checkmark; e.g. inset 16, checkmark
        // leading edge 300, scale 1 gives width 300 - 16 - 10 = 274.
        titleLabel.topLeft(
            ScreenSettings.rowInset,
            Units.s(10),
            checkmarkView.leadingEdge - ScreenSettings.rowInset - Units.s(10),
            Units.s(22));

        // Placed one scaled unit below the title's bottom edge, so the title frame has to be set
        // first.
        detailLabel.topLeft(
            ScreenSettings.rowInset,
            titleLabel.bottomEdge + Units.s(1),
            checkmarkView.leadingEdge - ScreenSettings.rowInset - Units.s(10),
            Units.s(18));
    }
}

public class IntroductionSwitchCell : DMTableViewCell
{
    /// <summary>
    /// Public so the owner can read or set the switch directly.
    /// </summary>
    public readonly DaltaliaSwitch toggle = new();
    private readonly Label titleLabel = new();
    public Action<bool>? onToggled;

    public IntroductionSwitchCell() : base(Style.@default)
    {
        addSubview(titleLabel);

        toggle.onTintColor = ColorMitra.mitraSwitch;
        toggle.thumbTintColor = ColorAcheron.white;
        // Switch changes are forwarded through `toggleChanged` to `onToggled`; with no handler
        // set, a change does nothing outside the cell.
        toggle.onValueChanged = toggleChanged;

        addSubview(toggle);
    }

    public void load(string title, bool isOn)
    {
        titleLabel.text = title;
        // The title is in a separate label, so it is also set as the switch's accessible name.
        AutomationProperties.SetName(toggle, title);
        toggle.setOn(isOn, false);
    }

    private void toggleChanged(bool on)
    {
        onToggled?.Invoke(on);
    }

    public override void layoutSubviews()
    {
        base.layoutSubviews();

        titleLabel.pen = new Pen(FontSettings.rowTitle, Theme.textBold, Alignment.natural);
        toggle.right(-ScreenSettings.rowInset, 0, DaltaliaSwitch.size.Width, DaltaliaSwitch.size.Height);

        // The title ends s(16) before the switch's leading edge, and the switch must be placed
        // first.
        titleLabel.left(
            ScreenSettings.rowInset,
            0,
            toggle.leadingEdge - ScreenSettings.rowInset - Units.s(16),
            Units.s(22));
    }
}

public class IntroductionTranscriptCell : DMTableViewCell
{
    private readonly Label transcriptLabel = new()
    {
        numberOfLines = 0,
        verticalAlignment = Label.VerticalPlacement.top
    };

    public IntroductionTranscriptCell() : base(Style.@default)
    {
        addSubview(transcriptLabel);
    }

    public void load(string transcript)
    {
        // The curly quotes here must match those in `height`, or the measured row height would
        // differ from the drawn text.
        transcriptLabel.text = $"“{transcript}”";
    }

    public override void layoutSubviews()
    {
        base.layoutSubviews();

        transcriptLabel.pen = pen;

        // Label width is the cell width minus the inset on both sides; with `numberOfLines` 0,
        // `textHeight` gives the wrapped height for that width.
        double width = this.width - (2 * ScreenSettings.rowInset);

        transcriptLabel.topLeft(
            ScreenSettings.rowInset,
            Units.s(10),
            width,
            transcriptLabel.textHeight(width));
    }

    /// <summary>
    /// A new pen on each access, shared by layout and `height` so measuring and drawing use the
    /// same font.
    /// </summary>
    public static Pen pen => new(
        FontDaltalia.regular(12 * Units.S),
        Theme.textSubtle,
        Alignment.natural);

    /// <summary>
    /// Measured text height plus s(10) above and s(10) below; e.g. text 48 tall at scale 1 gives
    /// 68. `contentWidth` is the full row width, and the insets are subtracted here.
    /// </summary>
    public static double height(string transcript, double contentWidth)
    {
        var size = StringPen.size(
            $"“{transcript}”",
            pen,
            contentWidth - (2 * ScreenSettings.rowInset));

        return size.Height + Units.s(20);
    }
}

public class IntroductionPlayerCell : DMTableViewCell
{
    public Action? onReplace;
    public Action? onDelete;

    private readonly CompactAudioPlayerView playerView;
    private readonly AEButton replaceButton;
    private readonly AEButton deleteButton;
    /// <summary>
    /// Path of the recording the cell now shows; it lets stale signed-URL results be dropped after
    /// the cell is reused.
    /// </summary>
    private string? representedPath;

    public IntroductionPlayerCell() : base(Style.@default)
    {
        playerView = new();
        replaceButton = AEButtonMitra.mitraSystem();
        deleteButton = AEButtonMitra.mitraSystem();

        addSubview(playerView);

        replaceButton.image = Image.named("Sync")?.withRenderingMode(true);
        replaceButton.tintColor = ColorMitra.mitraAccentText;
        AutomationProperties.SetName(replaceButton, "Replace Recording".localized);
        replaceButton.addAction(() => onReplace?.Invoke());
        addSubview(replaceButton);

        deleteButton.image = Image.named("sDelete")?.withRenderingMode(true);
        deleteButton.tintColor = ColorMitra.mitraSwipeDelete;
        AutomationProperties.SetName(deleteButton, "Delete Recording".localized);
        deleteButton.addAction(() => onDelete?.Invoke());
        addSubview(deleteButton);
    }

    public void load(IntroductionRecordingValue recording)
    {
        // Playback is paused only when a different recording is loaded, so reloading the same one
        // keeps it playing.
        if (representedPath != recording.path)
            playerView.pauseIfPlaying();

        representedPath = recording.path;
        // The player is primed with the path at once and configured later, once the signed URL
        // arrives.
        playerView.prime(recording.path);

        DaltaliaAPI.signMediaURL(recording.path, url =>
        {
            DispatchQueue.main.async(() =>
            {
                // By then the cell may show another recording, so a mismatched path or a null URL
                // leaves the player as primed.
                if (representedPath != recording.path || url is null)
                    return;

                playerView.configure(url);
            });
        });
    }

    /// <summary>
    /// Lets the owner stop playback without reloading the cell.
    /// </summary>
    public void pausePlayback()
    {
        playerView.pauseIfPlaying();
    }

    public override void layoutSubviews()
    {
        base.layoutSubviews();

        // Both buttons are s(38) squares: delete ends s(10) from the trailing edge, replace ends
        // s(52) from it, leaving a gap of s(4) between them.
        deleteButton.right(-Units.s(10), 0, Units.s(38), Units.s(38));
        replaceButton.right(-Units.s(52), 0, Units.s(38), Units.s(38));
        // Width minus s(108) ends the player s(6) before the replace button (12 + 6 + 38 + 4 + 38
        // + 10 = 108), and the height leaves s(8) above and below.
        playerView.left(Units.s(12), 0, width - Units.s(108), height - Units.s(16));
        // A radius of half the height gives a pill shape; it needs the frame set on the line
        // above.
        ViewMitraTheme.applyFixedCorners(playerView, playerView.height / 2);
    }
}

public class IntroductionActionCell : DMTableViewCell
{
    private readonly Label titleLabel = new();

    public IntroductionActionCell() : base(Style.@default)
    {
        addSubview(titleLabel);
    }

    public void load(string title)
    {
        titleLabel.text = title;
    }

    public override void layoutSubviews()
    {
        base.layoutSubviews();

        titleLabel.pen = new Pen(
            FontDaltalia.regular(13 * Units.S),
            ColorMitra.mitraAccentText,
            Alignment.natural);

        titleLabel.left(ScreenSettings.rowInset, 0, width - (2 * ScreenSettings.rowInset), Units.s(22));
    }
}

public class IntroductionValueCell : DMTableViewCell
{
    private readonly ImageView iconView = new()
    {
        contentMode = ImageView.ContentMode.scaleAspectFit
    };

    private readonly Label titleLabel = new();
    private readonly Label valueLabel = new();
    /// <summary>
    /// Kept because `layoutSubviews` reads them later to pick the icon size and title colour.
    /// </summary>
    private bool large;
    private bool accent;

    public IntroductionValueCell() : base(Style.@default)
    {
        addSubview(iconView);
        addSubview(titleLabel);
        addSubview(valueLabel);
    }

    /// <summary>
    /// Shared with the contact cell so icons and profile images line up across rows.
    /// </summary>
    public static double slot => Units.s(28);

    public void load(string title, string value, string icon, bool large = false, bool accent = false)
    {
        this.large = large;
        this.accent = accent;

        iconView.image = Image.named(icon)?.withRenderingMode(true);
        iconView.tintColor = accent ? ColorMitra.mitraAccentText : Theme.textBold;
        titleLabel.text = title;
        valueLabel.text = value;
        // Size and colour are applied only in layout, so a relayout is requested after `large` or
        // `accent` changes.
        setNeedsLayout();
    }

    public override void layoutSubviews()
    {
        base.layoutSubviews();

        titleLabel.pen = new Pen(
            FontSettings.rowTitle,
            accent ? ColorMitra.mitraAccentText : Theme.textBold,
            Alignment.natural);

        // The value is aligned toward the trailing edge: right in left-to-right layouts, left in
        // right-to-left ones.
        valueLabel.pen = new Pen(
            FontDaltalia.regular(12 * Units.S),
            Theme.textSubtle,
            Screen.layoutIsRTL ? Alignment.left : Alignment.right);

        double slot = IntroductionValueCell.slot;
        // The icon fills the slot when `large`, otherwise half of it, and is centred in the slot;
        // e.g. slot 28 gives icon 14, offset 7.
        double iconSize = large ? slot : slot / 2;

        iconView.left(
            ScreenSettings.rowInset - Units.s(2) + ((slot - iconSize) / 2),
            0,
            iconSize,
            iconSize);

        valueLabel.right(-ScreenSettings.rowInset, 0, Units.s(110), Units.s(20));

        // Title starts s(12) after the slot; subtracting s(20) from the remaining width ends it
        // s(8) before the value label.
        titleLabel.left(
            ScreenSettings.rowInset - Units.s(2) + slot + Units.s(12),
            0,
            valueLabel.leadingEdge - (ScreenSettings.rowInset - Units.s(2) + slot) - Units.s(20),
            Units.s(22));
    }
}

public class IntroductionContactCell : DMTableViewCell
{
    private readonly ImageView profileView = new()
    {
        contentMode = ImageView.ContentMode.scaleAspectFill
    };

    private readonly Label nameLabel = new();
    private readonly Label phoneLabel = new();
    private readonly Label statusLabel = new();

    public IntroductionContactCell() : base(Style.@default)
    {
        addSubview(profileView);
        addSubview(nameLabel);
        addSubview(phoneLabel);
        addSubview(statusLabel);
    }

    public void load(ContactGroup contactGroup, string status)
    {
        nameLabel.text = contactGroup.displayName;
        phoneLabel.text = Daltalia.formatPhoneNumber(contactGroup.primaryContact.phoneNumber);
        statusLabel.text = status;
        Contact.setProfileImage(contactGroup.primaryContact, profileView);
    }

    public override void layoutSubviews()
    {
        base.layoutSubviews();

        nameLabel.pen = new Pen(FontSettings.rowTitle, Theme.textBold, Alignment.natural);

        phoneLabel.pen = new Pen(
            FontDaltalia.regular(12 * Units.S),
            Theme.textSubtle,
            Alignment.natural);

        statusLabel.pen = new Pen(
            FontDaltalia.regular(12 * Units.S),
            Theme.textSubtle,
            Screen.layoutIsRTL ? Alignment.left : Alignment.right);

        double slot = IntroductionValueCell.slot;

        profileView.left(ScreenSettings.rowInset - Units.s(2), 0, slot, slot);
        // Half the slot as radius makes the profile image round.
        profileView.cornerRadius = slot / 2;

        statusLabel.right(-ScreenSettings.rowInset, 0, Units.s(92), Units.s(20));

        // Name and phone both start s(12) after the profile image and end s(8) before the status
        // label, so profile and status must be placed first.
        nameLabel.topLeft(
            profileView.trailingEdge + Units.s(12),
            Units.s(12),
            statusLabel.leadingEdge - profileView.trailingEdge - Units.s(20),
            Units.s(21));

        phoneLabel.topLeft(
            profileView.trailingEdge + Units.s(12),
            nameLabel.bottomEdge + Units.s(1),
            statusLabel.leadingEdge - profileView.trailingEdge - Units.s(20),
            Units.s(18));
    }
}
