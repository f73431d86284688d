/*
 * Shows a call's transcript as table rows, plus one trailing row when the call has an ended
 * announcement or a disconnection reason. load parses the lines and chooses between a full reload,
 * an animated insertion or a plain reload. It keeps the view pinned to the bottom when the user
 * was already near it. During an active call, per-row word start times in wordRevealStarts drive a
 * DisplayLink that calls revealTick each frame until every word has faded in. Tapping a timed
 * bubble selects it and hands its time range to the controller, whose callback clears the
 * selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Acheron;
using Microsoft.UI.Xaml;

namespace IxvoTia;

public class TranscriptTableView : AETableView, AETableViewDataSource, AETableViewDelegate {
	/// <summary>
	/// Announcement heights are measured on this single prototype, which is created on first use,
	/// instead of on dequeued cells.
	/// </summary>
	private readonly Lazy<AnnouncementCell> prototypeAnnouncementCell = new Lazy<AnnouncementCell>(() => new AnnouncementCell());
	public CallController controller;

	public CallDelegate call;
	private DaltaliaLine callEndedLine;
	private string disconnectionReason;
	private int lastParticipantCount;
	/// <summary>
	/// Keyed by row index and filled by TranscriptFunctions during scheduling. Both reveal
	/// dictionaries are cleared once the call is no longer active.
	/// </summary>
	private readonly Dictionary<int, string> lineTexts = new Dictionary<int, string>();
	public bool needsScrollToBottom;
	private DisplayLink revealLink;
	public IndexPath? selectedIndexPath;
	public bool allowsSelection;

	public const double wordFadeDuration = 0.2;
	public const double wordFadeStagger = 0.07;
	/// <summary>
	/// Holds one start time per word for each row still fading in. An entry is removed after its
	/// last word's fade ends.
	/// </summary>
	private readonly Dictionary<int, List<double>> wordRevealStarts = new Dictionary<int, List<double>>();
	private List<TranscriptLine> transcriptLines = new List<TranscriptLine>();

	public TranscriptTableView() : base(Style.plain) {
		dataSource = this;
		@delegate = this;
		base.Background = null;
		separatorColor = ColorAcheron.clear;
	}

	/// <summary>
	/// Stops the display link, which would otherwise keep ticking until all pending reveals finish.
	/// </summary>
	public void teardown() {
		revealLink?.invalidate();
	}

	/// <summary>
	/// True only when there are no transcript lines and no trailing row.
	/// </summary>
	public bool isEmpty => transcriptLines.Count == 0 && callEndedLine == null && string.IsNullOrEmpty(disconnectionReason);

	public void deselectCurrentRow() {
		if (selectedIndexPath is not { } path) return;
		(cellForRow(path) as TranscriptBubbleCell)?.setSelected(false);
		selectedIndexPath = null;
	}

	public void load(CallDelegate call) {
		this.call = call;
		allowsSelection = call.hasRecording;
		var participantCount = TranscriptTableView.participantCount(call);
		// A change in participant count forces the full-reload branch below.
		var participantChange = participantCount != lastParticipantCount;
		lastParticipantCount = participantCount;
		var announcementEnded = call.transcript_stream?.LastOrDefault(line => line.announcement_type == "call_ended");
		// Only the appearance or disappearance of a call_ended line counts as a change; one
		// call_ended line replacing another does not.
		var announcementChange = (callEndedLine == null) != (announcementEnded == null);
		callEndedLine = announcementEnded;
		var reasonChange = disconnectionReason != call.disconnection_reason;
		disconnectionReason = call.disconnection_reason;
		var newLines = new List<TranscriptLine>();
		// transcript_stream takes priority, and live_transcription is used only when the stream is
		// null or empty. With neither, the list is empty.
		if (call.transcript_stream is { Count: > 0 } stream) newLines = DaltaliaLine.parse(stream, call.assistantId);
		else if (call.live_transcription is { Count: > 0 } live) newLines = TranscriptParse.parse(live);
		// Measured before transcriptLines is replaced, so it reflects the position against the old
		// content.
		var wasNearBottom = isNearBottom;
		var oldCount = transcriptLines.Count;
		var newCount = newLines.Count;
		var active = Call.isActive(call);
		if (active) scheduleWordReveals(newLines, oldCount);
		else {
			// For a finished call the reveal state is dropped and the link stopped, so rows render
			// fully.
			lineTexts.Clear();
			wordRevealStarts.Clear();
			revealLink?.invalidate();
			revealLink = null;
		}
		transcriptLines = newLines;
		// A first load or a structural change reloads everything and always scrolls down. Before
		// the view has a width, the scroll is deferred through needsScrollToBottom.
		if (oldCount == 0 || announcementChange || reasonChange || participantChange) {
			reloadData();
			layoutIfNeeded();
			if (width > 0) scrollToBottom();
			else needsScrollToBottom = true;
		}
		else if (newCount > oldCount) {
			if (active) animateNewLines(oldCount, newCount);
			else reloadData();
			if (wasNearBottom) scrollToBottom();
		}
		else if (newCount == oldCount) {
			reloadData();
			if (wasNearBottom) scrollToBottom();
		}
		else reloadData();
	}

	private void scheduleWordReveals(List<TranscriptLine> newLines, int oldCount) {
		TranscriptFunctions.scheduleTranscriptWordReveals(newLines, oldCount, lineTexts, wordRevealStarts, wordFadeStagger);
		if (wordRevealStarts.Count > 0 && revealLink == null) revealLink = new DisplayLink(revealTick);
	}

	/// <summary>
	/// A row counts as revealed once its last start plus 0.2 is no later than now. For example,
	/// starts 1.00, 1.07 and 1.14 finish at 1.34. Iterating over a copy allows removal mid-loop.
	/// Off-screen rows still expire by time alone.
	/// </summary>
	private void revealTick() {
		var now = DisplayLink.timestamp;
		var animating = false;
		foreach (var (index, starts) in wordRevealStarts.ToList()) {
			var allRevealed = starts.LastOrDefault() + wordFadeDuration <= now;
			if (index < transcriptLines.Count && cellForRow(new IndexPath(0, index)) is TranscriptBubbleCell cell) cell.applyWordReveal(starts, wordFadeDuration, now, transcriptLines[index]);
			if (allRevealed) wordRevealStarts.Remove(index);
			else animating = true;
		}
		if (!animating) {
			revealLink?.invalidate();
			revealLink = null;
		}
	}

	private void animateNewLines(int oldCount, int newCount) {
		var indexPaths = Enumerable.Range(oldCount, newCount - oldCount).Select(row => new IndexPath(0, row)).ToList();
		insertRows(indexPaths);
		layoutIfNeeded();
		// Dims the previous last line's label from 1 to 0.45 over 0.3 s, while new rows fade from
		// 0 to 1 over 0.4 s.
		if (oldCount > 0 && cellForRow(new IndexPath(0, oldCount - 1)) is TranscriptBubbleCell oldLastCell) {
			oldLastCell.label.alpha = 1;
			ViewAnimation.animate(0.3, () => { oldLastCell.label.alpha = 0.45; });
		}
		foreach (var indexPath in indexPaths)
			if (cellForRow(indexPath) is { } view)
				view.alpha = 0;
		ViewAnimation.animate(0.4, () => {
			foreach (var indexPath in indexPaths)
				if (cellForRow(indexPath) is { } view)
					view.alpha = 1;
		});
	}

	/// <summary>
	/// Sums every row's height on each call, so the cost grows with the transcript. isNearBottom
	/// allows 50 points of slack.
	/// </summary>
	private double scrolledHeight => contentInsetTop + Enumerable.Range(0, numberOfRows(this, 0)).Sum(row => heightForRow(this, new IndexPath(0, row))) + contentInsetBottom;
	private bool isNearBottom => contentOffset >= scrolledHeight - height - 50;

	public void scrollToBottom() {
		layoutIfNeeded();
		// Clamped at 0 so short content stays at the top.
		setContentOffset(Math.Max(0, scrolledHeight - height), false);
	}

	public double heightForRow(AETableView tableView, IndexPath indexPath) {
		// The trailing row past the transcript lines has a fixed height.
		if (indexPath.row >= transcriptLines.Count) return DisconnectionReasonCell.rowHeight;
		var line = transcriptLines[indexPath.row];
		if (line.isAnnouncement) {
			var prototypeCell = prototypeAnnouncementCell.Value;
			prototypeCell.load(call, line);
			return prototypeCell.sizeThatFits(width);
		}
		return TranscriptBubbleCell.rowHeight(line, width);
	}

	public bool canSelectRow(AETableView tableView, IndexPath indexPath) => allowsSelection;

	public void didSelectRow(AETableView tableView, IndexPath indexPath) {
		if (indexPath.row >= transcriptLines.Count) return;
		var line = transcriptLines[indexPath.row];
		// Only non-announcement lines with a time range react to a tap. The controller's callback
		// deselects only if this row is still selected, so a later selection is not cleared by an
		// earlier callback.
		if (line is { isAnnouncement: false, timeRange.Count: > 0 }) {
			deselectCurrentRow();
			selectedIndexPath = indexPath;
			(cellForRow(indexPath) as TranscriptBubbleCell)?.setSelected(true);
			controller?.onTranscriptLineTapped(indexPath.row, line.timeRange, () => {
				if (selectedIndexPath != indexPath) return;
				deselectCurrentRow();
			});
		}
	}

	public int numberOfRows(AETableView tableView, int section) {
		// The trailing row exists when there is a call_ended line or a non-empty disconnection
		// reason.
		var noCall = callEndedLine != null || !string.IsNullOrEmpty(disconnectionReason);
		return transcriptLines.Count + (noCall ? 1 : 0);
	}

	public UIElement cell(AETableView tableView, IndexPath indexPath) {
		if (indexPath.row >= transcriptLines.Count) {
			var disconnectionCell = tableView.dequeue("DisconnectionReasonCell", () => new DisconnectionReasonCell());
			disconnectionCell.revealsTimestampOnSwipe = false;
			// The call-ended row picks its avatar in order: the first non-empty participant_phone
			// or phone_number, then the assistant, then the app avatar. Without a call_ended line,
			// the row shows the reason or falls back to the call's resolved name.
			var timestamp = callEndedLine?.timestamp is { } t ? new Date(t) : (Date?)null;
			if (callEndedLine is { } ended) {
				disconnectionCell.loadWithAvatar(timestamp);
				if (new[] { ended.participant_phone, ended.phone_number }.FirstOrDefault(phone => !string.IsNullOrEmpty(phone)) is { } endedPhone) Contact.setProfileImage(endedPhone, disconnectionCell.avatarView);
				else if (activeAssistant(ended) is { } endedAssistant) disconnectionCell.setAssistantAvatar(endedAssistant);
				else disconnectionCell.setMitraAvatar();
			}
			else disconnectionCell.load(disconnectionReason ?? call.resolvedName);
			return disconnectionCell;
		}
		var line = transcriptLines[indexPath.row];
		if (line.isAnnouncement) {
			var announcementCell = tableView.dequeue("AnnouncementCell", () => new AnnouncementCell());
			announcementCell.load(call, line);
			announcementCell.tableView = this;
			return announcementCell;
		}
		var cell = tableView.dequeue("TranscriptBubbleCell", () => new TranscriptBubbleCell());
		// While the call is active, every row except the last gets a shimmer.
		var shimmer = Call.isActive(call) && indexPath.row != transcriptLines.Count - 1;
		cell.load(call, line, shimmer);
		cell.setSelected(indexPath == selectedIndexPath);
		// Re-applies the current reveal to a cell dequeued mid-animation, so a recycled cell shows
		// the right per-word state.
		if (wordRevealStarts.GetValueOrDefault(indexPath.row) is { } starts) cell.applyWordReveal(starts, wordFadeDuration, DisplayLink.timestamp, line);
		return cell;
	}

	/// <summary>
	/// Starts at 1, adds 1 when the joined flag is set, and adds 1 for each non-empty other
	/// participant. For example, joined with ["a", ""] gives 3, and a non-Call delegate gives 1.
	/// </summary>
	private static int participantCount(CallDelegate call) {
		var count = 1;
		if (call is Call { raw: { } record }) {
			if (record.body.flags?.joined == true) count++;
			count += record.body.otherParticipants?.Count(participant => participant.Length > 0) ?? 0;
		}
		return count;
	}

	/// <summary>
	/// Prefers the last line's activeAssistantId, then the ended line's assistant_id if it parses
	/// as a Guid (normalised by Guid.ToString), then the call's assistantId.
	/// </summary>
	private Assistant activeAssistant(DaltaliaLine ended) {
		var endedAssistantId = Guid.TryParse(ended.assistant_id, out var endedAssistant) ? endedAssistant.ToString() : null;
		string key = transcriptLines.LastOrDefault()?.activeAssistantId ?? endedAssistantId ?? call.assistantId;
		if (key == null) return null;
		return Observers.assistants.assistant(key);
	}
}
