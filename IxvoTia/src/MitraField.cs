/*
 * A chat composer on a glass surface: a text view, an optional attachment strip, a send button and
 * a record button that share one slot, and a dictation mode that swaps editing for a waveform, a
 * language label and a status label. Edits to the text or attachments go through handleButtonMode,
 * which sets buttonMode. buttonMode, keyboard state and upload progress then drive
 * updateButtonVisibility, which fades the two buttons. While isDictating is true,
 * setDictationPreparing and setDictationTranscript update state, and refreshDictationChrome
 * animates the controls once per phase change. layoutSubviews places everything from the view
 * size, contentLeftInset and whether attachments exist.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using Acheron;
using Windows.Foundation;
using Windows.Globalization;
using Uno.Extensions;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Media;
using static Acheron.GeometryAcheron;
using static Acheron.ViewAcheron;

namespace IxvoTia;

public class MitraField : AEView
{
    /// <summary>
    /// Every subview except the glass itself is added here, inside the glass.
    /// </summary>
    public AEView contentView => glass.contentView;
    readonly GlassView glass;
    public readonly AttachmentsView attachmentsView;
    public readonly DesktopComposerTextView textView;
    readonly MainButton mainButton;
    readonly AltButton altButton;
    readonly DictationWaveformView waveformView;
    readonly Label languageLabel;
    readonly Label statusLabel;
    /// <summary>
    /// Holds the subscription to upload-state changes. It is cancelled when attachments become
    /// empty, and replaced each time a non-empty list is set.
    /// </summary>
    Scope uploadScope = new();
    bool isPreparing = false;
    DictationTranscript transcript = DictationTranscript.empty;
    /// <summary>
    /// Records the last phase whose chrome was animated, so refreshDictationChrome runs once per
    /// phase change and not on every transcript update.
    /// </summary>
    DictationPhase appliedPhase = DictationPhase.off;
    string _placeholder = "";
    
    public string placeholder
    {
        get => _placeholder;
        set
        {
            _placeholder = value;
            textView.placeholder = value;
        }
    }
    
    /// <summary>
    /// The preparing flag wins over the transcript. Once preparing ends, an empty transcript means
    /// listening and any text means transcribing.
    /// </summary>
    public DictationPhase dictationPhase => !isDictating ? DictationPhase.off
        : isPreparing ? DictationPhase.preparing
        : transcript.isEmpty ? DictationPhase.listening
        : DictationPhase.transcribing;
    
    public enum DictationPhase
    {
        off,
        preparing,
        listening,
        transcribing,
    }
    
    public enum ButtonMode
    {
        send,
        record,
    }
    
    ButtonMode _buttonMode = ButtonMode.record;
    
    /// <summary>
    /// The value is stored even while dictating, but then nothing else happens. Otherwise
    /// visibility is refreshed on every set, while onComposerContentChanged fires only when the
    /// mode actually changes.
    /// </summary>
    public ButtonMode buttonMode
    {
        get => _buttonMode;
        set
        {
            var old = _buttonMode;
            _buttonMode = value;
            if (isDictating)
            {
                return;
            }
            updateButtonVisibility();
            if (old == value)
            {
                return;
            }
            onComposerContentChanged();
        }
    }
    
    /// <summary>
    /// Fires when buttonMode changes outside dictation, or when attachments go from none to some or
    /// back.
    /// </summary>
    public Action onComposerContentChanged = () => { };
    bool _isKeyboardShowing = false;
    
    /// <summary>
    /// A showing keyboard counts as the composer being in use, so the send button replaces the
    /// record button even with no text.
    /// </summary>
    public bool isKeyboardShowing
    {
        get => _isKeyboardShowing;
        set
        {
            if (_isKeyboardShowing == value)
            {
                return;
            }
            _isKeyboardShowing = value;
            updateButtonVisibility();
        }
    }
    
    double _contentLeftInset = 0;
    
    public double contentLeftInset
    {
        get => _contentLeftInset;
        set
        {
            if (_contentLeftInset == value)
            {
                return;
            }
            _contentLeftInset = value;
            setNeedsLayout();
        }
    }
    
    bool _isDictating = false;
    
    /// <summary>
    /// There is no equality guard, so setting true twice re-enters dictation and clears the
    /// transcript and text again.
    /// </summary>
    public bool isDictating
    {
        get => _isDictating;
        set
        {
            _isDictating = value;
            if (value)
            {
                enterDictationMode();
            } 
            else
            {
                exitDictationMode();
            }
        }
    }
    
    public Action onSendTapped = () => { };
    public Action onRecordTapped = () => { };
    
    /// <summary>
    /// glass must be created first, because contentView reads through it.
    /// </summary>
    public MitraField()
    {
        glass = GlassView.glass(
            Theme.glassStyle,
            false
        );
        attachmentsView = new();
        textView = new();
        mainButton = new();
        altButton = new();
        waveformView = new();
        languageLabel = new() { isHidden = true, };
        statusLabel = new() { isHidden = true, };
        Background = null;
        ViewAcheron.addSubview(this, glass);
        ActualThemeChanged += (_, _) => onTraitChange();
        // The text view's own send path and the main button both raise the same onSendTapped.
        textView.onSend = () => onSendTapped();
        textView.autocorrection = true;
        // The localized placeholder goes straight to textView, so the placeholder property still
        // reads an empty string until it is assigned.
        textView.placeholder = StringAcheron.localized("Message");
        ViewAcheron.addSubview(contentView, textView);
        waveformView.isHidden = true;
        ViewAcheron.addSubview(contentView, waveformView);
        ViewAcheron.addSubview(contentView, languageLabel);
        ViewAcheron.addSubview(contentView, statusLabel);
        ViewAcheron.addSubview(contentView, mainButton);
        mainButton.addAction(() => onSendTapped());
        ViewAcheron.addSubview(contentView, altButton);
        altButton.addAction(() => onRecordTapped());
        updateAppearance();
        // _buttonMode is already record, so this only runs updateButtonVisibility to set the
        // initial button alphas; no content-changed callback fires.
        buttonMode = ButtonMode.record;
    }
    
    /// <summary>
    /// appliedPhase is reset to off so that refreshDictationChrome applies the first phase. With
    /// isPreparing false and an empty transcript, that phase is listening: language label and
    /// waveform at 1, text at 0, main button disabled at 0.35.
    /// </summary>
    void enterDictationMode()
    {
        isPreparing = false;
        transcript = DictationTranscript.empty;
        appliedPhase = DictationPhase.off;
        textView.text = "";
        setEditable(false);
        languageLabel.text = recognitionLanguageCode.ToUpper(CultureInfo.CurrentCulture);
        AutomationProperties.SetName(
            languageLabel,
            recognitionLanguageName
        );
        statusLabel.text = StringAcheron.localized("Preparing dictation…");
        waveformView.isHidden = false;
        // The dictation views are unhidden at alpha 0 so the phase animation can fade them in.
        waveformView.alpha = 0;
        waveformView.barColor = ColorMitra.mitraAccent;
        waveformView.startAnimating();
        languageLabel.isHidden = false;
        languageLabel.alpha = 0;
        statusLabel.isHidden = false;
        statusLabel.alpha = 0;
        mainButton.isHidden = false;
        mainButton.isEnabled = false;
        mainButton.alpha = 0;
        refreshDictationChrome();
        ViewAnimation.animate(0.25, () =>
        {
            altButton.alpha = 0;
        }, () =>
        {
            // If dictation ends during the fade, hiding is skipped so the restored record button
            // stays visible.
            if (isDictating)
            {
                altButton.isHidden = true;
            }
        });
    }
    
    /// <summary>
    /// The isDictating setter has already cleared the flag, so handleButtonMode here sees the
    /// emptied text and returns to record mode, which also refreshes the buttons.
    /// </summary>
    void exitDictationMode()
    {
        isPreparing = false;
        transcript = DictationTranscript.empty;
        appliedPhase = DictationPhase.off;
        textView.text = "";
        setEditable(true);
        textView.pen = textPen;
        textView.isHidden = false;
        textView.alpha = 0;
        attachmentsView.isHidden = false;
        handleButtonMode();
        setNeedsLayout();
        waveformView.animateOut();
        ViewAnimation.animate(0.35, () =>
        {
            textView.alpha = 1;
            waveformView.alpha = 0;
            languageLabel.alpha = 0;
            statusLabel.alpha = 0;
        }, () =>
        {
            // If dictation restarts within the 0.35 s fade, the new session's views must not be
            // hidden.
            if (isDictating)
            {
                return;
            }
            waveformView.stopAnimating();
            waveformView.isHidden = true;
            languageLabel.isHidden = true;
            statusLabel.isHidden = true;
            updateButtonVisibility();
        });
    }
    
    /// <summary>
    /// Updates are ignored outside dictation. The first non-empty transcript moves the phase from
    /// listening to transcribing.
    /// </summary>
    public void setDictationTranscript(DictationTranscript transcript)
    {
        if (!isDictating)
        {
            return;
        }
        this.transcript = transcript;
        textView.text = transcript.combined;
        setNeedsLayout();
        refreshDictationChrome();
    }
    
    public void setDictationPreparing(bool isPreparing)
    {
        if (!isDictating)
        {
            return;
        }
        // Preparing overrides the transcript-based phases until it is cleared.
        this.isPreparing = isPreparing;
        refreshDictationChrome();
    }
    
    void refreshDictationChrome()
    {
        var phase = dictationPhase;
        if (phase == DictationPhase.off || phase == appliedPhase)
        {
            return;
        }
        appliedPhase = phase;
        // Sending from dictation is possible only once a transcript exists. The waveform collapses
        // then to make room for the text.
        mainButton.isEnabled = phase == DictationPhase.transcribing;
        waveformView.setCollapsed(phase == DictationPhase.transcribing);
        setNeedsLayout();
        ViewAnimation.animate(0.35, () =>
        {
            // Worked example for preparing: status label at 1, language label, waveform and text
            // at 0, and the main button dimmed to 0.35.
            statusLabel.alpha = phase == DictationPhase.preparing ? 1 : 0;
            languageLabel.alpha = phase == DictationPhase.listening ? 1 : 0;
            waveformView.alpha = phase == DictationPhase.preparing ? 0 : 1;
            textView.alpha = phase == DictationPhase.transcribing ? 1 : 0;
            mainButton.alpha = phase == DictationPhase.transcribing ? 1.0 : 0.35;
        });
    }
    
    public void updateAudioLevels(List<double> levels)
    {
        waveformView.audioLevels = levels;
    }
    
    /// <summary>
    /// Hit testing is turned off. The first inner TextBox, if any, is also made read-only so it
    /// cannot be edited by keyboard.
    /// </summary>
    void setEditable(bool editable)
    {
        textView.IsHitTestVisible = editable;
        var innerTextBox = textView
            .Children
            .OfType<Microsoft.UI.Xaml.Controls.TextBox>()
            .FirstOrDefault();
        if (innerTextBox != null)
        {
            innerTextBox.IsReadOnly = !editable;
        }
    }
    
    public string text
    {
        get => textView.text;
        // Only this setter recomputes buttonMode; writes made directly to textView.text do not.
        set
        {
            textView.text = value;
            handleButtonMode();
        }
    }
    
    List<ChatAttachment> _attachments = new List<ChatAttachment>();
    
    public List<ChatAttachment> attachments
    {
        get => _attachments;
        // An empty list detaches the strip and stops listening for uploads. A non-empty list
        // updates the strip and resubscribes, so each upload state emission re-runs
        // updateButtonVisibility. For example, the send button enables when the last upload
        // completes.
        set
        {
            var old = _attachments;
            _attachments = value;
            if (value.Count == 0)
            {
                attachmentsView.removeFromSuperview();
                uploadScope.cancel();
            } else
            {
                attachmentsView.setAttachments(value);
                if (attachmentsView.superview == null)
                {
                    ViewAcheron.addSubview(contentView, attachmentsView);
                }
                uploadScope.cancel();
                uploadScope = new();
                Observers
                    .attachments
                    .uploadStatesFlow
                    .sink(uploadScope, (_) =>
                {
                    updateButtonVisibility();
                });
            }
            handleButtonMode();
            var oldHadAttachments = old.Count > 0;
            var nowHasAttachments = value.Count > 0;
            // Going from 1 to 2 attachments fires no callback; only crossing between none and some
            // does.
            if (oldHadAttachments != nowHasAttachments)
            {
                onComposerContentChanged();
            }
            setNeedsLayout();
        }
    }
    
    public void handlePlaceholder()
    {
        
    }
    
    /// <summary>
    /// The composer grows with its text but never exceeds the Units.s(200) cap.
    /// </summary>
    public double anticipatedHeight =>
        Math.Min(textView.anticipatedHeight + Units.s(10) + Units.s(18), Units.s(200));
    
    /// <summary>
    /// Always uses the non-dictation right inset, so the buttons stay aligned with the text frame
    /// in both modes.
    /// </summary>
    public double controlCenterY => textView.composerControlCenterY(
        textFrame(Units.s(56))
    );
    
    Rect textFrame(double rightInset)
    {
        var x = Units.s(8) + contentLeftInset;
        // The text height is capped so the text always fits inside the composer with a margin.
        var h = Math.Min(textView.anticipatedHeight, height - Units.s(26));
        // With attachments the strip takes the top, so the text is pinned near the bottom;
        // otherwise it is centred vertically.
        var y = attachments.Count > 0
            ? height - Units.s(9) - h
            : (height - h) / 2;
        return of(
            x,
            y,
            width - x - rightInset,
            h
        );
    }
    
    public void handleButtonMode()
    {
        if (isDictating)
        {
            return;
        }
        // Whitespace-only text counts as empty and shows the record button.
        buttonMode = text.Trim().Length == 0
            ? ButtonMode.record
            : ButtonMode.send;
    }
    
    public void updateButtonVisibility()
    {
        if (isDictating)
        {
            return;
        }
        var hasText = buttonMode == ButtonMode.send;
        var hasAttachments = attachments.Count > 0;
        var main = hasText || hasAttachments;
        // Sending is also blocked while any attachment is still uploading.
        var ready = attachments.Count == 0 || Observers.attachments.areAllUploadsComplete(attachments);
        // Example: keyboard showing, no text, no attachments means using_ is true and main is
        // false. The main button then shows disabled at 0.35, and the record button fades to 0.
        var using_ = (hasText || isKeyboardShowing) || hasAttachments;
        var showAlt = !using_;
        if (using_)
        {
            mainButton.isHidden = false;
            mainButton.isEnabled = main && ready;
        }
        if (showAlt)
        {
            altButton.isHidden = false;
        }
        altButton.isUserInteractionEnabled = showAlt;
        var mainAlpha = using_ ? (main && ready ? 1.0 : 0.35) : 0.0;
        // When both buttons already match their target state, the animation is skipped but layout
        // is still requested.
        if (mainButton.alpha == mainAlpha
        && mainButton.isHidden == (mainAlpha == 0.0)
        && altButton.alpha == (showAlt ? 1.0 : 0.0)
        && altButton.isHidden == !showAlt)
        {
            setNeedsLayout();
            return;
        }
        ViewAnimation.animate(0.3, () =>
        {
            mainButton.alpha = mainAlpha;
            altButton.alpha = showAlt ? 1.0 : 0.0;
        }, () =>
        {
            // Hiding checks the actual alpha, so a later animation that raised it again keeps the
            // button visible. Dictation skips hiding entirely because it manages the buttons
            // itself.
            if (isDictating)
            {
                return;
            }
            if (mainButton.alpha == 0.0)
            {
                mainButton.isHidden = true;
            }
            if (altButton.alpha == 0.0)
            {
                altButton.isHidden = true;
            }
        });
        setNeedsLayout();
    }
    
    /// <summary>
    /// Built fresh on each read so it picks up the current theme colours.
    /// </summary>
    Pen textPen => new(
        FontDaltalia.regular(14 * Units.S),
        Theme.textTitle
    );
    
    public void updateAppearance()
    {
        textView.pen = textPen;
        textView.placeholderColor = Theme.textSubtle;
        waveformView.barColor = ColorMitra.mitraAccent;
        languageLabel.pen = new(
            FontDaltalia.medium(12 * Units.S),
            Theme.textSubtle,
            Screen.layoutIsRTL ? Alignment.left : Alignment.right
        );
        statusLabel.pen = new(
            FontDaltalia.medium(14 * Units.S),
            Theme.textSubtle,
            Alignment.center
        );
    }
    
    void onTraitChange()
    {
        updateAppearance();
        glass.applyGlass(
            Theme.glassStyle,
            false
        );
    }
    
    public void becomeFirstResponder()
    {
        textView.becomeFirstResponder();
    }
    
    public void resignFirstResponder()
    {
        textView.resignFirstResponder();
    }
    
    public override void layoutSubviews()
    {
        // The corner radius is half the height up to Units.s(24), so a short composer renders as a
        // pill.
        glass.topLeft(0, 0, width, height);
        glass.applyFixedCorners(Math.Min(height / 2, Units.s(24)));
        glass.applyDesktopInputSurface();
        // The strip is laid out even while detached, so it is already in place when attachments
        // arrive.
        attachmentsView.topLeft(
            Units.s(8),
            Units.s(4),
            width - Units.s(16),
            AttachmentsView.stripHeight
        );
        var hasAttachments = attachments.Count > 0;
        var topInset = hasAttachments ? AttachmentsView.stripHeight + Units.s(4) : 0;
        var inputHeight = height - topInset;
        var textLeft = Units.s(8) + contentLeftInset;
        // Units.s(50) at the right is left for the shared button slot.
        var textWidth = width - Units.s(50) - textLeft;
        waveformView.topLeft(
            textLeft,
            topInset + Units.s(8),
            textWidth,
            inputHeight - Units.s(16)
        );
        languageLabel.topLeft(
            textLeft + textWidth - Units.s(28),
            topInset + (inputHeight - Units.s(18)) / 2,
            Units.s(28),
            Units.s(18)
        );
        statusLabel.topLeft(
            textLeft,
            topInset,
            textWidth,
            inputHeight
        );
        // The wider right inset during dictation leaves room for the language label beside the
        // transcript.
        var frame = textFrame(isDictating ? Units.s(102) : Units.s(56));
        textView.topLeft(
            frame.X,
            frame.Y,
            frame.Width,
            frame.Height
        );
        // Both buttons occupy the same frame, centred on the text control; only alpha and hidden
        // state tell them apart.
        mainButton.topRight(0, controlCenterY - Units.s(22), Units.s(44), Units.s(44));
        altButton.topRight(0, controlCenterY - Units.s(22), Units.s(44), Units.s(44));
    }
    
    static string recognitionLanguageCode
    {
        get
        {
            var tag = Daltalia.microphoneLanguage;
            try
            {
                // A culture tag such as "en-US" yields "en". An unrecognised tag is returned
                // unchanged as the label text.
                return CultureInfo.GetCultureInfo(tag).TwoLetterISOLanguageName;
            }
            catch (CultureNotFoundException)
            {
                return tag;
            }
        }
    }
    
    static string recognitionLanguageName
    {
        get
        {
            try
            {
                // Gives the accessible name for the language label, falling back to the code when
                // Language rejects it.
                return new Language(recognitionLanguageCode).DisplayName;
            }
            catch (ArgumentException)
            {
                return recognitionLanguageCode;
            }
        }
    }
}
