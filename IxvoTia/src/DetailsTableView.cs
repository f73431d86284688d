/*
 * Turns one call or scheduled item into a read-only, two-column list of labelled details.
 * `DetailsTableView.load` reads a `CallDelegate` once and stores every display string in public
 * fields. The table then asks `numberOfRows` and `cell` for rows, and they only read those fields,
 * so `load` must run before the table is shown or reloaded. Each row is a `DetailCell`, which fits
 * its label text during layout. `RRuleFormatter` turns an iCalendar-style recurrence rule into
 * localized text, and `load` uses it for scheduled items' recurrence.
 */
using Acheron;
using IndexPath = Acheron.IndexPath;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Windows.UI;

namespace IxvoTia
{
    public class DetailCell : AEView
    {
        /// <summary>
        /// Both labels are created once with the cell and placed in `layoutSubviews`; `load` only
        /// changes their text.
        /// </summary>
        public readonly Label leftLabel = new(null);
        public readonly Label rightLabel = new(null);

        public DetailCell()
        {
            ViewAcheron.addSubview(this, leftLabel);
            ViewAcheron.addSubview(this, rightLabel);
        }

        /// <summary>
        /// `right` must be non-null because its `Length` is read; an empty value is shown as "--",
        /// so every blank detail in the table appears as a dash. Layout is requested because the
        /// pens are fitted to the text there.
        /// </summary>
        public void load(string left, string right)
        {
            leftLabel.text = left;
            rightLabel.text = right.Length == 0 ? "--" : right;
            setNeedsLayout();
        }

        /// <summary>
        /// Pens are rebuilt on every layout pass and fitted to the current text within the same
        /// widths (160 and 200 scaled units) used for the frames below. A text change without a new
        /// layout would keep the old fitting.
        /// </summary>
        public  override void layoutSubviews()
        {
            leftLabel.pen = new Pen(
                FontDaltalia.regular(18 * Units.S),
                Theme.textSubtle,
                Alignment.natural
            ).fitting(leftLabel.text ?? "", Units.s(160), 0.75);

            // The value label is left-aligned when the screen layout is right-to-left and
            // right-aligned otherwise.
            rightLabel.pen = new Pen(
                FontDaltalia.regular(18 * Units.S),
                Theme.textBold,
                Screen.layoutIsRTL ? Alignment.left : Alignment.right
            ).fitting(rightLabel.text ?? "", Units.s(200), 0.75);

            // The left label sits 16 units in from the left edge and the right label at an offset
            // of -16 from the right edge; both are 20 units tall.
            ViewAcheron.left(leftLabel, Units.s(16), 0, Units.s(160), Units.s(20));
            ViewAcheron.right(rightLabel, Units.s(-16), 0, Units.s(200), Units.s(20));
        }
    }

    /// <summary>
    /// Acts as its own delegate and data source, so the row count and cell contents come from the
    /// fields filled by `load`.
    /// </summary>
    public class DetailsTableView : AETableView, AETableViewDataSource, AETableViewDelegate
    {
        public CallController controller;

        public CallDelegate call;
        public bool isOutbound;
        public bool isScheduled;
        public bool isToSelf;
        public bool isScheduledChatMessage;

        /// <summary>
        /// True for outbound items, except scheduled ones placed to one of the user's own numbers.
        /// For example, an outbound scheduled call to the user's own number gives false, while an
        /// unscheduled outbound call to that number gives true.
        /// </summary>
        public bool showsCalledFrom => isOutbound && (!isScheduled || !isToSelf);

        /// <summary>
        /// Display strings cached by `load`; `cell` reads them and never recomputes them.
        /// </summary>
        public string dayTime = "";
        public string phoneNo = "";
        public string calledFrom = "";
        public string duration = "";
        public string direction = "";
        public string assistant = "";
        public string voice = "";
        public string disconnect = "";
        public string status = "";

        /// <summary>
        /// Rows are a fixed 32 scaled units with invisible separators, and the view serves as both
        /// delegate and data source of itself.
        /// </summary>
        public DetailsTableView() : base(Style.plain)
        {
            Background = null;
            @delegate = this;
            dataSource = this;
            rowHeight = Units.s(32);
            separatorColor = Acheron.ColorAcheron.clear;
        }

        /// <summary>
        /// Derives every field from `call`, then reloads. `isOutbound` and `isScheduled` are set
        /// before `reloadData`, because `showsCalledFrom` and the row mapping depend on them.
        /// `phoneNo` is assigned only when `contactNumber` is non-null, and `disconnect` only for
        /// non-scheduled items.
        /// </summary>
        public void load(CallDelegate call)
        {
            this.call = call;

            isScheduled = call.call_status == "scheduled";
            isToSelf = isUsersNumber(call.contactNumber);
            // Only a `Schedule` whose `isPhoneCall` is false counts as a chat message; it gets the
            // three-row layout.
            isScheduledChatMessage = call is Schedule { isPhoneCall: false };

            // The timestamp is in milliseconds and is divided by 1000 before `Date` is built; the
            // same unit is assumed by `calculateCallDuration`.
            if (call.start_timestamp is long start)
            {
                var date = new Date(start / 1000);
                dayTime = DateDaltalia.relativeDay(date) + ", " + date.shortTime;
            }
            else
                dayTime = "";

            if (call.contactNumber is string contactNo)
                phoneNo = Daltalia.formatPhoneNumber(contactNo);

            isOutbound = call.direction != "inbound";
            // Takes the first non-empty number, preferring `agent_phone_number` over `userNumber`.
            var callFromNumber = new[] { call.agent_phone_number, call.userNumber }
                .FirstOrDefault(number => !string.IsNullOrEmpty(number));
            // Inbound items always show "--" here, even when a number is available.
            calledFrom = isOutbound && callFromNumber != null
                ? Daltalia.formatPhoneNumber(callFromNumber)
                : "--";

            status = displayTextForStatus(call.call_status ?? "");

            // Any direction other than "inbound", including null, reads as Outgoing, which matches
            // `isOutbound`.
            direction = call.direction == "inbound" ? "Incoming".localized : "Outgoing".localized;

            // There are three outcomes. A resolvable assistant shows its trimmed name, or the
            // default name if that is blank. An id that cannot be resolved and is not the
            // receptionist id gives an empty string, shown as "--". A null id or the receptionist
            // id shows the default name.
            if (call.assistantId is string assistantId
                && Observers.assistants.assistant(assistantId) is Assistant resolved)
            {
                var trimmed = resolved.name.Trim();
                assistant = trimmed.Length == 0 ? "Mitra".localized : trimmed;
            }
            else if (call.assistantId != null && call.assistantId != Observers.assistants.receptionistId)
            {
                assistant = "";
            }
            else
            {
                assistant = "Mitra".localized;
            }

            voice = displayVoice(call, isScheduled);

            // For scheduled items, `duration` holds the recurrence text, not a length of time.
            // Active calls show "--" as the disconnection reason, since they have not ended.
            if (isScheduled)
            {
                duration = string.IsNullOrEmpty(call.recurrence_pattern)
                    ? "--"
                    : RRuleFormatter.friendlyRecurrencePattern(call.recurrence_pattern);
            }
            else if (Call.isActive(call))
            {
                duration = calculateCallDuration(call.start_timestamp, call.end_timestamp);
                disconnect = "--";
            }
            else
            {
                duration = calculateCallDuration(call.start_timestamp, call.end_timestamp);
                disconnect = string.IsNullOrEmpty(call.disconnection_reason) ? "--" : call.disconnection_reason!;
            }

            reloadData();
            setNeedsLayout();
        }

        /// <summary>
        /// Rows are display-only and never selectable.
        /// </summary>
        public bool canSelectRow(AETableView tableView, IndexPath indexPath) => false;

        /// <summary>
        /// The branches are checked in this order, so a scheduled chat message takes the three-row
        /// layout even though it is also scheduled. These counts must stay in step with the row
        /// mapping in `cell`.
        /// </summary>
        public int numberOfRows(AETableView tableView, int section)
        {
            if (isScheduledChatMessage)
                return 3; // Date, Assistant, Recurrence

            if (isScheduled)
            {
                if (!showsCalledFrom)
                    return 7; // Date, Phone, Recurrence, Direction, Type, Assistant, Voice
                return 8;     // Date, Phone, Recurrence, Direction, Type, Assistant, Voice, Calling From
            }

            if (!showsCalledFrom)
                return 8;     // Date, Phone, Duration, Direction, Type, Assistant, Voice, Ended By
            return 9;         // Date, Phone, Duration, Direction, Type, Assistant, Voice, Ended By, Called From
        }

        /// <summary>
        /// Row indexes map to fields through `adjustedRow`. When `showsCalledFrom` is true, row 6
        /// is the calling-from row and later rows shift up by one: row 7 becomes Voice and row 8
        /// becomes Ended By. Without it, row 6 is Voice. Scheduled layouts have at most 8 rows, so
        /// Ended By is never requested for them.
        /// </summary>
        public UIElement cell(AETableView tableView, IndexPath indexPath)
        {
            // Cells are reused under the "cell" identifier, and the factory builds a new
            // `DetailCell` only when none is free. Every branch calls `load`, so reused cells
            // never keep stale text.
            var cell = tableView.dequeue("cell", () => new DetailCell());

            if (isScheduledChatMessage)
            {
                // row 0: Date, row 1: Assistant, row 2: Recurrence
                if (indexPath.row == 0)
                    cell.load("Date".localized, dayTime);
                else if (indexPath.row == 1)
                    cell.load("Assistant".localized, assistant);
                else
                    cell.load("Recurrence".localized, duration);
                return cell;
            }

            var residual = indexPath.row;

            var adjustedRow = showsCalledFrom && residual >= 7 ? residual - 1 : residual;

            if (showsCalledFrom && residual == 6)
            {
                // The present-tense title is used for scheduled items and for statuses still in
                // progress (pending, ringing, ongoing); any other status uses the past-tense
                // title.
                var callFromTitle = isScheduled || call.call_status is "pending" or "ringing" or "ongoing"
                    ? "Calling From".localized
                    : "Called From".localized;
                cell.load(callFromTitle, calledFrom);
            }
            else
            {
                switch (adjustedRow)
                {
                    case 0: cell.load("Date".localized, dayTime); break;
                    case 1: cell.load("Phone".localized, phoneNo); break;
                    case 2:
                        if (isScheduled)
                            cell.load("Recurrence".localized, duration);
                        else
                            cell.load("Duration".localized, duration);
                        break;
                    case 3: cell.load("Direction".localized, direction); break;
                    // Unlike the other rows, this one reads from `call` directly, so `call` must
                    // already be set by `load`.
                    case 4: cell.load("Type".localized, call.callType.title); break;
                    case 5: cell.load("Assistant".localized, assistant); break;
                    case 6: cell.load("Voice".localized, voice); break;
                    case 7: cell.load("Ended By".localized, disconnect); break;
                }
            }

            return cell;
        }

        /// <summary>
        /// Compares the number with the user's primary, alternate and VoIP numbers. Each side is
        /// normalized to E.164 when `toE164` returns a value and compared raw otherwise. Empty own
        /// numbers are skipped, and an empty or null input returns false.
        /// </summary>
        public static bool isUsersNumber(string number)
        {
            if (string.IsNullOrEmpty(number))
                return false;

            var key = StringDaltalia.toE164(number) ?? number;

            return new[]
            {
                Observers.user.phoneNumber,
                Observers.user.alternate_phone_number,
                Observers.user.voip_number,
            }.Any(own => own.Length > 0 && (StringDaltalia.toE164(own) ?? own) == key);
        }

        /// <summary>
        /// Returns the localized voice display name. For scheduled rows whose stored voice is empty,
        /// falls back to the assistant's default voice, then to the user's inherited voice, and
        /// finally to a built-in default.
        /// </summary>
        public static string displayVoice(CallDelegate call, bool isScheduled)
        {
            var voice = call.voice ?? "";
            if (voice.Length == 0 && isScheduled)
            {
                // A null `assistantId` falls back to the receptionist id, which matches how `load`
                // treats a null id as the default assistant.
                var resolvedId = call.assistantId ?? Observers.assistants.receptionistId;
                var assistant = resolvedId != null
                    ? Observers.assistants.assistant(resolvedId)
                    : null;
                var voiceId = assistant?.raw.voiceId;
                var fallback = Observers.voices.voiceName(voiceId) ?? Observers.user.inheritedVoiceName;
                // When neither the assistant's voice nor the inherited voice name gives a value,
                // the built-in voice key is used.
                voice = fallback.Length > 0 ? fallback : "female American";
            }
            // Non-scheduled items with no stored voice return an empty string, which the cell
            // shows as "--".
            return voice.Length > 0 ? VoicesObserver.localizedVoiceName(voice) : "";
        }

        /// <summary>
        /// Either timestamp missing gives "--". Otherwise the millisecond difference is split into
        /// hours, minutes and seconds, and leading zero units are dropped. For example, a
        /// difference of 3,725,000 gives 1 h, 2 m and 5 s; a difference of 42,000 gives only the
        /// seconds part.
        /// </summary>
        public static string calculateCallDuration(long? start, long? end)
        {
            if (start is not long s || end is not long e)
                return "--";

            var durationMs = e - s;
            var hours = durationMs / 3600000;
            var minutes = (durationMs % 3600000) / 60000;
            var seconds = (durationMs % 60000) / 1000;

            if (hours > 0)
                return $"{"%dh".localized.format(hours)} {"%dm".localized.format(minutes)} {"%ds".localized.format(seconds)}";
            if (minutes > 0)
                return $"{"%dm".localized.format(minutes)} {"%ds".localized.format(seconds)}";
            return "%ds".localized.format(seconds);
        }

        /// <summary>
        /// Matching ignores case, and "registered" is shown as Pending. Any unlisted value,
        /// including the empty string `load` passes for a null status, maps to Unknown.
        /// </summary>
        public static string displayTextForStatus(string status) {
            return status ?.ToLowerInvariant() switch
            {
                "pending" or "registered" => "Pending".localized,
                "ringing" => "Ringing".localized,
                "ongoing" => "Ongoing".localized,
                "analyzing" => "Analyzing".localized,
                "ended" => "Completed".localized,
                "failed" => "Failed".localized,
                "busy" => "Busy".localized,
                "unavailable" => "Unavailable".localized,
                "canceled" => "Canceled".localized,
                _ => "Unknown".localized
            };
        }
    }

    /// <summary>
    /// Parses iCalendar RRULE text (FREQ, INTERVAL, BYDAY, BYMONTHDAY, BYMONTH, COUNT, UNTIL) into
    /// a localized sentence, using the app locale for day names, month names, ordinals and list
    /// joining.
    /// </summary>
    public static class RRuleFormatter
    {
        /// <summary>
        /// Parts are split on ';' and then on '='; a part without exactly one '=' is ignored. Keys
        /// ignore case and a repeated key overwrites the earlier one. BYDAY codes keep their case,
        /// so they match day names only when upper case. COUNT wins over UNTIL. An unrecognized
        /// FREQ builds nothing and falls back to "Custom recurrence".
        /// </summary>
        public static string friendlyRecurrencePattern(string pattern)
        {
            if (pattern.Length == 0)
                return "No recurrence".localized;

            var freq = "";
            var interval = 1;
            var byDay = new List<string> { };
            var byMonthDay = new List<int> { };
            var byMonth = new List<int> { };
            int? count = null;
            string? until = null;

            foreach (var part in pattern.Split(';'))
            {
                var keyValue = part.Split('=');
                if (keyValue.Length != 2)
                    continue;

                var key = keyValue[0].Trim().ToUpperInvariant();
                var value = keyValue[1].Trim();

                switch (key)
                {
                    case "FREQ": freq = value.ToUpperInvariant(); break;
                    // A missing, non-numeric or non-positive interval becomes 1; for example "0"
                    // and "x" both give 1.
                    case "INTERVAL": interval = Math.Max(1, int.TryParse(value, out var n) ? n : 1); break;
                    case "BYDAY": byDay = value.Split(',').Select(day => day.Trim()).ToList(); break;
                    case "BYMONTHDAY": byMonthDay = integers(value); break;
                    case "BYMONTH": byMonth = integers(value); break;
                    // An unparsable COUNT clears any earlier value, and UNTIL may then be used
                    // instead.
                    case "COUNT": count = int.TryParse(value, out var ct) ? ct : null; break;
                    case "UNTIL": until = value; break;
                }
            }

            var result = buildBasePattern(freq, interval, byDay, byMonthDay, byMonth);

            if (count is int c)
                result += " " + "(%d times)".localized.format(c);
            else if (until is string untilValue)
            {
                var formattedUntil = formatUntilDate(untilValue);
                if (formattedUntil != null)
                    result += " " + "until %@".localized.format(formattedUntil);
            }

            return result.Length > 0 ? result : "Custom recurrence".localized;
        }

        /// <summary>
        /// Entries that are not integers are dropped, so "1, x,15" gives [1, 15].
        /// </summary>
        private static List<int> integers(string value) => value.Split(',')
            .Select(item => int.TryParse(item.Trim(), out var n) ? (int?)n : null)
            .OfType<int>().ToList();

        /// <summary>
        /// Rebuilt on each access from the app locale, so a locale change takes effect on the next
        /// call. .NET `DayNames` starts at Sunday, which is why SU maps to index 0.
        /// </summary>
        private static Dictionary<string, string> dayMap => new()
        {
            ["SU"] = Daltalia.appLocale.DateTimeFormat.DayNames[0],
            ["MO"] = Daltalia.appLocale.DateTimeFormat.DayNames[1],
            ["TU"] = Daltalia.appLocale.DateTimeFormat.DayNames[2],
            ["WE"] = Daltalia.appLocale.DateTimeFormat.DayNames[3],
            ["TH"] = Daltalia.appLocale.DateTimeFormat.DayNames[4],
            ["FR"] = Daltalia.appLocale.DateTimeFormat.DayNames[5],
            ["SA"] = Daltalia.appLocale.DateTimeFormat.DayNames[6],
        };

        /// <summary>
        /// .NET `MonthNames` has 13 entries, so only the first 12 are taken; keys run from 1 to 12
        /// to match BYMONTH values.
        /// </summary>
        private static Dictionary<int, string> monthMap => Daltalia.appLocale.DateTimeFormat.MonthNames
            .Take(12)
            .Select((name, index) => (index + 1, name))
            .ToDictionary(item => item.Item1, item => item.Item2);

        private static string buildBasePattern(string freq, int interval, List<string> byDay, List<int> byMonthDay, List<int> byMonth)
        {
            return freq switch
            {
                "DAILY" => buildDailyPattern(interval),
                "WEEKLY" => buildWeeklyPattern(interval, byDay),
                "MONTHLY" => buildMonthlyPattern(interval, byDay, byMonthDay),
                "YEARLY" => buildYearlyPattern(interval, byMonth, byDay, byMonthDay),
                _ => ""
            };
        }

        private static string buildDailyPattern(int interval) => interval switch
        {
            1 => "Daily".localized,
            2 => "Every other day".localized,
            _ => "Every %d days".localized.format(interval)
        };

        /// <summary>
        /// Day codes are compared as a set, so order and duplicates do not matter for the weekday
        /// and weekend shortcuts. Codes with no day name are dropped before the remaining names are
        /// joined.
        /// </summary>
        private static string buildWeeklyPattern(int interval, List<string> byDay)
        {
            if (byDay.Count == 0)
                return interval switch
                {
                    1 => "Weekly".localized,
                    2 => "Every other week".localized,
                    _ => "Every %d weeks".localized.format(interval)
                };

            var set = byDay.ToHashSet();

            if (set.SetEquals(["MO", "TU", "WE", "TH", "FR"]))
                return interval == 1
                    ? "Every weekday".localized
                    : "Every %d weeks on weekdays".localized.format(interval);

            if (set.SetEquals(["SA", "SU"]))
                return interval == 1
                    ? "Every weekend".localized
                    : "Every %d weeks on weekends".localized.format(interval);

            var days = dayMap;
            var dayNames = formatList(byDay.Select(day => days.GetValueOrDefault(day)).OfType<string>().ToList());

            return interval switch
            {
                1 => "Every %@".localized.format(dayNames),
                2 => "Every other week on %@".localized.format(dayNames),
                _ => "Every %d weeks on %@".localized.format(interval, dayNames)
            };
        }

        /// <summary>
        /// Positioned BYDAY entries take precedence. BYMONTHDAY is used only when no BYDAY entry
        /// resolves to a name. For example, "FREQ=MONTHLY;BYDAY=-1FR" gives the monthly text
        /// followed by "on the last Friday".
        /// </summary>
        private static string buildMonthlyPattern(int interval, List<string> byDay, List<int> byMonthDay)
        {
            var baseText = interval switch
            {
                1 => "Monthly".localized,
                2 => "Every other month".localized,
                _ => "Every %d months".localized.format(interval)
            };

            if (byDay.Count > 0)
            {
                var positionedDays = byDay.Select(parseDayWithPosition).OfType<string>().ToList();
                if (positionedDays.Count > 0)
                    return "%@ on the %@".localized.format(baseText, formatList(positionedDays));
            }

            if (byMonthDay.Count > 0)
                return "%@ on the %@".localized.format(baseText, formatList(byMonthDay.Select(formatMonthDay).ToList()));

            return baseText;
        }

        /// <summary>
        /// Month names come first, then the day detail. Unlike the monthly case, BYMONTHDAY is
        /// considered only when BYDAY is empty, not when its entries fail to resolve.
        /// </summary>
        private static string buildYearlyPattern(int interval, List<int> byMonth, List<string> byDay, List<int> byMonthDay)
        {
            var baseText = interval switch
            {
                1 => "Yearly".localized,
                2 => "Every other year".localized,
                _ => "Every %d years".localized.format(interval)
            };

            var details = new List<string>();

            if (byMonth.Count > 0)
            {
                var months = monthMap;
                var names = byMonth.Select(month => months.GetValueOrDefault(month)).OfType<string>().ToList();
                if (names.Count > 0)
                    details.Add("in %@".localized.format(formatList(names)));
            }

            if (byDay.Count > 0)
            {
                var positioned = byDay.Select(parseDayWithPosition).OfType<string>().ToList();
                if (positioned.Count > 0)
                    details.Add("on the %@".localized.format(formatList(positioned)));
            }
            else if (byMonthDay.Count > 0)
                details.Add("on the %@".localized.format(formatList(byMonthDay.Select(formatMonthDay).ToList())));

            // Details are appended after the base text with single spaces, e.g. "Yearly in March
            // on the …" followed by the ordinal of 15 for "BYMONTH=3;BYMONTHDAY=15".
            return details.Count > 0 ? baseText + " " + string.Join(" ", details) : baseText;
        }

        /// <summary>
        /// Accepts an optional signed position followed by a two-letter upper-case day code. "2MO"
        /// gives "second Monday", "-1FR" gives "last Friday", and "MO" gives "Monday". Text that
        /// does not match is looked up as is, so an unknown code returns null and is dropped by
        /// callers.
        /// </summary>
        private static string? parseDayWithPosition(string bd)
        {
            var days = dayMap;
            var match = Regex.Match(bd, @"^(-?\d+)?([A-Z]{2})$");
            if (!match.Success)
                return days.GetValueOrDefault(bd);

            var dayName = days.GetValueOrDefault(match.Groups[2].Value);
            if (dayName == null)
                return null;

            if (match.Groups[1].Success && int.TryParse(match.Groups[1].Value, out var position))
                return ordinal(position) + " " + dayName;

            return dayName;
        }

        /// <summary>
        /// Negative days count back from the month's end: -1 gives "last day", and -3 gives "third
        /// to last day" via `ordinal(3)`. Positive days use the locale's numeric ordinal.
        /// </summary>
        private static string formatMonthDay(int day)
        {
            if (day == -1)
                return "last day".localized;
            if (day < -1)
                return "%@ to last day".localized.format(ordinal(Math.Abs(day)));
            return ordinalNumber(day);
        }

        /// <summary>
        /// Positions up to five (and back to -4) use words; others fall back to numeric ordinals,
        /// so -6 becomes the ordinal of 6 followed by "to last".
        /// </summary>
        private static string ordinal(int n)
        {
            if (n < 0)
            {
                return n switch
                {
                    -1 => "last".localized,
                    -2 => "second to last".localized,
                    -3 => "third to last".localized,
                    -4 => "fourth to last".localized,
                    _ => "%@ to last".localized.format(ordinalNumber(Math.Abs(n)))
                };
            }

            return n switch
            {
                1 => "first".localized,
                2 => "second".localized,
                3 => "third".localized,
                4 => "fourth".localized,
                5 => "fifth".localized,
                _ => ordinalNumber(n)
            };
        }

        private static string ordinalNumber(int n)
        {
            return NumberFormatter.ordinal(n, Daltalia.appLocale);
        }

        /// <summary>
        /// Accepts the UTC date-time form ending in 'Z' or a bare year-month-day date, which is
        /// read as the start of that day in local time. Anything else returns null, and the caller
        /// then adds no "until" text.
        /// </summary>
        private static string? formatUntilDate(string until)
        {
            Date? date = null;

            if (DateTime.TryParseExact(
                    until,
                    "yyyyMMdd'T'HHmmss'Z'",
                    CultureInfo.InvariantCulture,
                    DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal,
                    out var instant))
            {
                date = Date.fromInstant(new DateTimeOffset(instant, TimeSpan.Zero));
            }
            else if (DateTime.TryParseExact(
                         until,
                         "yyyyMMdd",
                         CultureInfo.InvariantCulture,
                         DateTimeStyles.AssumeLocal,
                         out var localDayStart))
            {
                date = Date.fromInstant(new DateTimeOffset(localDayStart));
            }

            if (date == null)
                return null;

            // Uses the locale's best pattern for year, abbreviated month and day, so field order
            // follows the app locale.
            return (date ?? new Date()).format(DateTemplate.bestPattern("yMMMd", Daltalia.appLocale), Daltalia.appLocale);
        }

        /// <summary>
        /// Joins items with the app locale's list conventions, such as its conjunction, instead of
        /// plain commas.
        /// </summary>
        private static string formatList(List<string> items) =>
            Acheron.ListFormatter.format(items, Daltalia.appLocale);
    }
}
