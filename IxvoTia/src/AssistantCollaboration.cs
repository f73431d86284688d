/*
 * Turns stored message rows into assistant-to-assistant conversation summaries that can be shown
 * as threads. The static group method filters out deleted rows and rows without an exchange id,
 * then buckets the rest into conversations. Rows with a daltalia stamp go to mitraGroup, which
 * builds a two-party thread with an outside peer. All other buckets are rebuilt from question rows
 * and their matched answers. Each result carries an ordered turn list, a derived state and a
 * fingerprint string built from every row in the bucket, so two results can be compared to detect
 * a change.
 */
using Acheron;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace IxvoTia;

public sealed record AssistantCollaboration
{
    public required string id { get; init; }
    public string? perspectiveId { get; set; }
    public required MessageStruct question { get; init; }
    public required Participant requester { get; init; }
    public required Participant recipient { get; init; }
    public required List<Participant> participants { get; init; }
    public required List<Turn> turns { get; init; }
    public required State state { get; init; }
    public required string fingerprint { get; init; }
    public string? exchangeId { get; init; }
    public Date? exchangeStart { get; init; }
    /// <summary>
    /// Index of the first turn dated at or after exchangeStart; null when there is no start or
    /// every turn is earlier.
    /// </summary>
    public int? openingTurn => exchangeStart is { } start ? turns.FindIndex(turn => turn.date >= start) is var index && index >= 0 ? index : null : null;

	/// <summary>
	/// Puts the participant whose id matches perspectiveId first and keeps the others in stored
	/// order, so title starts with the viewing assistant.
	/// </summary>
	public List<Participant> orderedParticipants => participants.Where(p => p.id == perspectiveId).Concat(participants.Where(p => p.id != perspectiveId)).ToList();
	public string title => string.Join(" · ", orderedParticipants.Select(p => p.name));
	public string topic => turns.LastOrDefault()?.text ?? "";

	public string statusText => state switch
	{
		State.active => "In-progress".localized,
		State.waiting => "Waiting for approval".localized,
		State.completed => "Completed".localized,
		State.declined => "Declined".localized,
		State.unavailable => "Unavailable".localized,
		_ => "Stopped".localized
	};

	public bool isMitraToMitra => participants.Any(p => p.peer is not null);

	/// <summary>
	/// Returns a copy; the original record keeps its own perspectiveId.
	/// </summary>
	public AssistantCollaboration viewed(string assistantId) => this with { perspectiveId = assistantId };

	/// <summary>
	/// Wraps the question in a Message that points back to this collaboration. It can also give the
	/// wrapper a sort date just ahead of the requester's own in-progress reply.
	/// </summary>
	public Message messageProjection(List<Message>? messages = null)
	{
		messages ??= [];
		Message projection = new(question) { assistantId = question.assistantId, collaboration = this };
		// Start of the current user turn: the newest user message created at or before the
		// question, or the distant past when there is none.
		Date turnStart = messages
			.Where(m => m.raw.role == "user" && m.raw.createdAt <= question.createdAt)
			.Select(m => m.raw.createdAt)
			.DefaultIfEmpty(Date.distantPast)
			.Max();

		// Only applies when viewed as the requester. It picks the requester's newest non-exchange
		// reply inside this turn that was still open when the question was asked, meaning updated
		// afterwards or still pending or thinking.
		if (perspectiveId == requester.id && messages.Where(m => !m.isExchange
			&& m.raw.role == "assistant"
			&& m.raw.assistantId == requester.id
			&& m.raw.createdAt <= question.createdAt
			&& m.raw.createdAt >= turnStart
			&& (m.raw.updatedAt >= question.createdAt || m.status == "pending" || m.status == "thinking"))
			.MaxBy(m => m.raw.createdAt) is { } first)
		{
			// Placing the projection 0.001 before that reply makes it sort just ahead of the
			// reply.
			projection.collaborationSortDate = first.raw.createdAt.addingTimeInterval(-.001);
		}

		return projection;
	}

	/// <summary>
	/// Orders by date and breaks ties with an ordinal id comparison, so equal timestamps still sort
	/// the same way every time.
	/// </summary>
	private static int compare(Date a, string aId, Date b, string bId) => a == b ? string.CompareOrdinal(aId, bId) : a.CompareTo(b);
	private static string seconds(Date date) => date.timeIntervalSince1970.ToString("R", CultureInfo.InvariantCulture);

	public sealed record Peer(string name, string? phoneNo);

	public sealed record Participant(string id, string name, string? avatar = null, Peer? peer = null);

	public sealed record Turn(Participant speaker, Participant destination, string text, Date date, string? original = null, string? sourceLanguage = null);

	public enum State
	{
		active,
		waiting,
		completed,
		declined,
		unavailable,
		stopped
	}

	private sealed record Asked(MessageStruct row, Participant sender, Participant recipient, string text);

	private sealed record TimelineEntry(Date date, string id, Turn turn);

	public static List<AssistantCollaboration> group(List<MessageStruct> rows, Date? now = null, Func<string, string?>? name = null)
	{
		Date when = now ?? new Date();
		var all = name ?? (_ => null);
		var exchangeRows = rows.Where(row => !row.deleted && !string.IsNullOrEmpty(row.body.exchange?.id)).ToList();

		// Maps each exchange id to the lowercased ids of every assistant seen in it, as recipient
		// or as sender. Stamped rows are left out.
		var members = new Dictionary<string, HashSet<string>>();
		foreach (var r in exchangeRows)
		{
			if (r.body.exchange?.daltalia != null) continue;
			var rowId = r.body.exchange!.id;
			if (!members.TryGetValue(rowId, out var set))
				members[rowId] = set = [];
			set.Add(r.assistantId.ToLowerInvariant());
			if (nonEmpty(r.body.exchange?.fromAssistantId) is { } from)
				set.Add(from.ToLowerInvariant());
		}

		// A non-stamped row whose exchange is in members gets "chat:" plus the sorted member ids.
		// For example, members {b, a} give "chat:a,b", so separate exchanges between the same
		// assistants merge into one thread. A stamped row is keyed by its owning assistant and the
		// peer phone, or by its exchange id when the phone is blank.
		static string groupKey(MessageStruct row, Dictionary<string, HashSet<string>> members)
		{
			var exchangeId = row.body.exchange!.id;
			var stamp = row.body.exchange?.daltalia;
			if (stamp == null)
			{
				return members.TryGetValue(exchangeId, out var set) is true
					? "chat:" + string.Join(",", set.Order(StringComparer.Ordinal))
					: exchangeId;
			}
			if (nonEmpty(stamp.peerPhoneNo) is not { } phone) return exchangeId;
			return "mitra:" + row.assistantId.ToLowerInvariant() + ":" + phone;
		}
		Dictionary<string, List<MessageStruct>> contexts = exchangeRows.GroupBy(row => groupKey(row, members))
		.ToDictionary(group => group.Key, group => group.ToList());
		List<AssistantCollaboration> collaborations = [];

		// The group key becomes the collaboration id.
		foreach (var (exchangeId, groupRows) in contexts)
		{
			var ordered = groupRows.ToList();
			ordered.Sort((a, b) => compare(a.createdAt, a.id, b.createdAt, b.id));

			// A single stamped row is enough to send the whole bucket down the peer path.
			if (ordered.Any(row => row.body.exchange?.daltalia != null))
			{
				var collaboration = mitraGroup(exchangeId, ordered, when, all);
				if (collaboration is not null) collaborations.Add(collaboration);
				continue;
			}

			// Questions are user rows that carry a sender assistant id and whose message parses to
			// attributes with type "assistant_question" and a non-blank question.
			List<Asked> questions = [];
			foreach (var row in ordered)
			{
				if (row.role != "user") continue;
				if (row.body.exchange?.fromAssistantId is not { } from || row.message is not { } message) continue;
				var attributes = StringAcheron.toAttributes(message);
				if (AttributesAcheron.@string(attributes, "type") is not { } type) continue;
				if (AttributesAcheron.@string(attributes, "question") is not { } question) continue;
				if (type != "assistant_question" || string.IsNullOrWhiteSpace(question)) continue;

				questions.Add(new(row,
					new Participant(from, all(from) ?? row.body.exchange?.fromName ?? "Mitra"),
					new Participant(row.assistantId, all(row.assistantId) ?? "Mitra"),
					question));
			}

			// A bucket with no question produces no collaboration. The last question sets the
			// requester, recipient and latest exchange id.
			if (questions.LastOrDefault() is not { } latest) continue;
			var latestExchangeId = latest.row.body.exchange?.id;
			List<Participant> participants = [];
			List<TimelineEntry> turns = [];
			List<State> states = [];
			foreach (var asked in questions)
			{
				var exchangeMemberId = asked.row.body.exchange?.id;
				foreach (var participant in new[] { asked.sender, asked.recipient })
					if (!participants.Any(p => p.id == participant.id)) participants.Add(participant);
				turns.Add(new TimelineEntry(asked.row.createdAt, asked.row.id,
					new Turn(asked.sender, asked.recipient, asked.text, asked.row.createdAt)));

				// An answer is an assistant row from the recipient tagged with the same sender. If
				// it has a replyToId, that id must equal the question row's id. Otherwise it must
				// share the exchange id, and that pair must have asked exactly one question there,
				// so ambiguous cases stay unanswered. Of the rows that match, the one updated most
				// recently is used.
				var answer = ordered.Where(row =>
				{
					if (row.role != "assistant" || row.assistantId != asked.recipient.id || row.body.exchange?.fromAssistantId != asked.sender.id)
						return false;
					if (row.replyToId is { } replyTo) return replyTo == asked.row.id;
					return row.body.exchange?.id == exchangeMemberId && questions.Count(q => q.sender.id == asked.sender.id
						&& q.recipient.id == asked.recipient.id && q.row.body.exchange?.id == exchangeMemberId) == 1;
				}).MaxBy(row => row.updatedAt);

				State answerState;
				if (answer is not null && (answer.status == null || answer.status == "completed"))
				{
					answerState = string.IsNullOrWhiteSpace(answer.message) ? State.unavailable : State.completed;
					// The answer turn is dated by the later of the answer's created and updated
					// times.
					Date answered = answer.updatedAt > answer.createdAt ? answer.updatedAt : answer.createdAt;
					if (!string.IsNullOrEmpty(answer.message))
						turns.Add(new TimelineEntry(answered, answer.id,
							new Turn(asked.recipient, asked.sender, answer.message, answered)));
				}
				else if (asked.row.status == "cancelled"
					|| answer?.status == "cancelled")
				{
					answerState = State.stopped;
				}
				else if (asked.row.status == "error"
					|| answer?.status == "error"
					|| when.timeIntervalSince(answer?.updatedAt ?? asked.row.createdAt) > 600)
				{
					answerState = State.unavailable;
				}
				else answerState = State.active;

				// Only questions from the latest exchange decide the overall state; earlier
				// exchanges still add turns.
				if (exchangeMemberId == latestExchangeId) states.Add(answerState);
			}

			// Priority is active, then stopped, then unavailable. When none of these occur, the
			// state is completed.
			var state = new[] { State.active, State.stopped, State.unavailable }.Where(states.Contains).Cast<State?>().FirstOrDefault() ?? State.completed;
			turns.Sort((a, b) => compare(a.date, a.id, b.date, b.id));
			var turnList = turns.Select(entry => entry.turn).ToList();
			var fingerprint = string.Join("\u001F", [exchangeId, state.rawValue,
				.. participants.Select(p => p.name), .. ordered.Select(row =>
				 $"{row.id}|{row.replyToId ?? ""}|{row.status ?? ""}|{row.message ?? ""}|{seconds(row.updatedAt)}" )]);
			// exchangeStart is the creation time of the first question in the latest exchange;
			// openingTurn locates it in the turn list.
			var exchangeAt = questions.FirstOrDefault(q => q.row.body.exchange?.id == latestExchangeId)?.row.createdAt;
			collaborations.Add(new AssistantCollaboration
			{
				id = exchangeId, question = latest.row, requester = latest.sender, recipient = latest.recipient,
				participants = participants, turns = turnList, state = state, fingerprint = fingerprint, exchangeStart = exchangeAt,
			});
		}

		// Results are ordered by the creation time of their question row.
		return collaborations.OrderBy(collaboration => collaboration.question.createdAt).ToList();
	}

	/// <summary>
	/// &amp;&amp; binds tighter than ||, so a row is an ask when it is outgoing and not spoken by
	/// the peer, or incoming and spoken by the peer.
	/// </summary>
	private static bool isAsk(MitraExchange? stamp) => stamp?.direction == "outgoing" && stamp.speaker != "peer" || stamp?.direction == "incoming" && stamp?.speaker == "peer";

	private static AssistantCollaboration? mitraGroup(string id, List<MessageStruct> ordered, Date now, Func<string, string?> name)
	{
		var stamped = ordered.Where(row => row.body.exchange?.daltalia != null).ToList();
		// Returns null when the bucket has no stamped row.
		if (stamped.FirstOrDefault() is not { } first || first.body.exchange?.daltalia is not { } original)
			return null;
		// The run is every stamped row sharing the exchange id of the last stamped row.
		var runId = stamped[^1].body.exchange!.id;
		var run = stamped.Where(row => row.body.exchange?.id == runId).ToList();
		var latest = stamped.LastOrDefault(row => isAsk(row.body.exchange?.daltalia)) ?? run.FirstOrDefault() ?? first;
		// The newest stamp that names the peer or its assistant supplies the display names,
		// falling back to the first stamp.
		var last = stamped.Select(row => row.body.exchange!.daltalia!).OfType<MitraExchange>()
				.LastOrDefault(stamp => nonEmpty(stamp.peerName) != null || nonEmpty(stamp.peerAssistantName) != null) ?? original;
		var peer = nonEmpty(last.peerName) ?? nonEmpty(last.peerPhoneNo) ?? "Someone".localized;
		var peerEmulator = nonEmpty(last.peerAssistantName) ?? "Mitra";
		// The local assistant is the owner of the first row not spoken by the peer.
		var oneId = stamped.FirstOrDefault(row => row.body.exchange?.daltalia?.speaker != "peer")?.assistantId ?? first.assistantId;
		var one = new Participant(oneId, name(oneId) ?? "Mitra");
		// The peer's id is derived from its phone, or from its display name when the phone is
		// null, plus the assistant name, so the same peer gets the same id every time.
		var other = new Participant(peerParticipantId(last.peerPhoneNo ?? peer, peerEmulator),
			$"{peer}’s {peerEmulator}", nonEmpty(last.peerAssistantAvatar), new(peer, nonEmpty(last.peerPhoneNo)));

		List<Turn> turns = [];
		foreach (var row in stamped)
		{
			if (row.body.exchange?.daltalia is not { } stamp) continue;
			var speaker = stamp.speaker == "peer" ? other : one;
			string? text;
			// User rows use the stamp text, or the question attribute when the message has any
			// type attribute. Assistant rows use the message without its end marker.
			if (row.role == "user")
			{
				var body = row.message;
				Dictionary<string, object>? attributes = body is null ? null : StringAcheron.toAttributes(body);
				text = nonEmpty(stamp.text) ?? (attributes is not null && AttributesAcheron.@string(attributes, "type") is not null
					? nonEmpty(AttributesAcheron.@string(attributes, "question")) : null);
			}
			else text = row.message is { } m ? nonEmpty(withoutEndMarker(m)) : nonEmpty(stamp.text);
			if (text is null) continue;
			var destination = speaker.id == other.id ? one : other;
			// A translated stamp shows the translation and keeps the original text and source
			// language, unless the translation matches the text.
			if (stamp.translationState == "translated"
				&& nonEmpty(stamp.translatedText) is { } translated && translated != text)
			{
				turns.Add(new(speaker, destination, translated, row.createdAt, text, nonEmpty(stamp.sourceLanguage)));
			}
			else turns.Add(new(speaker, destination, text, row.createdAt));
		}

		var latestStamp = stamped[^1];
		// A stopped row anywhere in the run wins. Next, a pending or thinking last row means
		// active. Otherwise the last stamp's status decides, falling back to the row's own
		// cancelled or error status.
		State lastState = run.Any(row => row.body.exchange?.daltalia?.status == "stopped") ? State.stopped
			: latestStamp.status == "pending" || latestStamp.status == "thinking" ? State.active
			: latestStamp.body.exchange?.daltalia?.status switch
			{
				"waiting" => State.waiting,
				"pending" or "answering" => now.timeIntervalSince(latestStamp.updatedAt) > 600 ? State.unavailable : State.active,
				"declined" => State.declined,
				"no_answer" or "unreachable" => State.unavailable,
				_ => latestStamp.status == "cancelled" ? State.stopped
					: latestStamp.status == "error" ? State.unavailable : State.completed,
			};
		// For an incoming latest ask the peer is the requester; otherwise the local assistant is.
		var waitingId = latest.body.exchange?.daltalia?.direction == "incoming" ? other : one;
		var fingerprint = string.Join("\u001F", [id, lastState.rawValue, one.name,
			other.name, other.avatar ?? "", .. ordered.Select(row =>
				$"{row.id}|{row.status ?? ""}|{row.body.exchange?.daltalia?.status ?? ""}|{row.message ?? row.body.exchange?.daltalia?.text ?? ""}|{seconds(row.updatedAt)}")]);
		return new AssistantCollaboration
		{
			id = id, question = latest, requester = waitingId,
			recipient = waitingId.id == other.id ? one : other,
			participants = [one, other], turns = turns, state = lastState,
			fingerprint = fingerprint, exchangeId = runId, exchangeStart = run.FirstOrDefault()?.createdAt,
		};
	}

	public static string peerParticipantId(string phone, string assistant)
	{
		// First 16 bytes of a SHA-256 over a fixed prefix, the phone and the lowercased assistant
		// name. Lines below set the version nibble to 5 and the RFC 4122 variant bits, so 0xAB at
		// byte 6 becomes 0x5B. The result is printed as an 8-4-4-4-12 lowercase UUID string.
		var bytes = SHA256.HashData(Encoding.UTF8.GetBytes("mitra-peer|" + phone + "|" + assistant.ToLowerInvariant()))[..16];
		bytes[6] = (byte)((bytes[6] & 0x0F) | 0x50);
		bytes[8] = (byte)((bytes[8] & 0x3F) | 0x80);
		var hex = Convert.ToHexString(bytes).ToLowerInvariant();
		return $"{hex[..8]}-{hex.Substring(8, 4)}-{hex.Substring(12, 4)}-{hex.Substring(16, 4)}-{hex[20..]}";
	}

	/// <summary>
	/// Trims the value and turns null, empty or whitespace-only strings into null.
	/// </summary>
	private static string? nonEmpty(string? value) => string.IsNullOrWhiteSpace(value) ? null : value.Trim();

	private static string withoutEndMarker(string text)
	{
		// Removes only the last "[end]", in any letter case. For example, "Bye [END]" becomes "Bye
		// ", and nonEmpty trims it later.
		var index = text.LastIndexOf("[end]", StringComparison.OrdinalIgnoreCase);
		return index < 0 ? text : text.Remove(index, "[end]".Length);
	}
}
