/*
 * Tracks the signed-in user by combining the server user record with name, phone and onboarding
 * fields from the Firebase user document. initialLoad waits for both sources before it publishes.
 * refreshUser and refreshCredits later re-fetch the server record on the main queue. Credit
 * changes go through applyCredits, which posts creditsDidChange only when the value actually
 * differs. Many accessors read user.raw directly and need a loaded user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Text.Json;
using Acheron;

namespace IxvoTia
{
	public class UserObserver : Observer<User>
	{
		public readonly Published<User> userFlow = new(null);

		public User user {
			get => userFlow.value;
			private set => userFlow.value = value;
		}

		// MARK: Delegated Properties
		public string userId => Firebase.userId ?? ""; 
		string firebaseName = "";
		public string name {
			get {
				var name = user?.raw.name ?? "";
				// The server name wins when it is non-empty. Otherwise the Firebase name, or ""
				// before fetchFirebaseUserData runs, is returned.
				return name.Length > 0 ? name : firebaseName;
			}
		}

		public string phoneNumber {
			get {
				var number = user?.raw.phone_number ?? "";
				return number.Length > 0 ? number : firebasePhoneNumber;
			}
		}

		string firebasePhoneNumber = "";
		/// <summary>
		/// These accessors dereference user.raw with no null check, so they should only be read
		/// after a user has loaded.
		/// </summary>
		public string receptionistAssistantId => user.raw.receptionistAssistantId;
		public string user_context => user.raw.context ?? "";
		public string voip_number => user.raw.voip_number;
		
		public bool isOnboardingComplete => firebaseIsOnboarded;
		bool firebaseIsOnboarded;
		
		public string inheritedVoiceName => user.raw.voice;
		public string iap_transaction_uid => user.raw.iap_transaction_uid;
		public string carrier_name => user?.raw.carrier_name ?? "";
		public bool phoneIsAndroid {
			get {
				var devices = user?.raw.devices;
				// True when there is no device list, when no device reports "ios", or when any
				// device reports "android". A user with one ios and one android device therefore
				// counts as Android.
				return devices is null
					|| !devices.Any(device => device.platform == "ios")
					|| devices.Any(device => device.platform == "android");
			}
		}
		public bool personalization => user.raw.personalization;
		public bool data_retention => user.raw.data_retention;
		public bool contacts_autosave_enabled => user.raw.contacts_autosave_enabled;
		public string agent_language => user.raw.agent_language;
		public bool recording_enabled => user.raw.recording_enabled;
		public bool voicemail_enabled => user.raw.voicemail_enabled;
		public bool introduce_daltalia => user.raw.introduce_daltalia;
		public IntroRecording intro_recording => user?.raw.intro_recording;
		public IntroductionPreferenceStruct unknown_introduction => user.raw.unknown_introduction;
		public bool callbacks_enabled => user.raw.callbacks_enabled;
		// Clicky keyboard sound, on by default until the user opts out.
		public bool typing_sound => user?.raw.typing_sound ?? true;
		public CallAudioStruct hold_music => user?.raw.hold_music;
		public CallAudioStruct background_audio => user?.raw.background_audio;
		public List<CallAudioStruct> call_audio_files => user?.raw.call_audio_files ?? new System.Collections.Generic.List<CallAudioStruct>();
		public string alternate_phone_number => user.raw.alternate_phone_number ?? "";
		public string devicePhoto => user?.raw.device_photo;
		/// <summary>
		/// Only applyCredits writes this value, so it stays 0 until a server fetch succeeds.
		/// </summary>
		public double creditsLeft { get; private set; }
		public string user_language => user.raw.language;
		public string acquisitionSource => user?.raw.source?.source;

		// The Referral Pro period: 31 days from when the referral was
		// redeemed. While the flag below is off this stays null.
		public static readonly bool referralProMonthEnabled = false;
		public Date? referralProExpirationDate {
			get {
				// While the flag is false every later step is skipped.
				if (!referralProMonthEnabled) return null;
				var raw = user?.raw;
				if (raw == null || raw.referred_by_user_id == null) return null;
				var referredAt = raw.referral?.referredAt;
				if (referredAt == null) return null;
				if (Date.fromISOFormatted(referredAt) is not {} parsed) return null;
				// 31 × 86400 = 2,678,400 seconds after redemption.
				return parsed.addingTimeInterval(31 * 86400);
			}
		}

		public bool referralProActive =>
			referralProExpirationDate is {} expiration
				&& expiration > new Date();

		public int referralProDaysRemaining {
			get {
				if (referralProExpirationDate is not {} expiration) return 0;
				// Partial days round up, so 1.2 days left reports 2. A past expiration gives a
				// ceiling of 0 or less, which is clamped to 0.
				return Math.Max(0, (int)Math.Ceiling(expiration.timeIntervalSinceNow / 86400d));
			}
		}

		// A timeboxed Pro grant. Null when no grant is set.
		public Date? complimentaryProExpirationDate {
			get {
				var raw = user?.raw.complimentaryProUntil;
				// A missing or empty string means no grant, and parsing is not attempted.
				if (raw == null || raw.Length == 0) return null;
				return Date.fromISOFormatted(raw);
			}
		}

		public bool complimentaryProActive =>
			complimentaryProExpirationDate is {} expiration
				&& expiration > new Date();

		public int complimentaryProDaysRemaining {
			get {
				if (complimentaryProExpirationDate is not {} expiration) return 0;
				// Rounds the same way as referralProDaysRemaining, up to a whole day and never
				// below 0.
				return Math.Max(0, (int)Math.Ceiling(expiration.timeIntervalSinceNow / 86400d));
			}
		}

		public void updateName(string name)
		{
			firebaseName = name;
		}

		public void refreshUser(Action complete)
		{
			DaltaliaAPI.fetchUsers((raws) => {
				DispatchQueue.main.async(() => {
					var first = raws.FirstOrDefault();
					// With no user returned, the current user and credits are kept. complete still
					// runs, so the Task overload below always finishes.
					if (first is null) { complete(); return; }
					// Sets user directly and does not add it to the index.
					user = new User(first);
					applyCredits(first.credits);
					Observers.appStore.mirrorSubscriptionToAppGroup();
					complete();
				});
			});
		}

		public Task refreshUser()
		{
			var done = new TaskCompletionSource();
			// The callback fires once on each path of refreshUser, so SetResult is called once.
			refreshUser(() => done.SetResult());
			return done.Task;
		}

		public void notifyUpdate() {
			// Writes the current user back through the setter into userFlow, for callers that
			// changed user in place.
			user = user;
		}

		public void fetchFirebaseUserData(Action complete)
		{
			var uid = Firebase.userId;
			// With no Firebase uid or no document, the stored Firebase fields keep their values
			// and complete still runs.
			if (uid is null) { complete(); return; }

			Firebase.fetchUserDoc(uid, data => {
				if (data is null) { complete(); return; }

				this.firebaseName = AttributesAcheron.@string(data, "name") ?? "";
				this.firebasePhoneNumber = AttributesAcheron.@string(data, "phone_number") ?? "";
				// Missing keys fall back to "" or false.
				this.firebaseIsOnboarded = AttributesAcheron.@bool(data, "isOnboarded") ?? false;
				complete();
			});
		}


		public void refreshCredits()
		{
			DaltaliaAPI.fetchUsers((raws) => {
				var user = raws.FirstOrDefault();
				// If no user is returned, credits are left unchanged and no notification is
				// posted.
				if(user is null) return;
				DispatchQueue.main.async(() => {
					applyCredits(user.credits);
				});
			});
		}

		// A changed value is broadcast so views can refresh without polling.
		private void applyCredits(double newValue)
		{
			// Compares doubles exactly, and an equal value posts nothing. A first load of 0 over
			// the initial 0 stays silent.
			if (creditsLeft == newValue) return;
			creditsLeft = newValue;
			NotificationCenter.post(NotificationUserObserver.creditsDidChange, null);
		}

		// Firebase (source for name/phone/onboarded) and the server (source
		// for everything else) both have to land before we publish.
		public override void initialLoad (Action<List<User>> complete)
		{
			// Counts the two pending sources. Both callbacks decrement it on the main queue, so
			// whichever finishes second runs the tail of step once.
			int remaining = 2;
			User loadedUser = null;

			void step() {
				remaining -= 1;
				if (remaining > 0) return;
				// With no server user, credits become 0 and complete gets an empty list.
				applyCredits(loadedUser?.raw.credits ?? 0);
				complete(loadedUser is null ? new List<User>() : new() { loadedUser });
			}

			// The Firebase callback is hopped onto the main queue so it updates the shared counter
			// on the same queue as the server callback.
			fetchFirebaseUserData(() => DispatchQueue.main.async(step));
			DaltaliaAPI.fetchUsers((raws) => {
				var first = raws.FirstOrDefault();
				// The User is built off the main queue and assigned on it.
				var fetchedUser = first is null ? null : new User(first);
				DispatchQueue.main.async(() => {
					loadedUser = fetchedUser;
					step();
				});
			});
		}

		public override void onIndexLoaded ()
		{
			// Takes the first indexed user, and an empty index leaves everything unchanged. The
			// app-group mirror, timezone sync and keyring refresh follow in that order after user
			// is set.
			var first = index.Values.FirstOrDefault();
			if (first is null) return;

			user = first;
			Observers.appStore.mirrorSubscriptionToAppGroup();
			DaltaliaAPI.syncTimezone();
			VaultKeyring.refresh();
		}

		public bool hasAutomaticDialingAccess => true;

		/// <summary>
		/// Reads the carrier through Observers.user rather than this instance. The name is
		/// lowercased before the check, and it is "" when no user is loaded.
		/// </summary>
		public bool hasThreeCodeCarrier => CallAnsweringController.isTMobileNetwork(Observers.user.carrier_name.ToLowerInvariant());
	}
}
