/*
 * Shows a permission prompt for one action on a PermissionType, with an icon, a title, a message
 * and Allow, Allow Every Time and Deny buttons. The title and body come from the caller when
 * given, or else are built from permType, action and command. setupSubviews builds the views and
 * schedules a 30-second timeout. Every answer path, including the timeout, goes through respond(),
 * which accepts only the first answer, cancels the timeout and reports the result after dismissal.
 * preferredHeight repeats the spacing used in layoutSubviews, so the two must change together.
 */
using Acheron;
using Microsoft.UI.Text;


namespace IxvoTia;


/// <summary>
/// System-style permission prompt. If nobody answers within 30 seconds it resolves as declined.
/// </summary>
public class PermissionPromptViewController : DMViewController {
    readonly PermissionType permType;
    readonly string action;
    readonly Dictionary<string, string> command;
    readonly string notificationTitle;
    readonly string notificationBody;
    readonly string assistantName;
    /// <summary>
    /// Called with the answer once the prompt has been dismissed; it may be left null.
    /// </summary>
    public Action<bool> onResult;

    bool hasResponded = false;   // Allow/Deny/timeout all funnel through respond(); first wins
    /// <summary>
    /// Kept so respond() can cancel the pending timeout once a button has been tapped.
    /// </summary>
    DispatchWorkItem timeoutWork;

    readonly ImageView iconView = new ImageView(null) { contentMode = ImageView.ContentMode.scaleAspectFit };
    readonly Label titleLabel = new Label() { numberOfLines = 0 };
    readonly Label messageLabel = new Label() { numberOfLines = 0 };
    readonly AEButton allowButton = AEButtonMitra.mitraGlass(DaltaliaGlassStyle.regular);
    readonly AEButton allowEveryTimeButton = AEButtonMitra.mitraGlass(DaltaliaGlassStyle.regular);
    readonly AEButton denyButton = AEButtonMitra.mitraSystem();

    public PermissionPromptViewController(PermissionType permType, string action, Dictionary<string, string> command, string assistantName, string notificationTitle = null, string notificationBody = null) {
        this.permType = permType;
        this.action = action;
        this.command = command;
        this.assistantName = assistantName;
        this.notificationTitle = notificationTitle;
        this.notificationBody = notificationBody;
    }

    /// <summary>Height of the panel's content, used to size it before presentation.</summary>
    public static double preferredHeight(PermissionType permType, string action, Dictionary<string, string> command, string assistantName, string notificationTitle = null, string notificationBody = null) {
        // Fixed parts add up to 348·S: 32 inset + 60 icon + 20 + 12 + 28 + 50 + 10 + 50 + 10 + 44
        // deny + 32 inset. The two text heights are added to that. With S = 1, a 28-high title and
        // a 60-high message give 436.
        var inset = 32 * Units.S;
        var width = MacModalAffordance.defaultWidth - inset * 2;
        var iconSize = 60 * Units.S;
        // Text is measured at defaultWidth minus the insets, so it only matches layoutSubviews
        // when the view really has that width.
        var titleHeight = new Pen(FontDaltalia.book(22 * Units.S)).size(resolveTitle(permType, action, notificationTitle), width).Height;
        var messageHeight = new Pen(FontDaltalia.regular(15 * Units.S)).size(resolveBody(permType, action, command, assistantName, notificationBody), width).Height;
        var buttonHeight = 50 * Units.S;
        return inset + iconSize + 20 * Units.S + titleHeight + 12 * Units.S + messageHeight + 28 * Units.S
            + buttonHeight + 10 * Units.S + buttonHeight + 10 * Units.S + 44 * Units.S + inset;
    }

    public override void setupSubviews() {
        base.setupSubviews();

        iconView.image = permType.renderIcon(Units.s(60));
        view.addSubview(iconView);

        titleLabel.text = resolveTitle(permType, action, notificationTitle);
        view.addSubview(titleLabel);

        messageLabel.text = resolveBody(permType, action, command, assistantName, notificationBody);
        view.addSubview(messageLabel);

        allowButton.title = "Allow".localized;
        allowButton.addAction(() => respond(true));
        view.addSubview(allowButton);

        allowEveryTimeButton.title = "Allow Every Time".localized;
        allowEveryTimeButton.addAction(respondAllowEveryTime);
        view.addSubview(allowEveryTimeButton);

        denyButton.title = "Deny".localized;
        denyButton.addAction(() => respond(false));
        view.addSubview(denyButton);

        // Declining on timeout uses the same path as Deny, so a late button tap after the timeout
        // does nothing.
        var work = new DispatchWorkItem(() => respond(false));
        timeoutWork = work;
        DispatchQueue.main.asyncAfter(30, work);
    }

    public override void layoutSubviews() {
        base.layoutSubviews();
        var inset = Units.s(32);
        var width = view.width - inset * 2;

        // The pens are set before textHeight is measured below, because the wrapped height depends
        // on the font.
        titleLabel.pen = new Pen(FontDaltalia.book(22 * Units.S), Theme.textTitle);
        messageLabel.pen = new Pen(FontDaltalia.regular(15 * Units.S), Theme.textBold.alpha(0.8));

        foreach (var b in new[] { allowButton, allowEveryTimeButton })
            b.pen = new Pen(FontDaltalia.medium(17 * Units.S), Theme.textTitle);
        denyButton.pen = new Pen(FontDaltalia.medium(16 * Units.S), Theme.textSubtle);

        iconView.top(0, inset, Units.s(60), Units.s(60));
        // The corner radius is 22% of the icon side, for example 13.2 for a 60-point icon.
        iconView.cornerRadius = Units.s(60) * 0.22;

        titleLabel.top(0, iconView.bottomEdge + Units.s(20), width, titleLabel.textHeight(width));
        messageLabel.top(0, titleLabel.bottomEdge + Units.s(12), width, messageLabel.textHeight(width));

        allowButton.top(0, messageLabel.bottomEdge + Units.s(28), width, Units.s(50));
        allowButton.radius = Units.s(25);
        allowEveryTimeButton.top(0, allowButton.bottomEdge + Units.s(10), width, Units.s(50));
        allowEveryTimeButton.radius = Units.s(25);
        denyButton.top(0, allowEveryTimeButton.bottomEdge + Units.s(10), width, Units.s(44));
    }

    void respondAllowEveryTime() {
        // For types with separate read and write access, the action "read" raises readAccess and
        // any other action raises writeAccess. Other types raise their single accessLevel. The
        // request is then answered as allowed.
        var t = permType;
        if (t.hasReadWrite)
            if (action == "read") t.readAccess = AccessLevel.always;
            else t.writeAccess = AccessLevel.always;
        else
            t.accessLevel = AccessLevel.always;
        respond(true);
    }

    void respond(bool allowed) {
        // hasResponded is set before anything else, so a second call from a button or the timer
        // returns at once.
        if (hasResponded) return;
        hasResponded = true;
        timeoutWork?.cancel();
        // onResult runs in the dismiss completion, so the caller gets the answer only after the
        // prompt is gone.
        dismiss(true, () => onResult?.Invoke(allowed));
    }

    /// <summary>A supplied sentence wins; the locally-built one is the fallback.</summary>
    static string resolveTitle(PermissionType permType, string action, string notificationTitle) =>
        string.IsNullOrEmpty(notificationTitle) ? buildTitle(permType, action) : notificationTitle;

    static string resolveBody(PermissionType permType, string action, Dictionary<string, string> command, string assistantName, string notificationBody) =>
        string.IsNullOrEmpty(notificationBody) ? buildMessage(permType, action, command, assistantName) : notificationBody;

    static string buildTitle(PermissionType permType, string action) {
        // Any type other than location, calendar or reminders falls to the health wording.
        switch (permType) {
            case PermissionType.location:
                return "Access Your Location".localized;
            case PermissionType.calendar:
                // "add" and "create" share a wording. Any unknown action, including "read" or
                // null, gets the read wording.
                switch (action) {
                    case "add": case "create": return "Add to Your Calendar".localized;
                    case "update": return "Update Your Calendar".localized;
                    case "delete": return "Remove from Calendar".localized;
                    default: return "Read Your Calendar".localized;
                }
            case PermissionType.reminders:
                switch (action) {
                    case "add": case "create": return "Create a Reminder".localized;
                    case "update": return "Update a Reminder".localized;
                    case "delete": return "Remove a Reminder".localized;
                    default: return "Read Your Reminders".localized;
                }
            default:
                return "Read Health Data".localized;
        }
    }

    static string buildMessage(PermissionType permType, string action, Dictionary<string, string> command, string assistantName) {
        // "title" wins whenever the key is present, even if its value is empty; "metric" is used
        // only when "title" is missing. command must not be null.
        var detail = command.GetValueOrDefault("title") ?? command.GetValueOrDefault("metric");
        // An empty detail becomes null, so the message falls back to the sentence without a quoted
        // second line.
        var quotedDetail = string.IsNullOrEmpty(detail) ? null : detail;
        switch (permType) {
            case PermissionType.location:
                // The %1$@ slot takes assistantName and %2$@ takes the detail, which appears on
                // its own line in curly quotes.
                return "%1$@ would like to access your current location to provide relevant information.".localized.format(assistantName);
            case PermissionType.calendar:
                if (quotedDetail != null) switch (action) {
                    case "add": case "create": return "%1$@ would like to add a new event to your calendar:\n“%2$@”".localized.format(assistantName, quotedDetail);
                    case "update": return "%1$@ would like to update an event in your calendar:\n“%2$@”".localized.format(assistantName, quotedDetail);
                    case "delete": return "%1$@ would like to remove an event from your calendar:\n“%2$@”".localized.format(assistantName, quotedDetail);
                    default: return "%1$@ would like to read events from your calendar:\n“%2$@”".localized.format(assistantName, quotedDetail);
                }
                switch (action) {
                    case "add": case "create": return "%1$@ would like to add a new event to your calendar.".localized.format(assistantName);
                    case "update": return "%1$@ would like to update an event in your calendar.".localized.format(assistantName);
                    case "delete": return "%1$@ would like to remove an event from your calendar.".localized.format(assistantName);
                    default: return "%1$@ would like to read events from your calendar.".localized.format(assistantName);
                }
            case PermissionType.reminders:
                if (quotedDetail != null) switch (action) {
                    case "add": case "create": return "%1$@ would like to create a new reminder:\n“%2$@”".localized.format(assistantName, quotedDetail);
                    case "update": return "%1$@ would like to update a reminder:\n“%2$@”".localized.format(assistantName, quotedDetail);
                    case "delete": return "%1$@ would like to remove a reminder:\n“%2$@”".localized.format(assistantName, quotedDetail);
                    default: return "%1$@ would like to read your reminders:\n“%2$@”".localized.format(assistantName, quotedDetail);
                }
                switch (action) {
                    case "add": case "create": return "%1$@ would like to create a new reminder.".localized.format(assistantName);
                    case "update": return "%1$@ would like to update a reminder.".localized.format(assistantName);
                    case "delete": return "%1$@ would like to remove a reminder.".localized.format(assistantName);
                    default: return "%1$@ would like to read your reminders.".localized.format(assistantName);
                }
            default:
                // With a detail such as "Steps", the quoted variant adds that value on a second
                // line.
                if (quotedDetail != null)
                    return "%1$@ would like to read your health data:\n“%2$@”".localized.format(assistantName, quotedDetail);
                return "%1$@ would like to read your health data.".localized.format(assistantName);
        }
    }
}
