/*
 * Shows a live call transcript as a table that serves as its own data source and delegate, with
 * one row per parsed transcript line plus an optional trailing row once a call-ended announcement
 * or a disconnection reason exists. load is the entry point: it parses the call's transcript
 * stream, or falls back to live transcription, and compares the new line count with the old one.
 * From that it picks a full reload, an animated insert of appended rows, or an in-place reload.
 * Appended lines get staggered per-word fades driven by a display link, which stops once every
 * reveal has expired. Horizontal wheel input slides timestamps into view on visible cells, and
 * scrolling and inset changes are skipped when managedExternally is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Acheron;
using Microsoft.UI.Xaml;

namespace IxvoTia;

public class LiveTranscriptTableView : AETableView, AETableViewDataSource, AETableViewDelegate
{
    public LiveCallController? controller;
    public CallDelegate? call;
    /// <summary>
    /// Space kept below the last row; updateTopInset writes it into the bottom inset and subtracts
    /// it from the height used to push short transcripts down.
    /// </summary>
    public double bottomReserve = Units.s(230d);

    public LiveTranscriptTableView() : base(AETableView.Style.plain)
    {
        dataSource = this;
        @delegate = this;
        Background = null;
        separatorColor = ColorAcheron.clear;
        PointerWheelChanged += (_, e) =>
        {
            var properties = e.GetCurrentPoint(this).Properties;
            // Vertical wheel input is left unhandled so the table scrolls normally, and horizontal
            // input is also passed through while swipe timestamps are disabled.
            if (!properties.IsHorizontalMouseWheel || disableSwipeTimestamps) return;
            e.Handled = true;
            // The delta is negated because handleSwipe reveals timestamps only while its running
            // total is below zero, so positive wheel deltas are the ones that slide timestamps
            // out.
            handleSwipe(-properties.MouseWheelDelta);
        };
    }

    // ==================================================
    #region Public API

    // ==================================================

    List<TranscriptLine> transcriptLines = new();

    /// <summary>
    /// Counts parsed lines only, so a table showing just the trailing call-ended row still reports
    /// empty.
    /// </summary>
    public bool isEmpty
    {
        get
        {
            return transcriptLines.Count == 0;
        }
    }

    /// <summary>
    /// Replaces transcriptLines wholesale on every call and relies on the previous count to choose
    /// the update path, so lines are expected to be appended or removed rather than reordered.
    /// </summary>
    public void load(CallDelegate call)
    {
        this.call = call;

        // lastParticipantCount starts at 0 and participantCount never returns less than 1, so the
        // first load always counts as a change.
        var currentParticipantCount = participantCount(call);
        var participantCountChanged = currentParticipantCount != lastParticipantCount;
        lastParticipantCount = currentParticipantCount;

        // The trailing-row state is captured before the fields below are overwritten, so its
        // appearance and disappearance can be detected as transitions.
        var wasShowingCallEndedRow = callEndedLine != null || !string.IsNullOrEmpty(disconnectionReason);

        // If several call_ended announcements exist, the last one is used.
        callEndedLine = call.transcript_stream?.LastOrDefault(line => line.announcement_type == "call_ended");
        disconnectionReason = call.disconnection_reason;

        var isShowingCallEndedRow = callEndedLine != null || !string.IsNullOrEmpty(disconnectionReason);
        var showingCallEndedRowStarted = !wasShowingCallEndedRow && isShowingCallEndedRow;
        var showingCallEndedRowStopped = wasShowingCallEndedRow && !isShowingCallEndedRow;
        var transcript = new System.Collections.Generic.List<TranscriptLine>();
        // The stream takes precedence; if both sources are null or empty the transcript stays
        // empty, and a previously filled table then takes the full-reload path.
        if (call.transcript_stream != null && call.transcript_stream.Count > 0)
        {
            transcript = DaltaliaLine.parse(call.transcript_stream, call.assistantId);
        }
        else if (call.live_transcription is { Count: > 0 })
        {
            transcript = TranscriptParse.parse(call.live_transcription);
        }
        var oldCount = transcriptLines.Count;
        var newCount = transcript.Count;
        // Measured before any reload changes the content size; only the equal-count branch uses
        // it.
        var atBottom = isAtBottom;
        var isFirstLoad = !hasLoadedTranscriptOnce;
        hasLoadedTranscriptOnce = true;

        // [sdk737] First time our phone number appears in the transcript, this is us joining the call
        if (newCount > oldCount && !isFirstLoad)
        {
            var hasShownAlert = UserDefaultsObserver.Key.hasShownJoinCallAlert.rawValue;
            var newLines = transcript.Skip(oldCount);
            foreach (var newLine in newLines)
            {
                if (newLine.rawAnnouncementType != "adding") continue;
                if (newLine.participantPhone == null || Daltalia.phoneNumber == null) continue;
	            var joinPhoneNumber = newLine.participantPhone.toE164() ?? newLine.participantPhone;
	            var ourPhoneNumber = Daltalia.phoneNumber.toE164() ?? Daltalia.phoneNumber;
                var isUsJoining = joinPhoneNumber == ourPhoneNumber;
                var didntShowAlertYet = !UserDefaults.standard.@bool(hasShownAlert);
                if (isUsJoining && didntShowAlertYet)
                {
                    UserDefaults.standard.@set(true, hasShownAlert);
                    DispatchQueue.main.@async(() => showJoinCallAlert());
                }
            }
        }

        // Reveals are scheduled against the new list before it replaces transcriptLines, with
        // oldCount marking where new lines begin.
        scheduleWordReveals(transcript, oldCount);
        transcriptLines = transcript;

        // decide how to update the table
        if (oldCount == 0 || showingCallEndedRowStopped || newCount < oldCount)
        {
            // full reload (initial load, call ended row hidden, or lines removed)
            reloadData();
            layoutIfNeeded();
            // With zero width, row heights would be measured against no width, so the scroll is
            // deferred by setting needsScrollToBottom instead.
            if (!managedExternally)
            {
                if (width > 0)
                {
                    updateTopInset(animated: false);
                    scrollToBottom();
                }
                else
                {
                    needsScrollToBottom = true;
                }
            }
        }
        else if (newCount > oldCount || showingCallEndedRowStarted)
        {
            // [sdk693] Full reload when participant count changes so isRightAligned updates
            if (participantCountChanged)
            {
                reloadData();
                layoutIfNeeded();
                if (!managedExternally)
                {
                    updateTopInset(animated: false);
                    scrollToBottom();
                }
            }
            else
            {
                animateNewLines(oldCount, newCount, bottomRowAdded: showingCallEndedRowStarted);
            }
        }
        else if (newCount == oldCount)
        {
            reloadData();

            // skip scroll entirely when managed externally
            if (!participantCountChanged && !managedExternally)
            {
                updateTopInset(animated: false);
                if (atBottom && (shouldAutoScroll?.Invoke() ?? true))
                    scrollToBottom();
            }
        }
    }

    /// <summary>
    /// Host hook consulted before auto-scrolling in the equal-count and insert paths; when unset,
    /// scrolling proceeds.
    /// </summary>
    public Func<bool>? shouldAutoScroll;

    #endregion Public API

    // ==================================================
    #region Animations

    // [sdk535] each word in a new line fades in with staggered timing

    // ==================================================
    readonly Dictionary<int, List<double>> wordRevealStarts = new();
    /// <summary>
    /// wordRevealStarts maps a row to its word start times, and the row finishes at its last start
    /// plus wordFadeDuration. For example, a last start of 10.14 ends at 10.34.
    /// </summary>
    readonly Dictionary<int, string> lineTexts = new();
    public const double wordFadeDuration = 0.2;
    public const double wordFadeStagger = 0.07;
    DisplayLink? revealLink;

    void scheduleWordReveals(System.Collections.Generic.List<TranscriptLine> newLines, int oldCount)
    {
	    TranscriptFunctions.scheduleTranscriptWordReveals(
		    newLines,
		    oldCount,
		    lineTexts,
		    wordRevealStarts,
		    wordFadeStagger);

	    // A link is created only when reveals are pending and none is running, so repeated loads
	    // share one link.
	    if (wordRevealStarts.Count > 0 && revealLink == null)
	    {
		    revealLink = new DisplayLink(revealTick);
	    }
    }

    void revealTick()
    {
        var now = DisplayLink.timestamp;
        var hasActiveReveals = false;

        // The loop iterates over a snapshot because finished rows are removed inside it. Rows past
        // the current line count are not drawn but still expire.
        foreach (var (row, starts) in wordRevealStarts.ToList())
        {
            var totalDuration = starts.LastOrDefault() + wordFadeDuration;
            var done = totalDuration <= now;

            if (row < transcriptLines.Count)
            {
                // Only realized cells are updated here; cell() applies the same reveal state when
                // a row is dequeued later.
                if (this.cellForRow(new IndexPath(0, row)) is LiveTranscriptBubbleCell cell)
                {
                    cell.applyWordReveal(starts, wordFadeDuration, now, transcriptLines[row]);
                }
            }

            if (done)
                wordRevealStarts.Remove(row);
            else
                hasActiveReveals = true;
        }

        // The link is stopped and cleared once no row has time left, so the next schedule creates
        // a fresh one.
        if (!hasActiveReveals)
        {
            revealLink?.invalidate();
            revealLink = null;
        }
    }

    void animateNewLines(int oldCount, int newCount, bool bottomRowAdded = false)
    {
        // Measured before inserting, because the inserted rows grow the content and would
        // otherwise make the view look scrolled up.
        var wasAtBottom = isAtBottom;
        var indexPaths = Enumerable.Range(oldCount, newCount - oldCount)
            .Select(row => new IndexPath(0, row)).ToList();
        // The trailing row goes at index newCount, directly after the last transcript line.
        if (bottomRowAdded)
            indexPaths.Add(new IndexPath(0, newCount));

        insertRows(indexPaths);
        layoutIfNeeded();

        // fade the previously-last bubble back from 1.0 to 0.45
        if (oldCount > 0)
        {
            if (cellForRow(new IndexPath(0, oldCount - 1)) is LiveTranscriptBubbleCell oldLastCell)
            {
                oldLastCell.label.alpha = 1.0;
                ViewAnimation.animate(0.3, () =>
                {
                    oldLastCell.label.alpha = 0.45;
                });
            }
        }

        // fade the new lines in
        foreach (var ip in indexPaths)
        {
            var cell = cellForRow(ip);
            if (cell != null) cell.alpha = 0;
        }

        ViewAnimation.animate(0.4, () =>
        {
            foreach (var ip in indexPaths)
            {
                var cell = cellForRow(ip);
                if (cell != null) cell.alpha = 1;
            }
        });

        if (!managedExternally)
            updateTopInset(animated: false);

        if (wasAtBottom && (shouldAutoScroll?.Invoke() ?? true))
            scrollToBottom();
    }
    #endregion Animations

    // ==================================================
    #region Scroll Management

    // ==================================================
    public bool disableSwipeTimestamps = false;

    public void teardown()
    {
        // Stops the word-reveal display link so revealTick no longer fires.
        revealLink?.invalidate();
    }

    /// <summary>
    /// Pushes a short transcript down so it sits just above the bottom reserve, and does nothing
    /// unless the app is active. Example: with height 800 and reserve 230, boundsH is 570; rows of
    /// 300 give a top inset of 270, while rows of 600 hit the Units.s(20) floor.
    /// </summary>
    void updateTopInset(bool animated)
    {
        if (ApplicationLifecycle.applicationState != ApplicationState.active) return;

        contentInsetBottom = bottomReserve;
        var boundsH = height - bottomReserve;
        var needed = Math.Max(Units.s(20d), boundsH - rowsHeight);

        if (animated)
        {
            ViewAnimation.animate(0.4, () => contentInsetTop = needed);
        }
        else
        {
            contentInsetTop = needed;
        }
    }

    /// <summary>
    /// Sums heightForRow over every row, including the trailing row, and recomputes it on each
    /// access; announcement rows are measured through the prototype cell.
    /// </summary>
    public double rowsHeight => Enumerable.Range(0, numberOfRows(this, 0))
        .Sum(row => heightForRow(this, new IndexPath(0, row)));

    /// <summary>
    /// True when the offset is within 50 of the largest offset, which is both insets plus the
    /// content height minus the view height.
    /// </summary>
    public bool isAtBottom =>
        contentOffset >= contentInsetTop + contentSizeHeight + contentInsetBottom - height - 50d;

    public bool needsScrollToBottom;

    /// <summary>Public entry point for hosts that know they've just been parented and need a reflow.</summary>
    public void refreshScrollPosition()
    {
        // With zero width, a deferred scroll is flagged only when there are lines to show.
        if (width <= 0)
        {
            if (!isEmpty) needsScrollToBottom = true;
            return;
        }
        layoutIfNeeded();
        if (managedExternally) return;
        updateTopInset(animated: false);
        scrollToBottom();
    }

    public void scrollToBottom()
    {
        layoutIfNeeded(); // ensure contentSizeHeight is up to date
        // Clamped at 0 so short content is not scrolled above its top. Example: a top inset of
        // 270, rows of 300, a bottom inset of 230 and a height of 800 give 0.
        setContentOffset(Math.Max(0, contentInsetTop + rowsHeight + contentInsetBottom - height), false);
    }

    double swipeTranslation;
    DispatchWorkItem? swipeEnd;

    /// <summary>
    /// Wheel deltas accumulate, and only negative totals reveal timestamps, with progress reaching
    /// 1 after Units.s(200) of travel. Each event cancels the pending reset and schedules another,
    /// so timestamps snap back 0.15 seconds after the last event.
    /// </summary>
    void handleSwipe(double delta)
    {
        swipeTranslation += delta;
        var progress = 0d;
        if (swipeTranslation < 0)
        {
            progress = Math.Min(1, Math.Abs(swipeTranslation) / Units.s(200d));
            updateTimestampReveal(progress);
        }
        swipeEnd?.cancel();
        var workItem = new DispatchWorkItem(() =>
        {
            swipeTranslation = 0;
            updateTimestampReveal(0);
        });
        swipeEnd = workItem;
        DispatchWorkItemAcheron.asyncAfter(DispatchQueue.main, .15, workItem);
    }

    void updateTimestampReveal(double progress)
    {
        // Full progress shifts by Units.s(80). Only visible cells of the three listed types are
        // updated, and other cell types are ignored.
        var shift = progress * Units.s(80d);
        foreach (var indexPath in visibleIndexPaths)
        {
            switch (cellForRow(indexPath))
            {
                case LiveTranscriptBubbleCell cell:
                    cell.updateTimestampReveal(progress);
                    cell.applyTimestampShift(shift);
                    break;
                case AnnouncementCell announcement:
                    announcement.updateTimestampReveal(progress);
                    announcement.applyTimestampShift(shift);
                    break;
                case DisconnectionReasonCell disconnection:
                    disconnection.updateTimestampReveal(progress);
                    disconnection.applyTimestampShift(shift);
                    break;
            }
        }
    }

    public Action<AETableView>? onScroll;

    public void didScroll(AETableView tableView)
    {
        // Forwards every scroll to the host's onScroll, passing this table.
        onScroll?.Invoke(this);
    }
    #endregion Scroll Management

    // ==================================================
    #region Rows & Cells

    // ==================================================

    readonly Lazy<AnnouncementCell> prototypeAnnouncementCell = new(() => new AnnouncementCell());

    public bool managedExternally = false;

    /// <summary>
    /// Indexes past the last line belong to the trailing row, which has a fixed height.
    /// Announcements are measured by loading one shared prototype cell at the current width, which
    /// needs call to be set.
    /// </summary>
    public double heightForRow(AETableView tableView, IndexPath indexPath)
    {
        if (indexPath.row >= transcriptLines.Count)
            return DisconnectionReasonCell.rowHeight;
        var line = transcriptLines[indexPath.row];
        if (line.isAnnouncement)
        {
            var cell = prototypeAnnouncementCell.Value;
            cell.load(call!, line);
            return cell.sizeThatFits(width);
        }
        return LiveTranscriptBubbleCell.rowHeight(line, width);
    }

    public bool canSelectRow(AETableView tableView, IndexPath indexPath) => false;

    /// <summary>
    /// Either field being set shows the trailing row; load and numberOfRows use the same test.
    /// </summary>
    DaltaliaLine? callEndedLine;
    string? disconnectionReason;
    int lastParticipantCount;

    bool hasLoadedTranscriptOnce;

    // announce the joining of our number into the call with an alert
    void showJoinCallAlert()
    {
        if (this.parentViewController is not { } viewController) return;
        new Alert(
            "Incoming Call".localized,
            "Answer the incoming call to join.".localized,
            style: Alert.Style.alert)
            .addAction(
                "OK".localized,
                Alert.ActionStyle.@default)
            .present(viewController);
    }
    /// <summary>
    /// Non-Call delegates, or calls without raw data, count as 1. Example: joined set, with other
    /// participants "a", "" and "b", gives 1 + 1 + 2 = 4.
    /// </summary>
    static int participantCount(CallDelegate call)
    {
        var count = 1;
        if (call is Call c && c.raw is { } raw)
        {
            if (raw.body.flags?.joined == true)
                count++;
            count += raw.body.otherParticipants?.Count(participant => participant.Length > 0) ?? 0;
        }

        return count;
    }

    /// <summary>
    /// The last line's active assistant wins, then the ended line's assistant_id if it parses as a
    /// GUID, normalized to lowercase hyphenated form, then the call's assistantId.
    /// </summary>
    Assistant? activeAssistant(DaltaliaLine ended)
    {
        string? endedId = null;
        if (Guid.TryParse(ended.assistant_id, out var gid)) endedId = gid.ToString();
        var lastAssistantId = transcriptLines.LastOrDefault()?.activeAssistantId;
        var id = lastAssistantId ?? endedId ?? call!.assistantId;
        return id != null ? Observers.assistants.assistant(id) : null;
    }

    public int numberOfRows(AETableView tableView, int section)
    {
        var showingCallEndedRow = callEndedLine != null || !string.IsNullOrEmpty(disconnectionReason);
        // The trailing row adds one row after all transcript lines.
        return transcriptLines.Count + (showingCallEndedRow ? 1 : 0);
    }

    public UIElement cell(AETableView tableView, IndexPath indexPath)
    {
        if (indexPath.row >= transcriptLines.Count)
        {
            var cell = tableView.dequeue("DisconnectionReasonCell", () => new DisconnectionReasonCell());
            cell.revealsTimestampOnSwipe = true;
            // The trailing row uses an avatar layout when a call-ended announcement exists. The
            // avatar comes from participant_phone, then phone_number, then the active assistant,
            // and otherwise the default avatar. Without that announcement, the row shows the
            // disconnection reason or the call's resolved name.
            Date? endedDate = callEndedLine?.timestamp is { } ended ? new Date(ended) : null;
            if (callEndedLine is { } endedLine)
            {
                cell.loadWithAvatar(endedDate);
                var participantPhone = new[] { endedLine.participant_phone, endedLine.phone_number }
                    .FirstOrDefault(phone => !string.IsNullOrEmpty(phone));
                if (participantPhone != null)
                    Contact.setProfileImage(participantPhone, cell.avatarView);
                else if (activeAssistant(endedLine) is { } assistant)
                    cell.setAssistantAvatar(assistant);
                else
                    cell.setMitraAvatar();
            }
            else
            {
                cell.load(disconnectionReason ?? call!.resolvedName, null);
            }
            return cell;
        }

        var line = transcriptLines[indexPath.row];
        if (line.isAnnouncement)
        {
            var ann = tableView.dequeue("AnnouncementCell", () => new AnnouncementCell());
            ann.revealsTimestampOnSwipe = true;
            ann.load(call!, line);
            ann.tableView = this;
            return ann;
        }
        var bubbleCell = tableView.dequeue("LiveTranscriptBubbleCell", () => new LiveTranscriptBubbleCell());
        // The trailing row is not counted here, so only the final transcript line is flagged as
        // last.
        var isLastRow = indexPath.row == transcriptLines.Count - 1;
        bubbleCell.load(call!, line, isLastRow);
        // Reapplying reveal state with the current timestamp lets a cell dequeued mid-fade show
        // its correct progress right away instead of waiting for the next tick.
        if (wordRevealStarts.TryGetValue(indexPath.row, out var starts) && starts != null)
            bubbleCell.applyWordReveal(starts, wordFadeDuration, Acheron.DisplayLink.timestamp, line);
        return bubbleCell;
    }
    #endregion Rows & Cells
}
