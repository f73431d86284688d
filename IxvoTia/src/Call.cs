/*
 * Wraps one ConversationStruct as a call record. It exposes the struct's fields under CallDelegate
 * names and derives status, transcript, recording and participant data from it. Phones are
 * compared by their E.164 form, or by the raw string when conversion fails, so differently
 * formatted copies of one number count once. The active participant list lets each person's last
 * join or leave announcement decide presence, and the historical list keeps everyone who appeared.
 * displayedOtherParticipantPhones picks one of the two by call status and removes the contact's
 * and the user's own numbers.
 */
namespace IxvoTia;

public class Call(ConversationStruct raw, bool isListRow = false) : Observed, CallDelegate
{
    public ConversationStruct raw = raw;
    /// <summary>
    /// Lets hasRecording report a recording for rows built for a list, even when the transcript
    /// holds no spoken lines.
    /// </summary>
    public readonly bool isListRow = isListRow;

    public override string iden => raw.id;
    public override Date updatedAt => raw.updatedAt;
    public string call_id => raw.id;
    public string? assistantId => raw.assistantId;
    // Caller label: phone numbers resolve against contacts, other labels are shown as names.
    public string? contact_name => raw.body.callerId;
    public string? title => raw.title;
    public string? message => raw.body.message;
    public string? agent_phone_number => raw.body.provider?.agentPhoneNo;
    public string to_number => raw.toPhoneNo;
    public string contactNumber => raw.contactNumber;
    public string? userNumber => raw.userNumber;
    public string? direction => raw.direction;
    public bool? is_voip_call => raw.body.isInAppVoip;
    public string? summary => raw.summary;
    public string? call_status => raw.status;
    public long? start_timestamp => raw.startedAt?.millis;
    public long? end_timestamp => raw.endedAt?.millis;
    public string? timezone => raw.body.config?.timezone;
    public string? voice => raw.body.config?.voice;
    public string? disconnection_reason => raw.body.disconnectionReason;
    public double? credits_consumed => raw.body.creditsConsumed;
    public bool? recording_enabled => raw.body.config?.recording;
    public string? recording => raw.body.recording;
    /// <summary>
    /// Serialized to JSON only when summaryTimestamps has at least one entry; a missing or empty
    /// collection yields null.
    /// </summary>
    public string? transcript_object => raw.body.summaryTimestamps is {} timestamps && timestamps.Count > 0 ? Acheron.JSON.stringify(timestamps, false) : null;
    public List<string>? live_transcription => null;
    public List<DaltaliaLine>? transcript_stream => transcriptLines;
    public string? recurrence_pattern => null;
    public List<DaltaliaLine>? transcriptLines => raw.body.transcript?.Select(entry => entry.asDaltaliaLine).ToList();

    public bool isActive() => isActive(raw);
    public bool isLive() => isLive(raw);

    /// <summary>
    /// Announcement rows don't count, so a transcript holding only join or leave notices reports
    /// false, as does a missing transcript.
    /// </summary>
    public bool hasTranscript => transcriptLines?.Any(line => !line.isAnnouncement) ?? false;
    /// <summary>
    /// Needs recording enabled in config and a non-empty recording value. Beyond that, any one of
    /// three is enough: a transcript with spoken lines, this instance being a list row, or the
    /// shared calls observer reporting this id as a list row.
    /// </summary>
    public bool hasRecording => (raw.body.config?.recording ?? false) && (raw.body.recording?.Length > 0) && (hasTranscript || isListRow || Observers.calls.isListRow(iden));

    public List<string> activeOtherParticipantPhones
    {
        get
        {
            static string comparablePhoneKey(string phone) => phone.toE164() ?? phone;

            List<string> candidates = [];
            HashSet<string> candidateKeys = [];
            // Holds, per normalized key, the last join or leave type met in transcript order;
            // later announcements overwrite earlier ones.
            Dictionary<string, string> lastPresenceEvent = [];

            foreach (var phone in raw.body.otherParticipants ?? [])
            {
                // Empty snapshot entries are skipped. Snapshot participants start with no presence
                // event, so they stay active unless a leave announcement names them.
                if (phone.Length > 0 && candidateKeys.Add(comparablePhoneKey(phone)))
                {
                    candidates.Add(phone);
                }
            }

            // Announcement rows add joined participants and record each participant's
            // latest join or leave event.
            foreach (var line in transcriptLines ?? [])
            {
                if (!line.isAnnouncement) continue;
                if (line.participant_phone is not { } phone) continue;
                if (line.announcement_type is not { } eventType) continue;

                var key = comparablePhoneKey(phone);
                // Example: snapshot [A] with announcements joined B, joined A, left A gives last
                // events {A: left, B: joined}, so the result is [B].
                if (participantJoinAnnouncementTypes.Contains(eventType))
                {
                    lastPresenceEvent[key] = eventType;
                    if (candidateKeys.Add(key))
                    {
                        candidates.Add(phone);
                    }
                }
                else if (participantLeaveAnnouncementTypes.Contains(eventType))
                {
                    lastPresenceEvent[key] = eventType;
                }
            }

            // A later leave/decline event supersedes earlier join/snapshot evidence.
            return candidates
                .Where(participant =>
                    lastPresenceEvent.GetValueOrDefault(comparablePhoneKey(participant)) is not { } eventType ||
                    !participantLeaveAnnouncementTypes.Contains(eventType))
                .ToList();
        }
    }

    public List<string> historicalOtherParticipantPhones
    {
        get
        {
            static string comparablePhoneKey(string phone) => phone.toE164() ?? phone;

            List<string> participants = [];
            HashSet<string> seen = [];

            foreach (var phone in raw.body.otherParticipants ?? [])
            {
                if (phone.Length > 0 && seen.Add(comparablePhoneKey(phone)))
                {
                    participants.Add(phone);
                }
            }

            // Ended-call details should show everyone who was present, including former
            // participants.
            foreach (var line in transcriptLines ?? [])
            {
                // Only the literal joined type adds people and leave events are ignored, so
                // someone who joined and then left still appears.
                if (!line.isAnnouncement || line.announcement_type != "joined") continue;
                if (line.participant_phone is not { } phone) continue;
                if (!seen.Add(comparablePhoneKey(phone))) continue;
                participants.Add(phone);
            }

            return participants;
        }
    }

    public List<string> displayedOtherParticipantPhones(IEnumerable<string>? excluding = null, bool forceHistorical = false)
    {
        static string comparablePhoneKey(string phone) => phone.toE164() ?? phone;

        var excludedKeys = (excluding ?? [])
            .Select(phone => comparablePhoneKey(phone))
            .Where(key => key.Length > 0)
            .ToHashSet();

        if (!string.IsNullOrEmpty(contactNumber))
        {
            excludedKeys.Add(comparablePhoneKey(contactNumber));
        }

        // The user's voip_number and the call's agent number are excluded as well; a missing agent
        // number becomes an empty string, which the length check skips.
        var userKeys = new[] { Observers.user.voip_number, agent_phone_number ?? "" };
        foreach (var phone in userKeys)
        {
            if (phone.Length > 0)
            {
                excludedKeys.Add(comparablePhoneKey(phone));
            }
        }

        // Pending, ringing, ongoing and analyzing calls use the presence-filtered list unless
        // forceHistorical is set; every other status uses the historical list.
        return (isActive() && !forceHistorical ? activeOtherParticipantPhones : historicalOtherParticipantPhones)
            .Where(phone => !excludedKeys.Contains(comparablePhoneKey(phone)))
            .ToList();
    }

    public static readonly HashSet<string> participantJoinAnnouncementTypes = new()
    {
        "joined"
    };

    public static readonly HashSet<string> participantLeaveAnnouncementTypes = new()
    {
        "left",
        "declined",
        "voicemail",
        "no_answer",
        "busy"
    };


    /// <summary>
    /// Case names double as the raw status strings that CallStatusCall.from matches, so renaming a
    /// case changes which server values are recognized.
    /// </summary>
    public enum Status
    {
        pending,
        ringing,
        ongoing,
        analyzing,
        ended,
        busy,
        failed,
        canceled,
        unavailable,
        unknown
    }
    
    public static bool isActive(CallDelegate callView) => isActive(callView.call_status);
    public static bool isActive(ConversationStruct raw) => isActive(raw.status);
    /// <summary>
    /// A string matching no case gives null, which matches none of the patterns, so unrecognized
    /// statuses count as inactive.
    /// </summary>
    private static bool isActive(string status)
    {
        var statusEnum = CallStatusCall.from(status);
        return statusEnum is Status.pending or Status.ringing or Status.ongoing or Status.analyzing;
    }
    /// <summary>
    /// Like isActive but without analyzing: a call being analyzed is active yet no longer live.
    /// </summary>
    public static bool isLive(ConversationStruct raw)
    {
        var statusEnum = CallStatusCall.from(raw.status);
        return statusEnum is Status.pending or Status.ringing or Status.ongoing;
    }
}
