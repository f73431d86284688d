using System.Collections.Generic;
using System.Linq;
using Acheron;

namespace IxvoTia
{
    /// Everything the Add or Edit rule sheet needs to remember between its fields.
    /// Kept as one plain class so the decisions (can I save this yet? does this
    /// clash with another rule?) can be checked without rendering the sheet itself.
    public class ContactRuleDraft
    {
        /// "Forward to me" reads better to someone setting up their first rule than
        /// its `user` code, which exists for a reason this never surfaces.
        public const string transferToUser = "user";

        /// the order weekdays are read in, Sunday first
        public static readonly string[] weekdayCodes = {"sun", "mon", "tue", "wed", "thu", "fri", "sat"};

        public HashSet<string> days;
        public bool allDay;
        public (int, int) start;
        public (int, int) end;
        public bool blocked;
        public string assistantId;
        public BrowserPermissionMode? daltalia;
        public bool? recording;
        public bool? typingSound;
        public CallAudioStruct holdMusic;
        public CallAudioStruct backgroundAudio;
        public bool? voicemail;
        public bool? callbacks;
        public string transferTo;
        public string language;
        public bool? languageLock;

        public ContactRuleDraft()
        {
            // a new rule defers to the caller's settings until one of these is turned on,
            // which is what makes "block after hours" a single toggle instead of a whole second rule
            HashSet<string> all = new HashSet<string>();
            foreach (string entry in weekdayCodes)
                all.Add(entry);
            days = all;
            // start and end keep 9:00–17:00 even while allDay is set, so switching to hours starts
            // from a usable range.
            allDay = true;
            start = (9, 0);
            end = (17, 0);
        }

        /// <summary>
        /// Reads an existing rule back into a draft: days left out mean every day, and a rule
        /// without a readable start and end is all day.
        /// </summary>
        public ContactRuleDraft(InboundRoadStruct road) : this()
        {
            if (road.days != null)
                days = weekdayCodes.Where(code => road.days.Any(day => (day ?? "").ToLowerInvariant() == code)).ToHashSet();
            if (clock(road.start) is { } from && clock(road.end) is { } to)
            {
                allDay = false;
                start = from;
                end = to;
            }
            blocked = road.blocked == true;
            assistantId = road.assistantId;
            daltalia = BrowserPermissionMode.from(road.daltalia ?? "");
            recording = road.recording;
            typingSound = road.typingSound;
            holdMusic = road.holdMusic;
            backgroundAudio = road.backgroundAudio;
            voicemail = road.voicemail;
            callbacks = road.callbacks;
            transferTo = road.transferTo;
            language = road.language;
            languageLock = road.languageLock;
        }

        public static (int, int)? clock(string raw)
        {
            string[] parts = (raw ?? "").Trim().Split(':');
            int h, m;
            // Only "h:m" with two parts is accepted, so "9:05" gives (9, 5), while "9" or
            // "9:00:00" gives null.
            if (parts.Length != 2 || !int.TryParse(parts[0], out h) || !int.TryParse(parts[1], out m))
                return null;
            // Hours run 0–23 and minutes 0–59, so "24:00" gives null instead of wrapping to
            // midnight.
            if (h < 0 || h > 23 || m < 0 || m > 59)
                return null;
            return (h, m);
        }

        /// <summary>
        /// Pads both parts to two digits, e.g. (9, 5) becomes "09:05", so equal times always
        /// compare as equal strings.
        /// </summary>
        public static string wire((int, int) time) => $"{time.Item1:D2}:{time.Item2:D2}";

        /// transferTo may be a contact's iden rather than their user's, exactly as the
        /// server reads it. Falls back to the raw value when the contact has since been
        /// removed, because the question this answers is "where will my calls go",
        /// and a wrong name on screen is a worse answer than the iden it replaced.
        public static string transferName(string transferTo)
        {
            // The value is lowercased before matching, so "USER" still counts as the user and the
            // index lookup uses the lowercased key.
            string raw = (transferTo ?? "").Trim().ToLowerInvariant();
            if (raw.Length == 0)
                return null;
            if (raw == transferToUser)
                return "Me".localized;
            // Tries the index key first, then falls back to matching any contact whose iden equals
            // the value, ignoring case.
            var contact = Observers.contacts.index.GetValueOrDefault(raw)
                          ?? Observers.contacts.index.Values.FirstOrDefault(candidate => string.Equals(candidate.iden, raw, System.StringComparison.OrdinalIgnoreCase));
            // An unknown value that isn't blank shows the removed-contact label, and a blank one
            // returns null above.
            return contact?.displayName ?? "A removed contact".localized;
        }

        public InboundRoadStruct road => new InboundRoadStruct
        {
            // every day spelled out would still mean every day, so it goes out as the
            // longhand the server already accepts rather than a list it has to expand
            days = days.Count == weekdayCodes.Length ? null : weekdayCodes.Where(days.Contains).ToList(),
            start = allDay ? null : wire(start),
            end = allDay ? null : wire(end),
            blocked = blocked ? true : (bool?) null,
            assistantId = blocked ? null : assistantId,
            daltalia = daltalia.HasValue ? daltalia.Value.rawValue : (string) null,
            recording = blocked ? null : recording,
            typingSound = blocked ? null : typingSound,
            holdMusic = blocked ? null : holdMusic,
            backgroundAudio = blocked ? null : backgroundAudio,
            voicemail = blocked ? null : voicemail,
            callbacks = blocked ? null : callbacks,
            transferTo = blocked ? null : transferTo,
            language = blocked ? null : language,
            languageLock = blocked ? null : languageLock,
        };

        public string problem(IEnumerable<InboundRoadStruct> others)
        {
            if (days.Count == 0)
                return "Pick at least one day.".localized;
            // With set hours, a start equal to the end would be an empty or ambiguous window, e.g.
            // 09:00–09:00.
            if (!allDay && start == end)
                return "The start and end times can’t be the same.".localized;
            bool changesSomething = typingSound.HasValue || holdMusic != null || backgroundAudio != null
                || voicemail.HasValue || callbacks.HasValue;
            // Blocking on its own counts as a change, and an empty language or transferTo string
            // counts as unset.
            if (!blocked && assistantId == null && !daltalia.HasValue && !recording.HasValue && !changesSomething
                && (language ?? "").Length == 0 && (transferTo ?? "").Length == 0)
                return "Choose at least one thing for this rule to change.".localized;
            // two rules on the same days and hours would make the order decide who won,
            // which is the thing this check exists to take away
            string key = road.windowKey;
            // Every window passed in is compared, so if the rule being edited is in others, it
            // will match itself.
            if (others.Any(other => other.windowKey == key))
                return "Another rule already covers these days and times. Edit that one instead.".localized;
            return null;
        }
    }

    public static class InboundRoadStructWindow
    {
        extension(InboundRoadStruct road)
        {
            /// the normalized days/time window this rule covers; others is the same window
            /// for the other rules on the line, and two rules can only collide if these match
            public string windowKey
            {
                get
                {
                    var wired = ContactRuleDraft.weekdayCodes
                        .Where(code => (road.days ?? new List<string>()).Any(day => day.ToLowerInvariant() == code))
                        .ToList();
                    // Every day selected, days left null and an empty list all turn into "" here,
                    // so a rule sent with days omitted still matches one that lists all seven.
                    string days = wired.Count == ContactRuleDraft.weekdayCodes.Length ? "" : string.Join(",", wired);
                    // A missing or unreadable time becomes "", which is the same as an all-day
                    // rule, so "|" with blank times means the whole day.
                    string start = ContactRuleDraft.clock(road.start) is var a && a.HasValue ? ContactRuleDraft.wire(a.Value) : "";
                    string end = ContactRuleDraft.clock(road.end) is var b && b.HasValue ? ContactRuleDraft.wire(b.Value) : "";
                    return $"{days}|{start}|{end}";
                }
            }
        }
    }
}
