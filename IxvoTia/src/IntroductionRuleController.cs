/*
 * Carries out rule changes for one audience on behalf of the screen held in vc. Updates are
 * optimistic: apply writes the new preference into the observed user or contact data, vc reloads,
 * and only then is the server called; a failure makes revert restore the earlier preference and
 * show an error. Choosing custom without a recording goes through the recorder, whose result sets
 * the custom preference.
 */
namespace IxvoTia;

using Acheron;

public class IntroductionRuleController {
    public IntroductionRuleViewController? vc;
    public readonly IntroductionAudience audience;
    public IntroductionRuleController(IntroductionAudience audience) { this.audience = audience; }

    /// <summary>
    /// With no stored preference the current mode counts as inherit. Picking the current mode again
    /// changes nothing, except that custom without a recording reopens the recorder.
    /// </summary>
    public void select(IntroductionMode mode) {
        var current = audience.preference?.introductionMode ?? IntroductionMode.inherit;
        if (mode == current) {
            if (mode == IntroductionMode.custom && audience.preference?.recordingValue == null) openRecorder();
            return;
        }
        // Custom is not saved here without a recording; the mode switches when the recorder hands
        // one back.
        if (mode == IntroductionMode.custom && audience.preference?.recordingValue == null) {
            openRecorder();
            return;
        }
        persist(mode);
    }

    public void openRecorder() {
        var recorder = new IntroRecordingViewController(audience.scope, recording => {
            apply(recording.preference(IntroductionMode.custom));
            vc?.reload();
        });
        // Nothing is pushed when vc is unset or not inside a navigation controller.
        vc?.navigationController?.pushViewController(recorder, animated: true);
    }

    public void confirmDeleteRecording() {
        // Needs vc to present the sheet and a recording to delete.
        if (vc == null || audience.preference?.recordingValue == null) return;
        var message = audience is IntroductionAudience.UnknownCallers
            ? "Unknown callers will return to your default introduction.".localized
            : "This caller will return to your default introduction.".localized;
        new Alert(
            title: "Delete Custom Recording?".localized,
            message: message,
            style: Alert.Style.actionSheet)
          .addAction("Cancel".localized, style: Alert.ActionStyle.cancel)
          .addAction("Delete".localized, style: Alert.ActionStyle.destructive, handler: deleteRecording)
          .present(vc);
    }

    void persist(IntroductionMode mode) {
        var previous = audience.preference;
        // The with expression keeps the other fields, such as the recording, and replaces only the
        // mode.
        apply((previous ?? new()) with { mode = mode.rawValue });
        vc?.reload();
        switch (audience) {
            case IntroductionAudience.UnknownCallers:
                DaltaliaAPI.setUnknownIntroductionMode(
                    mode,
                    success: () => { },
                    failure: () => revert(previous, "The rule for unknown callers couldn't be saved. Please try again.".localized)
                );
                break;
            case IntroductionAudience.Contact:
                // The server call is keyed by the current group's primary contact; with no id, the
                // local change is undone at once.
                var contactId = audience.resolvedContactGroup?.primaryContact.raw.id;
                if (contactId == null) {
                    revert(previous, "This contact is no longer available.".localized);
                    return;
                }
                DaltaliaAPI.setContactIntroductionMode(
                    contactId,
                    mode,
                    success: () => { },
                    failure: () => revert(previous, "This caller's introduction rule couldn't be saved. Please try again.".localized)
                );
                break;
        }
    }

    void deleteRecording() {
        var previous = audience.preference;
        // Resets to a bare inherit preference with no recording; a failure shows the server's
        // reason.
        apply(new() { mode = IntroductionMode.inherit.rawValue });
        vc?.reload();
        DaltaliaAPI.deleteIntroRecording(
            audience.scope,
            success: () => { },
            failure: reason => revert(previous, reason)
        );
    }

    void revert(IntroductionPreferenceStruct? previous, string message) {
        // A null previous restores inherit rather than leaving the optimistic value.
        apply(previous ?? new() { mode = IntroductionMode.inherit.rawValue });
        vc?.reload();
        vc?.showError(message);
    }

    void apply(IntroductionPreferenceStruct preference) {
        switch (audience) {
            case IntroductionAudience.UnknownCallers:
                Observers.user.user.raw.unknown_introduction = preference;
                break;
            case IntroductionAudience.Contact:
                // Every contact in the group gets the same preference, so all numbers of one
                // person share one rule.
                foreach (var contact in audience.resolvedContactGroup?.contacts ?? []) contact.raw.body.introduction = preference;
                break;
        }
    }
}
