/*
 * Builds the call menu opened from the desktop call button. The phone option counts as available
 * only when the user has a VoIP number and the system reports that tel: URIs can be launched.
 */
using Acheron;
using System;
using Windows.Foundation;
using Windows.System;

namespace IxvoTia {
public partial class ChatViewController {

	async void presentCallMenu() {
		var hasPhoneLine = Observers.user.voip_number.Length > 0;
		if (hasPhoneLine) {
			var result = await Launcher.QueryUriSupportAsync(new Uri("tel:0"), LaunchQuerySupportType.Uri);
			hasPhoneLine = result == LaunchQuerySupportStatus.Available;
		}
		new Menu()
			.add("In-App Call".localized, controller.onAudioCallTapped, glyph: "\uE720")
			.add("Phone Call".localized, controller.onPhoneCallTapped, "\uE717", false, !hasPhoneLine, hasPhoneLine ? null : "Unavailable".localized)
			.present(desktopCallButton);
	}

}

}
