/*
 * Renders an assistant chat row in one of three modes: a completed message, a one-line italic
 * thinking status with a dot that rolls along the text, or a fleet status with a worker grid next
 * to the text. load and loadAsThinking reset and configure the shared label, dot, grid and mode
 * flag, and layoutSubviews then places everything from that state after the base layout.
 * RollAnimation drives each roll: on every display-link tick it moves the dot and narrows or
 * widens a compositor clip on the label through setLabelMask, so the visible text ends where the
 * dot is. A call bubble with participant avatars and a ticking elapsed-time label appears above
 * the text when applyCallState gets the call whose id matches the message's call_id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Acheron;
using ParagraphStyle = Acheron.ParagraphStyle;
using Microsoft.UI.Composition;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Hosting;
using Microsoft.UI.Text;
using Windows.Foundation;

namespace IxvoTia
{
    public class AssistantMessageCell : MessageCell
    {
        AudioPlaybackObserver audioPlaybackManager;
        /// <summary>
        /// Raw source text, so copyText strips media links from the unstyled string rather than
        /// from the label. In thinking mode it holds the thinking text or the fleet label instead.
        /// </summary>
        string originalMessageText = "";
        /// <summary>
        /// Currently highlighted ranges. An empty list means the label shows the plain processed
        /// text, which is why clearAnnotationHighlights can return early on it.
        /// </summary>
        List<TextRange> annotationRanges = new List<TextRange>();

        public override BubblePositionHelper.Side bubbleSide => BubblePositionHelper.Side.leading;
        public override double bubblePadH => Units.s(12);
        public override double bubblePadV => Units.s(12);
        /// <summary>
        /// Gap between the end of the thinking text and the dot's leading edge.
        /// </summary>
        static double thinkingLogoTrailingPad => Units.s(5);
        /// <summary>
        /// Dot diameter used for placement maths and before the dot has a measured width.
        /// </summary>
        static double thinkingLogoBaseSize => 13 * Units.S;
        /// <summary>
        /// Held so StopCallTimer can stop it before a restart, when the call ends or when the cell
        /// is reused.
        /// </summary>
        AETimer callTimer;
        readonly AEView callBubble = new AEView();
        readonly List<ImageView> callAvatarViews = new List<ImageView>();
        readonly AEView callAvatarContainer = new AEView
        {
            Background = null,
            IsHitTestVisible = false,
        };
        readonly Label callDurationLabel = new Label();
        /// <summary>
        /// Thin line joining the call bubble to the text bubble. It is inserted at index 0 so it
        /// draws behind every other subview.
        /// </summary>
        readonly ColorView callConnector = new ColorView(ColorAcheron.clear) { IsHitTestVisible = false };
        /// <summary>
        /// Set only by ShowCallBubble, HideCallBubble and prepareForReuse. layoutSubviews lays out
        /// the call section and skips thinking-mode centering while it is true.
        /// </summary>
        public bool isCallVisible { get; private set; }
        public Action onCallTapped;
        readonly TapbackBadge tapbackBadge = new TapbackBadge();

        /// <summary>
        /// Markdown image syntax ![alt](target): group 1 is the alt text and group 2 the target.
        /// </summary>
        static readonly Regex markdownImageRegex = new Regex(@"!\[([^\]]*)\]\(([^)]+)\)");
        /// <summary>
        /// Bare http or https URLs whose path ends in a common image extension, with an optional
        /// query string. Whitespace, quotes, angle brackets and square brackets end the match.
        /// </summary>
        static readonly Regex bareImageRegex = new Regex(@"https?://[^\s""<>\[\]]+\.(?:jpg|jpeg|png|gif|webp)(?:\?[^\s""<>\[\]]*)?");
        /// <summary>
        /// Parentheses or brackets that hold only whitespace, as left behind once a link inside
        /// them has been removed.
        /// </summary>
        static readonly Regex emptyBracketsRegex = new Regex(@"\(\s*\)|\[\s*\]");
        /// <summary>
        /// Lower-case extensions without the dot, compared against the extension of a detected
        /// link's URL path.
        /// </summary>
        static readonly HashSet<string> mediaExts = new HashSet<string> { "mp3", "wav", "m4a", "aac", "ogg", "flac", "mp4", "mov", "m4v" };

        /// <summary>
        /// True from loadAsThinking until the next load, finishRetract or prepareForReuse. It
        /// switches layoutSubviews between the thinking layout and placing a finished fleet grid at
        /// the last character.
        /// </summary>
        bool isThinkingMode;
        ThinkingDotView thinkingLogoView;
        FleetGridView fleetGridView;
        /// <summary>
        /// Fleet mode follows from whether a grid exists, so removeFleetGrid, or clearing the
        /// field, is the only way out of it.
        /// </summary>
        bool isFleetMode => fleetGridView != null;

        /// <summary>
        /// Roll in progress, or null. While it is set, layoutSubviews leaves the dot alone so
        /// layout does not fight the animation.
        /// </summary>
        RollAnimation rollAnim;
        /// <summary>
        /// Durations in seconds; a reveal runs with ease-out and an erase with ease-in.
        /// </summary>
        const double rollRevealDuration = 0.45;
        const double rollEraseDuration = 0.30;
        /// <summary>
        /// Last width passed to setLabelMask, where null means no clip. rollErase reads it so an
        /// erase that interrupts a reveal starts from the width that is already visible.
        /// </summary>
        double? labelMaskWidth;

        /// <summary>
        /// Sets up the z-order once: the connector at the back, the call bubble just below the text
        /// bubble, and the tapback badge added last so it sits on top.
        /// </summary>
        public AssistantMessageCell()
        {
            callBubble.isHidden = true;
            callBubble.addSubview(callAvatarContainer);
            callBubble.addSubview(callDurationLabel);
            callBubble.addAction(HandleCallBubbleTap);

            // Index 0 puts the connector behind both bubbles, so its ends can tuck under them.
            contentView.insertSubview(callConnector, 0);
            // Inserting at bubbleView's index places the call bubble directly beneath the text
            // bubble.
            contentView.insertSubview(callBubble, contentView.subviews.IndexOf(bubbleView));

            tapbackBadge.addAction(HandleTapbackBadgeTap);
            contentView.addSubview(tapbackBadge);
        }

        /// <summary>
        /// Returns a reused cell to normal message mode before the base load runs. The thinking
        /// dot, grid and roll are removed, and the label goes back to unlimited lines after being
        /// single-line for thinking.
        /// </summary>
        public void load(Message message, IndexPath indexPath, Action<Message> onReplyToMessage,
                         AudioPlaybackObserver audioPlaybackManager, BubblePosition bubblePosition, double topPad, Size? intrinsicLabelSize = null, ReplyContext replyContext = null)
        {
            removeThinkingLogo();
            removeFleetGrid();
            isThinkingMode = false;
            messageLabel.numberOfLines = 0;
            this.audioPlaybackManager = audioPlaybackManager;
            originalMessageText = message.message;
            loadBase(message, indexPath, bubblePosition, onReplyToMessage, topPad, intrinsicLabelSize, replyContext);
            tapbackBadge.load(message.tapback, message.id);
            // A completed message whose fleet is still running keeps a grid. It is configured
            // without the expand animation, and layoutSubviews places it after the last character
            // because isThinkingMode is false here.
            if (message.status == "completed" && message.fleetInProgress)
            {
                var fleet = new FleetGridView();
                contentView.addSubview(fleet);
                fleetGridView = fleet;
                fleet.configure(message.fleetWorkerCount, message.fleet?.done ?? 0, animatedExpand: false);
                fleet.startAnimating();
            }
        }

        /// <summary>
        /// If text was showing and there is no grid, the dot first rolls back over the text to
        /// erase it. Either way the indicators then fade and finishRetract clears the label before
        /// completion runs.
        /// </summary>
        public void retractThinking(bool hadText, Action completion)
        {
            if (hadText && !isFleetMode)
                rollErase(() => retractThinkingText(completion));
            else
                retractThinkingText(completion);
        }

        /// <summary>
        /// Shared end of both retract paths: the dot, grid, clip and label text are cleared, and
        /// only then is control handed back through completion.
        /// </summary>
        void finishRetract(Action completion)
        {
            removeThinkingLogo();
            removeFleetGrid();
            isThinkingMode = false;
            messageLabel.attributedText = null;
            setLabelMask(null);
            completion();
        }

        /// <summary>
        /// Configures the cell as a transparent one-line status without calling loadBase. The text
        /// change depends on what is present: with both previousText and thinkingText the old text
        /// rolls away and the new one rolls in; with only new text and shouldAnimateWrite it rolls
        /// in from blank; with only new text otherwise it is set at once. With only old text and an
        /// existing dot it rolls away to blank, and with neither a blank line appears with a
        /// fading-in dot.
        /// </summary>
        public void loadAsThinking(Message message, string thinkingText,
                                   IndexPath indexPath, BubblePosition bubblePosition, double topPad,
                                   string previousText, bool shouldAnimateWrite)
        {
            // The message is set directly, and the reply and tapback handlers are cleared so a
            // thinking row has neither.
            this.message = message;
            isThinkingMode = true;
            onReply = null;
            onTapback = null;
            tapbackBadge.load(null, null);
            audioPlaybackManager = null;
            originalMessageText = thinkingText ?? "";

            bubbleView.fillColor = ColorAcheron.clear;
            bubbleView.borderColor = ColorAcheron.clear;
            timestampView.alpha = 0;

            HideCallBubble();
            hideReplyPreview();
            setBubblePosition(bubblePosition);

            messageLabel.numberOfLines = 1;
            labelIntrinsicSize = new Size(0, 0);
            this.topPad = topPad;

            // Fleet progress takes over the whole display; loadAsFleet handles the text, fades out
            // the dot and sets up the grid.
            if (message.fleetInProgress)
            {
                loadAsFleet(message, message.fleetWorkerCount, thinkingText);
                return;
            }

            // A grid left from a finished fleet collapses before removing itself. The field is
            // cleared first so isFleetMode is false at once, while the closure keeps the view
            // alive until the collapse ends.
            var finished = fleetGridView;
            if (finished != null)
            {
                fleetGridView = null;
                finished.collapse(() => finished.removeFromSuperview());
            }

            if (!string.IsNullOrEmpty(thinkingText))
            {
                var newAttr = processThinkingMessage(thinkingText);

                // ensureThinkingLogo creates the dot hidden; it shows when it is placed at the
                // text end or when a roll starts.
                if (thinkingLogoView == null)
                    ensureThinkingLogo();

                if (!string.IsNullOrEmpty(previousText))
                {
                    // Show previous text, then roll transition to new text
                    messageLabel.attributedText = processThinkingMessage(previousText);
                    // Layout runs before the dot is placed so the label width and origin reflect
                    // the old text.
                    layoutNow();
                    positionLogoAtEndOfText();
                    rollTransition(newAttr);
                }
                else if (shouldAnimateWrite)
                {
                    // First text arrives: roll reveal from blank
                    rollReveal(newAttr);
                }
                else
                {
                    messageLabel.attributedText = newAttr;
                    setLabelMask(null);
                    layoutNow();
                    positionLogoAtEndOfText();
                    thinkingLogoView?.startBreathing();
                }
            }
            else if (!string.IsNullOrEmpty(previousText) && thinkingLogoView != null)
            {
                // Thinking text cleared: roll erase from text to blank
                messageLabel.attributedText = processThinkingMessage(previousText);
                layoutNow();
                positionLogoAtEndOfText();
                rollErase(() =>
                {
                    // After the erase the label keeps a clear space in body font, so it still has
                    // a line to size against while showing nothing.
                    messageLabel.attributedText = blankLine();
                    setLabelMask(null);
                    layoutNow();
                    thinkingLogoView?.startBreathing();
                });
            }
            else
            {
                // showThinkingLogo returns early if a dot already exists, so only a new dot fades
                // in here.
                messageLabel.attributedText = blankLine();
                showThinkingLogo();
            }
        }

        /// <summary>
        /// A single space in the body font with a clear colour: invisible, but still one line of
        /// text.
        /// </summary>
        static AttributedString blankLine() => new AttributedString(" ", new TextAttributes
        {
            font = MessageTextProcessor.bodyFont,
            color = ColorAcheron.clear,
        });

        /// <summary>
        /// Forces layout to run synchronously so the frames read right after it (labelOrigin, label
        /// width and height) are current.
        /// </summary>
        void layoutNow()
        {
            setNeedsLayout();
            layoutIfNeeded();
        }

        public override void showTapback(Message message)
        {
            base.showTapback(message);
            tapbackBadge.load(message.tapback, message.id);
        }

        /// <summary>
        /// Assistant bubble colours for normal messages; loadAsThinking sets them to clear.
        /// </summary>
        public override void didConfigure(Message message)
        {
            bubbleView.fillColor = Theme.backAssistant;
            bubbleView.borderColor = Theme.separator;
        }

        public override string copyText() => stringWithoutMediaURLs(originalMessageText);

        /// <summary>
        /// Applies only to completed messages outside thinking mode. A message without a call_id,
        /// or an empty range list, clears existing highlights instead.
        /// </summary>
        public void applyAnnotationRanges(List<TextRange> ranges)
        {
            if (isThinkingMode || message is not { } m || m.status != "completed") return;
            if (string.IsNullOrEmpty(m.call_id) || ranges.Count == 0)
            {
                clearAnnotationHighlights();
                return;
            }
            annotationRanges = ranges;
            // Styling always starts from processedAttributedText, not from the label's current
            // text, so a second call replaces the earlier highlights.
            messageLabel.attributedText = MessageTextProcessor.applyAnnotationStyling(m.processedAttributedText(), ranges);
            labelIntrinsicSize = new Size(0, 0);
            setNeedsLayout();
        }

        public void clearAnnotationHighlights()
        {
            if (annotationRanges.Count == 0) return;
            // The list is reset before the message check, so the highlight state is cleared even
            // when no message is loaded.
            annotationRanges = new List<TextRange>();
            if (message is not { } m) return;
            messageLabel.attributedText = m.processedAttributedText();
            labelIntrinsicSize = new Size(0, 0);
            setNeedsLayout();
        }

        /// <summary>
        /// Resets thinking, fleet, call and tapback state. Avatar views are removed from their
        /// container because the container stays in the reused cell.
        /// </summary>
        public override void prepareForReuse()
        {
            base.prepareForReuse();
            removeThinkingLogo();
            removeFleetGrid();
            isThinkingMode = false;
            tapbackBadge.load(null, null);

            StopCallTimer();
            callBubble.isHidden = true;
            isCallVisible = false;
            callDurationLabel.text = null;
            callConnector.isHidden = true;
            foreach (var v in callAvatarViews)
                v.removeFromSuperview();
            callAvatarViews.Clear();
            onCallTapped = null;

            originalMessageText = "";
            annotationRanges = new List<TextRange>();
        }

        /// <summary>
        /// The call bubble shows only when activeCall's id equals this message's call_id; every
        /// other case hides it, shows the timestamp and stops the timer. Calling again for the same
        /// call rebuilds the avatars and restarts the timer, while ShowCallBubble does nothing the
        /// second time.
        /// </summary>
        public void applyCallState(ConversationStruct activeCall)
        {
            if (message is not { } m || string.IsNullOrEmpty(m.call_id))
            {
                HideCallBubble();
                timestampView.isHidden = false;
                StopCallTimer();
                setNeedsLayout();
                return;
            }

            if (activeCall is { } call && call.id == m.call_id)
            {
                PopulateCallAvatars(call);
                ShowCallBubble();
                StartCallTimer(call);
            }
            else
            {
                HideCallBubble();
                timestampView.isHidden = false;
                StopCallTimer();
            }

            setNeedsLayout();
        }

        /// <summary>
        /// Builds avatars in order: caller, own avatar if joined, other participants, then people
        /// announced as joined in the transcript. shownE164s removes duplicates only from the
        /// transcript entries; the caller is never added to it.
        /// </summary>
        void PopulateCallAvatars(ConversationStruct call)
        {
            foreach (var v in callAvatarViews)
                v.removeFromSuperview();
            callAvatarViews.Clear();

            var shownE164s = new HashSet<string>();

            // Each avatar is inserted at index 0 of the container, so later avatars sit beneath
            // earlier ones and the caller's is drawn on top where they overlap.
            var callerImageView = makeCallAvatarView();
            Contact.setProfileImage(new Call(call), callerImageView);
            callAvatarViews.Add(callerImageView);

            // Add our own avatar if we're in the call
            if (call.body.flags?.joined == true)
            {
                var myImageView = makeCallAvatarView();
                // Your own number is recorded in shownE164s only when it normalises and matches a
                // contact.
                var myE164 = StringDaltalia.toE164(Observers.user.phoneNumber);
                if (myE164 != null && Observers.contacts.contact(myE164) is { } myContact)
                {
                    Contact.setProfileImage(myContact, myImageView);
                    shownE164s.Add(myE164);
                }
                else
                {
                    // The generated image uses your name, or your phone number when the name is
                    // empty.
                    var myName = Observers.user.name.Length == 0 ? Observers.user.phoneNumber : Observers.user.name;
                    myImageView.image = ProfileImages.generateProfileImage(myName);
                }
                callAvatarViews.Add(myImageView);
            }

            // Add other participants
            foreach (var participantPhone in call.body.otherParticipants ?? new List<string>())
            {
                // If normalising returns null, the raw phone string is used both as the lookup key
                // and as the duplicate key.
                var e164 = StringDaltalia.toE164(participantPhone) ?? participantPhone;
                shownE164s.Add(e164);
                var imageView = makeCallAvatarView();
                if (Observers.contacts.contact(e164) is { } contact)
                    Contact.setProfileImage(contact, imageView);
                else
                    imageView.image = ProfileImages.generateProfileImage(participantPhone);
                callAvatarViews.Add(imageView);
            }

            // Add transcript participants not already shown
            foreach (var line in (call.body.transcript?.Select(l => l.asDaltaliaLine)) ?? Array.Empty<DaltaliaLine>())
            {
                // Only joined announcements that carry a participant phone add an avatar.
                if (line.isAnnouncement && line.announcement_type == "joined" && line.participant_phone is { } phone)
                {
                    var e164 = StringDaltalia.toE164(phone) ?? phone;
                    // HashSet.Add returns false for a number already present, so each transcript
                    // number adds at most one avatar and skips participants already listed.
                    if (shownE164s.Add(e164))
                    {
                        var imageView = makeCallAvatarView();
                        Contact.setProfileImage(phone, imageView);
                        callAvatarViews.Add(imageView);
                    }
                }
            }
        }

        ImageView makeCallAvatarView()
        {
            var iv = new ImageView { contentMode = ImageView.ContentMode.scaleAspectFill };
            // Avatars live in callAvatarContainer, so clearing them means removing each view and
            // then clearing the list.
            callAvatarContainer.insertSubview(iv, 0);
            return iv;
        }

        /// <summary>
        /// Each avatar shifts by size minus overlap. With Units.S = 1 that is 28 − 8 = 20, giving x
        /// = 0, 20, 40 for three avatars; half-size corners make each one round.
        /// </summary>
        void layoutCallAvatars()
        {
            var size = 28 * Units.S;
            var overlap = 8 * Units.S;
            for (int i = 0; i < callAvatarViews.Count; i++)
            {
                callAvatarViews[i].left(i * (size - overlap), 0, size, size);
                callAvatarViews[i].cornerRadius = size / 2;
            }
        }

        void HandleCallBubbleTap() => onCallTapped?.Invoke();

        void HandleTapbackBadgeTap()
        {
            // Opens the tapback picker anchored to the bubble, with an empty item list.
            if (message is { } m) onTapback?.Invoke(m, bubbleView, new List<TapbackPicker.Item>());
        }

        /// <summary>
        /// The guards make Show and Hide idempotent. Hide also clears the duration text and avatars
        /// so a later show starts empty.
        /// </summary>
        void ShowCallBubble()
        {
            if (!callBubble.isHidden) return;
            callBubble.isHidden = false;
            callConnector.isHidden = false;
            isCallVisible = true;
        }

        void HideCallBubble()
        {
            if (callBubble.isHidden) return;
            callBubble.isHidden = true;
            callConnector.isHidden = true;
            isCallVisible = false;
            callDurationLabel.text = null;
            foreach (var v in callAvatarViews)
                v.removeFromSuperview();
            callAvatarViews.Clear();
        }

        /// <summary>
        /// Any earlier timer is stopped first. A call with no start time gets a fixed "--:--" and
        /// no timer; otherwise the callback recomputes elapsed time from the fixed start on each
        /// fire.
        /// </summary>
        void StartCallTimer(ConversationStruct call)
        {
            StopCallTimer();
            Date startedAt;
            if (call.startedAt is { } d)
                startedAt = d;
            else
            {
                SetCallDurationText("--:--");
                return;
            }
            var timer = new AETimer();
            timer.configure(1, () => SetCallDurationText(MessageElapsedText(startedAt)));
            timer.start();
            callTimer = timer;
        }

        void StopCallTimer()
        {
            callTimer?.stop();
            callTimer = null;
        }

        /// <summary>
        /// Unchanged text skips the work. Layout is requested only while visible, because the
        /// duration label's measured width sets the call bubble's width.
        /// </summary>
        void SetCallDurationText(string text)
        {
            if (callDurationLabel.text == text) return;
            callDurationLabel.text = text;
            if (isCallVisible) setNeedsLayout();
        }

        /// <summary>
        /// A start time later than now (negative elapsed) shows "0s" instead of a negative value.
        /// </summary>
        static string MessageElapsedText(Date since)
        {
            var elapsed = new Date().timeIntervalSince(since);
            if (elapsed < 0) return "0s";
            return formatDuration(elapsed);
        }

        /// <summary>
        /// Truncates to whole seconds and drops zero parts: 3725 gives "1h 2m 5s", 3600 gives "1h",
        /// 59.9 gives "59s", and 0 gives "0s" because seconds are kept when no other part was
        /// added.
        /// </summary>
        static string formatDuration(double duration)
        {
            var total = (int)duration;
            var h = total / 3600;
            var m = (total % 3600) / 60;
            var s = total % 60;
            var parts = new List<string>();
            if (h > 0) parts.Add($"{h}h");
            if (m > 0) parts.Add($"{m}m");
            if (s > 0 || parts.Count == 0) parts.Add($"{s}s");
            return string.Join(" ", parts);
        }

        /// <summary>
        /// Removes markdown images, bare image URLs and detected links to audio or video files,
        /// then empty brackets, then trims the ends. For example "Look ![cat](c.png) here" becomes
        /// "Look  here"; the inner double space stays, since Trim affects only the ends.
        /// </summary>
        static string stringWithoutMediaURLs(string text)
        {
            var result = markdownImageRegex.Replace(text, "");
            result = bareImageRegex.Replace(result, "");
            // Links are removed from last to first, so each removal leaves earlier ranges'
            // locations valid.
            foreach (var link in Enumerable.Reverse(Message.detectedLinks(result)))
            {
                var (nsRange, url) = link;
                // A URL that does not parse as absolute gets an empty extension, which is not in
                // mediaExts, so it stays.
                var ext = Uri.TryCreate(url, UriKind.Absolute, out var uri)
                    ? System.IO.Path.GetExtension(uri.AbsolutePath).TrimStart('.').ToLowerInvariant()
                    : "";
                if (mediaExts.Contains(ext))
                    result = result.Remove(nsRange.location, nsRange.length);
            }
            // Runs after link removal so that "[clip]()" left by a removed target loses its empty
            // "()".
            result = emptyBracketsRegex.Replace(result, "");
            return result.Trim();
        }

        /// <summary>
        /// Switches the status row to fleet display. Any roll and clip are cancelled, the dot fades
        /// out, the label shows the fleet label (or the fallback, or a blank line), and the grid is
        /// reused or created.
        /// </summary>
        void loadAsFleet(Message message, int workers, string fallbackText)
        {
            rollAnim?.cancel();
            rollAnim = null;
            setLabelMask(null);

            var currentLogo = thinkingLogoView;
            if (currentLogo != null)
            {
                thinkingLogoView = null;
                currentLogo.stopAnimating();
                // The field is cleared before the 0.2-second fade, so the rest of the cell treats
                // the dot as gone while it is still fading.
                Tween.run(0.2, t => currentLogo.alpha = 1 - t, _ => currentLogo.removeFromSuperview());
            }

            // A non-empty fleet label wins; otherwise fallbackText is used, or "" when that is
            // null, which gives a blank line below.
            var text = message.fleet?.label is { Length: > 0 } fleetLabel ? fleetLabel : fallbackText ?? "";
            originalMessageText = text;
            messageLabel.attributedText = text.Length == 0 ? blankLine() : processThinkingMessage(text);

            // Only a newly created grid animates its expansion; an existing one is just
            // reconfigured with the new worker and done counts.
            bool addedGrid = fleetGridView == null;
            var fleet = fleetGridView ?? new FleetGridView();
            if (addedGrid)
            {
                contentView.addSubview(fleet);
                fleetGridView = fleet;
            }

            fleet.configure(workers, message.fleet?.done ?? 0, animatedExpand: addedGrid);
            fleet.startAnimating();
            layoutNow();
        }

        void removeFleetGrid()
        {
            fleetGridView?.stopAnimating();
            fleetGridView?.removeFromSuperview();
            fleetGridView = null;
        }

        /// <summary>
        /// Thinking style: the body font in italic, the assistant text colour at 65% opacity, and 4
        /// units of line spacing.
        /// </summary>
        static AttributedString processThinkingMessage(string text)
        {
            var baseFont = MessageTextProcessor.bodyFont;
            return new AttributedString(text, new TextAttributes
            {
                font = new Font(baseFont.family, baseFont.size, baseFont.weight, Windows.UI.Text.FontStyle.Italic),
                color = Theme.textAssistant.alpha(0.65),
                paragraph = new ParagraphStyle { lineSpacing = Units.s(4) },
            });
        }

        /// <summary>
        /// The label's frame is relative to bubbleView. Adding the bubble's origin gives
        /// contentView coordinates, which is where the dot and grid live.
        /// </summary>
        Windows.Foundation.Point labelOrigin
            => new Windows.Foundation.Point(
                bubbleView.frame.X + messageLabel.frame.X,
                bubbleView.frame.Y + messageLabel.frame.Y);

        /// <summary>
        /// Centres the dot on the given point, using its current width once it has one and the base
        /// size before that.
        /// </summary>
        void placeLogo(ThinkingDotView logo, double centerX, double centerY)
        {
            var size = logo.width > 0 ? logo.width : thinkingLogoBaseSize;
            logo.topLeft(centerX - size / 2, centerY - size / 2, size, size);
        }

        double logoCenterX(ThinkingDotView logo) => logo.frame.X + logo.frame.Width / 2;

        /// <summary>
        /// Unlike ensureThinkingLogo, this creates the dot visible: it starts breathing at the
        /// label's leading edge and fades in over 0.2 seconds.
        /// </summary>
        void showThinkingLogo()
        {
            if (thinkingLogoView != null) return;
            var baseSize = thinkingLogoBaseSize;
            var logo = new ThinkingDotView(baseSize);
            logo.alpha = 0;
            contentView.addSubview(logo);
            thinkingLogoView = logo;
            layoutNow();
            var origin = labelOrigin;
            // In RTL the start is the label's right edge; in LTR it is the left edge. Either way
            // the dot's own edge lines up with the label edge.
            var startX = Screen.layoutIsRTL
                ? origin.X + messageLabel.width - baseSize / 2
                : origin.X + baseSize / 2;
            var centerY = origin.Y + messageLabel.height / 2;
            placeLogo(logo, startX, centerY);
            logo.startBreathing();
            Tween.run(0.2, t => logo.alpha = t);
        }

        /// <summary>
        /// Creates the dot hidden and without breathing at the leading edge. It becomes visible
        /// when a roll or positionLogoAtEndOfText places it.
        /// </summary>
        void ensureThinkingLogo()
        {
            if (thinkingLogoView != null) return;
            var baseSize = thinkingLogoBaseSize;
            var logo = new ThinkingDotView(baseSize);
            logo.isHidden = true;
            contentView.addSubview(logo);
            thinkingLogoView = logo;
            layoutNow();
            var origin = labelOrigin;
            var startX = Screen.layoutIsRTL
                ? origin.X + messageLabel.width - baseSize / 2
                : origin.X + baseSize / 2;
            var centerY = origin.Y + messageLabel.height / 2;
            placeLogo(logo, startX, centerY);
        }

        /// <summary>
        /// Places the dot just after the text and makes it visible. In LTR with origin.X = 20, text
        /// width 100, pad 5 and size 13, the centre is 20 + 100 + 5 + 6.5 = 131.5.
        /// </summary>
        void positionLogoAtEndOfText()
        {
            var logo = thinkingLogoView;
            if (logo == null) return;
            var origin = labelOrigin;
            var logoSize = thinkingLogoBaseSize;
            var centerX = Screen.layoutIsRTL
                ? origin.X + messageLabel.width - thinkingTextEndX() - thinkingLogoTrailingPad - logoSize / 2
                : origin.X + thinkingTextEndX() + thinkingLogoTrailingPad + logoSize / 2;
            placeLogo(logo, centerX, origin.Y + messageLabel.height / 2);
            logo.isHidden = false;
        }

        /// <summary>
        /// Uses the text's unwrapped width clamped to the label width, so text wider than the label
        /// puts the dot at the label's edge.
        /// </summary>
        double thinkingTextEndX()
        {
            var textWidth = messageLabel.attributedText?.size(double.PositiveInfinity).Width ?? 0;
            return Math.Min(textWidth, messageLabel.width);
        }

        /// <summary>
        /// Cancelling the roll here means its onComplete never runs. The clip is also removed so
        /// the label is fully visible again.
        /// </summary>
        void removeThinkingLogo()
        {
            rollAnim?.cancel();
            rollAnim = null;
            setLabelMask(null);
            thinkingLogoView?.stopAnimating();
            thinkingLogoView?.removeFromSuperview();
            thinkingLogoView = null;
        }

        // Compositor geometric clip on the label's visual tree.
        void setLabelMask(double? width)
        {
            // width is how much of the label stays visible from its left edge, and the right inset
            // hides the rest. For a 200-wide label and width 60 the inset is 140; null removes the
            // clip entirely.
            labelMaskWidth = width;
            var visual = ElementCompositionPreview.GetElementVisual(messageLabel);
            if (width is not { } w)
            {
                visual.Clip = null;
                return;
            }
            // An existing InsetClip is reused, so each animation frame only changes RightInset.
            var inset = visual.Clip as InsetClip;
            if (inset == null)
            {
                inset = visual.Compositor.CreateInsetClip();
                visual.Clip = inset;
            }
            inset.RightInset = (float)Math.Max(0, messageLabel.width - w);
        }

        /// <summary>
        /// In LTR the new text is set at once but clipped to zero width. The dot then rolls from
        /// where it is to the text's end, widening the clip behind it. Without a dot, completion
        /// runs straight away.
        /// </summary>
        void rollReveal(AttributedString text, Action completion = null)
        {
            var done = completion ?? (() => { });
            var logo = thinkingLogoView;
            if (logo == null) { done(); return; }

            // RTL: plain text swap.
            if (Screen.layoutIsRTL)
            {
                messageLabel.attributedText = text;
                setLabelMask(null);
                layoutNow();
                positionLogoAtEndOfText();
                logo.startBreathing();
                done();
                return;
            }

            // The roll continues from the dot's current angle. Breathing is frozen so the dot's
            // width, which the tick uses as its radius, stays steady while rolling.
            var startRotation = logo.rotationRadians;
            logo.freezeBreathingScale();

            messageLabel.attributedText = text;
            layoutNow();
            var origin = labelOrigin;
            var baseSize = thinkingLogoBaseSize;
            // The target matches positionLogoAtEndOfText's LTR formula, so the dot ends exactly
            // where layout would place it.
            var textWidth = Math.Min(text.size(double.PositiveInfinity).Width,
                                     messageLabel.width);
            var endX = origin.X + textWidth + thinkingLogoTrailingPad + baseSize / 2;
            // Placed at its current x but re-centred vertically on the label, which may have
            // changed height with the new text.
            placeLogo(logo, logoCenterX(logo), origin.Y + messageLabel.height / 2);
            logo.isHidden = false;

            // Zero width hides the new text until the roll uncovers it.
            setLabelMask(0);
            rollAnim?.cancel();
            rollAnim = new RollAnimation(this, rollRevealDuration,
                logoCenterX(logo), endX, startRotation,
                labelOriginX: origin.X, isRevealing: true, logo: logo,
                onComplete: () =>
                {
                    setLabelMask(null);
                    thinkingLogoView?.startBreathing();
                    rollAnim = null;
                    done();
                });
        }

        /// <summary>
        /// In LTR the dot rolls back to the label's leading edge while the clip narrows to its left
        /// side, hiding the text. RTL and a missing dot skip straight to completion.
        /// </summary>
        void rollErase(Action completion)
        {
            var logo = thinkingLogoView;
            if (logo == null) { completion(); return; }

            // RTL: skip the roll animation entirely.
            if (Screen.layoutIsRTL)
            {
                setLabelMask(null);
                completion();
                return;
            }

            var startRotation = logo.rotationRadians;
            logo.freezeBreathingScale();

            var origin = labelOrigin;
            var baseSize = thinkingLogoBaseSize;
            var currentLogoCenterX = logoCenterX(logo);

            // With no clip yet, the clip starts at the dot's left edge. With the earlier numbers,
            // 131.5 − 6.5 − 20 = 105, which is the text width plus the pad, so nothing visibly
            // jumps. A clip left by an interrupted reveal is kept as it is.
            if (labelMaskWidth == null)
                setLabelMask(Math.Max(0, currentLogoCenterX - baseSize / 2 - origin.X));

            rollAnim?.cancel();
            // The end point puts the dot's left edge on the label origin, so the clip reaches zero
            // at the end.
            rollAnim = new RollAnimation(this, rollEraseDuration,
                currentLogoCenterX, origin.X + baseSize / 2, startRotation,
                labelOriginX: origin.X, isRevealing: false, logo: logo,
                onComplete: () =>
                {
                    rollAnim = null;
                    completion();
                });
        }

        void rollTransition(AttributedString text)
        {
            rollErase(() => rollReveal(text));
        }

        void retractThinkingText(Action completion)
        {
            // OfType drops whichever indicator is null, so the fade covers only the dot and grid
            // that exist.
            var indicators = new AEView[] { thinkingLogoView, fleetGridView }.OfType<AEView>().ToList();
            if (indicators.Count == 0)
            {
                finishRetract(completion);
                return;
            }
            // Fades the dot and grid together over 0.4 seconds before clearing everything.
            Tween.run(0.4, t =>
            {
                foreach (var indicator in indicators)
                    indicator.alpha = 1 - t;
            }, _ => finishRetract(completion));
        }

        /// <summary>
        /// Runs after the base layout and corrects positions by mode: thinking centering with grid
        /// and dot placement, the call section above the text, the tapback badge, and a finished
        /// fleet grid after the last character.
        /// </summary>
        public override void layoutSubviews()
        {
            base.layoutSubviews();

            bubbleView.borderWidth = Units.s(0.5);

            callBubble.backgroundColor = Theme.backCall;
            callConnector.backgroundColor = Theme.textAssistant.alpha(0.35);

            // A thinking row sits vertically centred in the cell, 2 units above centre; with a
            // call showing, the call layout below decides the position instead.
            if (isThinkingMode && !isCallVisible)
            {
                var boxH = bubbleView.height;
                bubbleView.topLeft(
                    bubbleView.leadingEdge,
                    (contentView.height - boxH) / 2 - Units.s(2),
                    bubbleView.width, boxH);

                // During thinking the grid follows the measured text end on one line; in RTL it
                // sits to the left of the text.
                if (fleetGridView is { } fleet)
                {
                    var dot = FleetGridView.squareSize;
                    var origin = labelOrigin;
                    var textEdge = Screen.layoutIsRTL
                        ? origin.X + messageLabel.width - thinkingTextEndX() - FleetGridView.textGap - dot
                        : origin.X + thinkingTextEndX() + FleetGridView.textGap;
                    fleet.topLeft(textEdge, origin.Y + (messageLabel.height - dot) / 2, dot, dot);
                }

                // A whitespace-only label, such as blankLine's single space, keeps the dot at the
                // leading edge; real text puts it after the text.
                if (rollAnim == null && thinkingLogoView is { } logo && !logo.isHidden)
                {
                    var origin = labelOrigin;
                    if (string.IsNullOrWhiteSpace(messageLabel.attributedText?.@string))
                    {
                        var centerX = Screen.layoutIsRTL
                            ? origin.X + messageLabel.width - thinkingLogoBaseSize / 2
                            : origin.X + thinkingLogoBaseSize / 2;
                        placeLogo(logo, centerX, origin.Y + messageLabel.height / 2);
                    }
                    else
                    {
                        positionLogoAtEndOfText();
                    }
                }
            }

            // Sizes the call bubble from its contents. With Units.S = 1 and three avatars, stackW
            // = 84 − 16 = 68, so the width is 8 + 68 + 10 + duration width + 10.
            if (isCallVisible)
            {
                var avatarSize = 28 * Units.S;
                var callBubbleH = avatarSize + Units.s(16);
                var overlap = 8 * Units.S;
                var stackW = callAvatarViews.Count * avatarSize - Math.Max(0, callAvatarViews.Count - 1) * overlap;

                // Consolas is monospaced, so the ticking digits keep a steady width.
                callDurationLabel.pen = new Pen(
                    new Font(new Microsoft.UI.Xaml.Media.FontFamily("Consolas"), 14 * Units.S, FontWeights.Medium, Windows.UI.Text.FontStyle.Normal),
                    Theme.textAssistant,
                    Screen.layoutIsRTL ? Alignment.left : Alignment.right);
                var durW = Math.Ceiling(callDurationLabel.pen.size(callDurationLabel.text ?? "").Width);

                var callBubbleX = Units.s(16);
                callBubble.topLeft(callBubbleX, topPad,
                    Units.s(8) + stackW + Units.s(10) + durW + Units.s(10), callBubbleH);
                callBubble.cornerRadius = Units.s(12);
                callAvatarContainer.left(Units.s(8), 0, stackW, avatarSize);
                callDurationLabel.left(Units.s(8) + stackW + Units.s(10), 0, durW, callBubbleH);
                layoutCallAvatars();

                // Pushes the text bubble to at least 24 units below the call bubble and never
                // moves it up.
                var textTop = Math.Max(
                    bubbleView.topEdge,
                    callBubble.bottomEdge + Units.s(24));
                bubbleView.topLeft(bubbleView.leadingEdge, textTop, bubbleView.width, bubbleView.height);

                // The connector runs from 6 units below the call bubble to 2 units inside the text
                // bubble's top (−6 + 8). It is centred on x = 30 within the call bubble by
                // subtracting half its 2.5 width.
                var connectorWidth = Units.s(2.5);
                var lineTop = callBubble.bottomEdge + Units.s(6);
                var lineBottom = bubbleView.topEdge - Units.s(6) + Units.s(8);
                callConnector.topLeft(callBubbleX + Units.s(30) - Units.s(1.25),
                    lineTop, connectorWidth, Math.Max(0, lineBottom - lineTop));
                callConnector.cornerRadius = Units.s(1.25);
            }

            // A 36-unit square centred 4 units inside the bubble's top trailing corner.
            tapbackBadge.topLeft(
                bubbleView.trailingEdge - Units.s(22),
                bubbleView.topEdge - Units.s(22),
                Units.s(36), Units.s(36));

            // For a completed message with a running fleet, the grid follows the last laid-out
            // character, so it sits correctly on multi-line text.
            if (!isThinkingMode && fleetGridView is { } completeFleet && messageLabel.lastCharacterRect is { } last)
            {
                var dot = FleetGridView.squareSize;
                var origin = labelOrigin;
                var x = Screen.layoutIsRTL
                    ? origin.X + last.Left - FleetGridView.textGap - dot
                    : origin.X + last.Right + FleetGridView.textGap;
                completeFleet.topLeft(x, origin.Y + last.Top + last.Height / 2 - dot / 2, dot, dot);
            }
        }

        /// <summary>
        /// Drives one roll with a display link. Each tick eases the dot's centre from startX to
        /// endX, turns it by distance travelled over radius (a roll without slipping), and clips
        /// the label at the dot's left edge.
        /// </summary>
        sealed class RollAnimation
        {
            readonly AssistantMessageCell cell;
            readonly double duration, startX, endX, startRotation, labelOriginX;
            readonly bool isRevealing;
            readonly ThinkingDotView logo;
            readonly Action onComplete;
            /// <summary>
            /// Taken from the same DisplayLink clock the ticks read, so elapsed time is consistent.
            /// </summary>
            readonly double startTime;
            DisplayLink displayLink;

            public RollAnimation(AssistantMessageCell cell, double duration, double startX, double endX,
                                 double startRotation, double labelOriginX, bool isRevealing,
                                 ThinkingDotView logo, Action onComplete)
            {
                this.cell = cell;
                this.duration = duration;
                this.startX = startX;
                this.endX = endX;
                this.startRotation = startRotation;
                this.labelOriginX = labelOriginX;
                this.isRevealing = isRevealing;
                this.logo = logo;
                this.onComplete = onComplete;
                startTime = DisplayLink.timestamp;
                displayLink = new DisplayLink(tick);
            }

            public void cancel()
            {
                displayLink?.invalidate();
                displayLink = null;
            }

            void tick()
            {
                // Cancels quietly, without calling onComplete, once the dot has been removed from
                // the view tree.
                if (logo.superview == null) { cancel(); return; }
                var elapsed = DisplayLink.timestamp - startTime;
                // A zero duration jumps straight to the end state on the first tick.
                var t = duration > 0 ? Math.Min(elapsed / duration, 1) : 1;
                var eased = isRevealing ? Tween.easeOut(t) : Tween.easeIn(t);

                var currentX = startX + (endX - startX) * eased;
                // The dot's current half-width is the roll radius, which is why breathing is
                // frozen before a roll.
                var halfBase = logo.width / 2;

                cell.placeLogo(logo, currentX, logo.frame.Y + logo.frame.Height / 2);
                // Angle in radians is arc length over radius: 100 units at radius 6.5 turns about
                // 15.4 radians, positive when revealing and negative when erasing.
                var distanceRotated = Math.Abs(endX - startX) * eased;
                logo.rotationRadians = startRotation + (isRevealing ? 1 : -1) * distanceRotated / Math.Max(halfBase, 0.01);

                // Clip width is the dot's left edge relative to the label, so text is visible only
                // up to the dot.
                cell.setLabelMask(Math.Max(0, currentX - halfBase - labelOriginX));

                // The link is invalidated before onComplete, so a completion that starts another
                // roll is not followed by a stray tick of this one.
                if (t >= 1) { cancel(); onComplete(); }
            }
        }
    }
}
