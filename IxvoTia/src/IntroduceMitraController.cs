/*
 * Handles actions from the introduction settings screen using optimistic updates. Each change is
 * first written to local user or contact data and announced through the observers. The change is
 * then sent to the API, whose failure callback restores the captured previous values, reloads
 * where needed and shows an error through vc. Success callbacks are empty because the local state
 * already matches. Contact changes go through apply, which writes one mode to every contact of a
 * group.
 */
using System;
using System.Linq;
using Acheron;

namespace IxvoTia;

public class IntroduceMitraController
{
	/// <summary>
	/// The view controller sets this back-reference in setupSubviews; alerts and navigation are
	/// skipped while it is null.
	/// </summary>
	public IntroduceMitraViewController? vc;

	/// <summary>
	/// The flag changes at once. If the request fails, it is set back to !on.
	/// </summary>
	public void onDefaultToggled(bool on)
	{
		Observers.user.user.raw.introduce_daltalia = on;
		Observers.user.notifyUpdate();

		DaltaliaAPI.setIntroduceDaltalia(on, () => { }, () =>
		{
			Observers.user.user.raw.introduce_daltalia = !on;
			Observers.user.notifyUpdate();
			vc?.showError("Your default setting couldn't be saved. Please try again.".localized);
		});
	}

	/// <summary>
	/// When no default recording exists yet, saving the first one also turns the default
	/// introduction on.
	/// </summary>
	public void onDefaultRecordTapped() => openDefaultRecorder(IntroductionRecordingValue.from(Observers.user.intro_recording) == null);

	/// <summary>
	/// deleteDefault runs only after the user confirms with Delete; Cancel leaves everything
	/// unchanged.
	/// </summary>
	public void onDeleteDefaultTapped()
	{
		if (vc == null) return;

		new Alert("Delete Default Recording?".localized,
			"This also turns off the default introduction. Caller-specific recordings are not affected.".localized)
			.addAction("Cancel".localized, Alert.ActionStyle.cancel)
			.addAction("Delete".localized, Alert.ActionStyle.destructive, deleteDefault)
			.present(vc);
	}
	public void openUnknownCallers() => vc?.navigationController?.pushViewController(new IntroductionRuleViewController(IntroductionAudience.unknownCallers), true);

	public void open(ContactGroup contactGroup) => vc?.navigationController?.pushViewController(new IntroductionRuleViewController(IntroductionAudience.contact(contactGroup)), true);

	public void openContactPicker()
	{
		if (vc == null) return;
		var navigationController = new AENavigationController(new IntroductionContactPickerViewController(group => open(group)));
		// The picker sheet can rest at medium or large height.
		navigationController.sheetDetents = [.. new[] { SheetDetent.medium, SheetDetent.large }];
		vc.present(navigationController);
	}

	/// Sets a person back to Default
	public void reset(ContactGroup contactGroup, Action<bool> completion)
	{
		// The old mode is captured so a failed request can restore it; a group with no
		// introduction data uses the enum's zero value.
		var previousMode = contactGroup.introduction?.introductionMode ?? 0;
		apply(IntroductionMode.inherit, contactGroup);
		// The completion receives true before the server answers and is not called again if the
		// request fails.
		completion(true);
		// The row is removed with an animation before the contacts trigger fires;
		// removeOverrideRow blocks reloads while it deletes the row.
		vc?.removeOverrideRow(contactGroup);
		Observers.contacts.trigger();

		DaltaliaAPI.setContactIntroductionMode(contactGroup.primaryContact.raw.id, IntroductionMode.inherit, () => { }, () =>
		{
			apply(previousMode, contactGroup);
			Observers.contacts.trigger();
			vc?.reload();
			vc?.showError("This person couldn't be returned to the default. Please try again.".localized);
		});
	}

	void openDefaultRecorder(bool enableOnSave)
	{
		var controller = new IntroRecordingViewController(IntroductionScope.defaultIntroduction, recording =>
		{
			// The new recording is stored locally as soon as the recorder reports a save.
			Observers.user.user.raw.intro_recording = recording.raw;
			Observers.user.notifyUpdate();

			if (enableOnSave)
			{
				Observers.user.user.raw.introduce_daltalia = true;
				Observers.user.notifyUpdate();
				// Only the enable flag is sent here. If that fails, the recording stays saved but
				// the flag is set back to false.
				DaltaliaAPI.setIntroduceDaltalia(true, () => { }, () =>
				{
					Observers.user.user.raw.introduce_daltalia = false;
					Observers.user.notifyUpdate();
					vc?.showError("The recording was saved, but the default introduction is still off. Try turning it on again.".localized);
				});
			}

			vc?.reload();
		});
		vc?.navigationController?.pushViewController(controller, true);
	}
	void deleteDefault()
	{
		// Both values are captured so a failed delete restores the recording and the enabled state
		// together.
		var previousRecording = Observers.user.user.raw.intro_recording;
		var previousEnabled = Observers.user.user.raw.introduce_daltalia;
		Observers.user.user.raw.intro_recording = null;
		Observers.user.user.raw.introduce_daltalia = false;
		Observers.user.notifyUpdate();
		vc?.reload();

		DaltaliaAPI.deleteIntroRecording(IntroductionScope.defaultIntroduction, () => { }, reason =>
		{
			Observers.user.user.raw.intro_recording = previousRecording;
			Observers.user.user.raw.introduce_daltalia = previousEnabled;
			Observers.user.notifyUpdate();
			vc?.reload();
			vc?.showError(reason);
		});
	}

	/// Sets all contacts of a ContactGroup to the provided IntroductionMode
	static void apply(IntroductionMode mode, ContactGroup contactGroup) {
		// The with expression copies the existing preference with only mode replaced; a contact
		// that has no preference gets a new default one.
		foreach (var contact in contactGroup.contacts)
			contact.raw.body.introduction = (contact.raw.body.introduction ?? new IntroductionPreferenceStruct()) with { mode = mode.rawValue };
	}
}
