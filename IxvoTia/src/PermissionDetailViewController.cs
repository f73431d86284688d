/*
 * Shows one permission type's access levels as a checklist. There are two sections (read, then
 * write) when `hasReadWrite` is set, and one section otherwise. Tapping "Never" applies at once.
 * Other levels first check the OS state: a denied OS shows an alert pointing to settings, a
 * granted OS applies the level, and otherwise OS permission is requested and the level is applied
 * only if it is granted. `applySelection` writes to `permissionType` and calls
 * `DaltaliaAPI.syncPermissions`; its failure callback restores the previous values. OS status
 * flows re-run `refreshFromOS`, which reloads the table or pops the screen when the OS denies
 * access.
 */
using Acheron;
using Microsoft.UI.Xaml;

namespace IxvoTia;

public class PermissionDetailViewController : SettingsTableViewController
{
    public PermissionType permissionType;
    public override bool showsFringeOnTabSwitch => true;
    /// <summary>
    /// Section 0 holds read access and section 1 holds write access when `hasReadWrite` is set.
    /// </summary>
    private int baseSectionCount => permissionType.hasReadWrite ? 2 : 1;

    /// <summary>
    /// Every section shows the same level list, so a row index maps straight to `levels[row]`.
    /// </summary>
    private readonly IReadOnlyList<AccessLevel> levels = AccessLevel.settingsOptions;

    public PermissionDetailViewController(PermissionType type) : base(true)
    {
        this.permissionType = type;
    }

    /// <summary>
    /// Leaves the screen once the OS reports denial, since none of its choices can take effect.
    /// </summary>
    private void refreshFromOS()
    {
        if (permissionType.osDenied)
        {
            navigationController?.popViewController(true);
            return;
        }
        tableView.reloadData();
    }

    private void applySelection(AccessLevel level, int section)
    {
        // Saves all three values first, so the failure callback can restore them whichever one
        // changed.
        var oldRead = permissionType.readAccess;
        var oldWrite = permissionType.writeAccess;
        var oldAccess = permissionType.accessLevel;

        if (permissionType.hasReadWrite)
        {
            if (section is 0) permissionType.readAccess = level;
            else permissionType.writeAccess = level;
        }
        else
        {
            permissionType.accessLevel = level;
        }

        // For location, the background cache policy is also re-synced after every change.
        if (permissionType is PermissionType.location) Observers.location.syncBackgroundCachePolicy();

        // On failure, restores the saved levels, shows the reason, and reloads the table so the
        // checkmarks match.
        DaltaliaAPI.syncPermissions(null, reason =>
        {
            permissionType.readAccess = oldRead;
            permissionType.writeAccess = oldWrite;
            permissionType.accessLevel = oldAccess;
            new Alert("Connect Apps".localized, reason).addAction("OK".localized).present(this);
            tableView.reloadData();
        });
    }

    private void configureLevelCell(DMTableViewCell cell, IndexPath indexPath)
    {
        var level = levels[indexPath.row];
        cell.textLabel.text = level.title;
        cell.textLabel.pen = new Pen(FontDaltalia.regular(12 * Units.S), Theme.textBold, Alignment.left);

        bool selected;
        if (permissionType.hasReadWrite)
            selected = indexPath.section is 0 ? permissionType.readAccess == level : permissionType.writeAccess == level;
        else
        {
            var access = permissionType.accessLevel;
            // `alwaysForeground` has no row of its own, so it checks the "Always" row.
            selected = access == level || (level is AccessLevel.always && access is AccessLevel.alwaysForeground);
        }
        cell.accessoryType = selected ? AETableViewCell.Accessory.checkmark : AETableViewCell.Accessory.none;
        cell.accessoryTint = Theme.checkmarkTint;
    }

    private void refreshAfterPermissionSelectionChange(int changedSection)
    {
        // For calendar, every section is reconfigured after a change; for other types, only the
        // changed section.
        if (permissionType is PermissionType.calendar)
        {
            refreshVisiblePermissionSections(Enumerable.Range(0, baseSectionCount));
        }
        else
        {
            refreshVisiblePermissionSections(new[] { changedSection });
        }
    }

    private void refreshVisiblePermissionSections(IEnumerable<int> sections)
    {
        foreach (var section in sections)
        {
            for (var row = 0; row < levels.Count; row++)
            {
                var indexPath = new IndexPath(section, row);
                // Reconfigures, in place, the cells `cellForRow` returns. Any other cell gets
                // configured in `cell` when it is dequeued.
                if (tableView.cellForRow(indexPath) is DMTableViewCell cell) configureLevelCell(cell, indexPath);
            }
        }
    }

    private void showDeniedAlert()
    {
        // Health links to the Health app. Other types open app settings, and location opens the
        // location target.
        var isHealth = permissionType is PermissionType.health;
        var message = isHealth ? "Permission was denied. Please enable access in the Health app.".localized
                              : "Permission was denied. Please enable access in Settings.".localized;
        new Alert(null, message)
            .addAction("Cancel".localized, Alert.ActionStyle.cancel)
            .addAction(isHealth ? "Open Health".localized : "Open Settings".localized, handler: () =>
            {
                if (isHealth) ApplicationDaltalia.openDaltalia(new Uri("x-apple-health://"));
                else ApplicationDaltalia.openAppSettings(
                    permissionType is PermissionType.location ? AppSettingsTarget.location : AppSettingsTarget.app);
            })
            .present(this);
    }

    private void showNeedFullAccessAlert()
    {
        // Inserts the type's lowercased title, using the app locale, into the message.
        var typeName = permissionType.title.ToLower(Localization.locale);
        var message = "Read access requires Full Access. Please update %@ permission to Full Access in Settings.".localized.format(typeName);
        new Alert(null, message)
            .addAction("Cancel".localized, Alert.ActionStyle.cancel)
            .addAction("Open Settings".localized, handler: () => ApplicationDaltalia.openAppSettings(AppSettingsTarget.app))
            .present(this);
    }

    private void requestOSPermission(Action<bool> completion)
    {
        switch (permissionType)
        {
            case PermissionType.location:
                // The variable is declared before `sink` so the handler can dispose its own
                // subscription. `dropFirst` skips the current status, so `osGranted` is reported
                // after the next status change, and only once.
                IDisposable? statusSubscription = null;
                statusSubscription = Observers.location.locationStatusFlow.dropFirst().sink(scope, _ =>
                {
                    statusSubscription?.Dispose();
                    completion(permissionType.osGranted);
                });
                Observers.location.requestLocation();
                break;
            case PermissionType.calendar:
                Observers.permissions.requestCalendarAccess(completion);
                break;
            case PermissionType.reminders:
                Observers.permissions.requestRemindersAccess(completion);
                break;
            case PermissionType.health:
                // When Health is unavailable, the request reports false without asking.
                if (!PermissionsObserver.isHealthAvailable) { completion(false); break; }
                Observers.permissions.requestHealthAccess(completion);
                break;
        }
    }

    public override void setupSubviews()
    {
        base.setupSubviews();
        title = permissionType.title;
        tableView.rowHeight = Units.s(48);
        tableView.separatorColor = Theme.separator;

        // `dropFirst` skips the current status. Each later change calls `refreshFromOS` for as
        // long as `scope` lasts.
        switch (permissionType)
        {
            case PermissionType.location:
                Observers.location.locationStatusFlow.dropFirst().sink(scope, _ => refreshFromOS());
                break;
            case PermissionType.health:
                Observers.permissions.healthPermittedFlow.dropFirst().sink(scope, _ => refreshFromOS());
                break;
            case PermissionType.calendar:
                Observers.permissions.calendarStatusFlow.dropFirst().sink(scope, _ => refreshFromOS());
                break;
            case PermissionType.reminders:
                Observers.permissions.remindersStatusFlow.dropFirst().sink(scope, _ => refreshFromOS());
                break;
        }
    }

    public override void colorSubviews()
    {
        base.colorSubviews();

        tableView.headerPen = new Pen(FontDaltalia.medium(13 * Units.S), Theme.textSubtle, Alignment.left);
    }

    public override void viewWillAppear(bool animated)
    {
        base.viewWillAppear(animated);
        // Re-checks OS status on every appearance, because it may have changed while the screen
        // was hidden.
        refreshFromOS();
    }

    public override int numberOfSections(AETableView tableView) => baseSectionCount;

    public override int numberOfRows(AETableView tableView, int section) => levels.Count;

    public override UIElement cell(AETableView tableView, IndexPath indexPath)
    {
        var cell = tableView.dequeue<DMTableViewCell>("levelCell", () => new DMTableViewCell(AETableViewCell.Style.@default));
        configureLevelCell(cell, indexPath);
        return cell;
    }

    public override string? titleForHeader(AETableView tableView, int section)
    {
        if (permissionType.hasReadWrite)
        {
            return section is 0 ? "Allow read access".localized : "Allow write access".localized;
        }
        // Single-section types use the read header, except alarms, which use the write header.
        return permissionType is PermissionType.alarms ? "Allow write access".localized : "Allow read access".localized;
    }

    public override double heightForRow(AETableView tableView, IndexPath indexPath) => Units.s(48);

    public override double heightForHeader(AETableView tableView, int section) =>
        ScreenSettings.desktopHeaderHeight;

    public override void didSelectRow(AETableView tableView, IndexPath indexPath)
    {
        var selected = levels[indexPath.row];
        // "Never" needs no OS grant, so it skips every OS check.
        if (selected is AccessLevel.never) { applySelection(selected, indexPath.section); refreshAfterPermissionSelectionChange(indexPath.section); return; }
        if (permissionType.osDenied) { showDeniedAlert(); return; }
        var isWriteSection = permissionType.hasReadWrite && indexPath.section is 1;
        // The write section depends on the OS write grant; all other rows depend on `osGranted`.
        var osOK = isWriteSection ? permissionType.osWriteGranted : permissionType.osGranted;
        if (osOK) { applySelection(selected, indexPath.section); refreshAfterPermissionSelectionChange(indexPath.section); return; }
        // A read row whose OS write access is granted but read access is not gets the Full Access
        // alert, instead of a new OS request.
        if (permissionType.hasReadWrite && !isWriteSection && permissionType.osWriteGranted)
        {
            showNeedFullAccessAlert();
            return;
        }
        // After the request, the level is applied only if access was granted. `refreshFromOS` runs
        // either way, so it reloads the table or pops the screen if access is now denied.
        requestOSPermission(granted =>
        {
            if (granted) applySelection(selected, indexPath.section);
            refreshFromOS();
        });
    }
}

public static class AccessLevelDaltalia
{
    extension(AccessLevel level)
    {
        // The enum member's name. `from` reverses this mapping.
        public string rawValue => level.ToString();

        // Every level other than `never` and `askEachTime`, including `alwaysForeground`, is
        // titled "Always".
        public string title => level switch
        {
            AccessLevel.never => "Never".localized,
            AccessLevel.askEachTime => "Ask each time".localized,
            _ => "Always".localized,
        };
    }

    extension(AccessLevel)
    {
        public static IReadOnlyList<AccessLevel> settingsOptions => new[] { AccessLevel.never, AccessLevel.askEachTime, AccessLevel.always };
    }

    /// <summary>
    /// Casting to nullable lets `FirstOrDefault` return null for an unknown string instead of the
    /// enum's default value.
    /// </summary>
    public static AccessLevel? from(string rawValue) =>
        Enum.GetValues<AccessLevel>().Cast<AccessLevel?>().FirstOrDefault(level => level!.Value.rawValue == rawValue);
}
