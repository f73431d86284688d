using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Acheron;

namespace IxvoTia;

/// A transcript line in the same shape the Daltalia API uses for calls:
/// agent/human/announcement, with optional time ranges for audio playback.
public sealed record DaltaliaLine(string role, string text, double? timestamp = null,
	List<double> time_range = null, string announcement_type = null, string phone_number = null,
	string speaker_id = null, string speaker_label = null, string tool_name = null,
	string participant_phone = null, string model_tier = null, string current_model = null,
	string assistant_id = null, string to_assistant_id = null, string transcript_id = null,
	string translated_text = null, string source_language = null, string translation_language = null,
	string translation_state = null, bool? is_final = null) {
	public bool isAgent => role == "agent";
	public bool isHuman => role == "human";
	public bool isAnnouncement => role == "announcement";
	/// The API injects user texts to the server-tool assistant as announcements so the
	/// model hears what the user said while they were away from the call. Those are not
	/// transcript — hide them.
	public bool isAssistantRelay => isAnnouncement && announcement_type == "user_message"
		&& string.IsNullOrEmpty(phone_number);

	/// The native TranscriptLine for a call-log row. Null for non-transcript entries.
	public TranscriptLine toTranscriptLine(List<string> activeParticipants = null, string assistantId = null) {
		// Empty text produces no bubble, whatever its role or announcement type.
		if (text.Length == 0) return null;
		// Any other non-empty announcement_type falls back to the generic label; null or empty
		// means no label.
		var announcement = announcement_type switch {
			"tool_call" => "Tool Call Announcement",
			"user_message" => "User Announcement",
			{ Length: > 0 } => "Announcement",
			_ => null,
		};
		// These types are only control events, so they never show in the transcript even though
		// the announcement label above was computed.
		if (announcement_type is "ending" or "call_ended" or "model_tier_selected") return null;
		if (isAssistantRelay) return null;
		// A missing is_final counts as final. An explicit assistantId from parse takes precedence
		// over this entry's own id.
		return new TranscriptLine(text, isHuman, isAnnouncement, announcement, tool_name, null,
			timestamp is { } t ? new Date(t) : null, time_range ?? new List<double>(),
			phone_number, speaker_id, activeParticipants ?? new List<string>(), participant_phone,
			announcement_type, assistantId ?? uuid(assistant_id), uuid(to_assistant_id),
			translated_text, source_language, translation_language, translation_state,
			is_final ?? true);
	}

	/// The API mixes case; our GUID keys compare by value, so normalize to the canonical form.
	static string uuid(string text) => Guid.TryParse(text, out var guid) ? guid.ToString() : null;

	/// Parses chronological call-log entries into transcript bubbles: tracks which participants
	/// are present from join/left announcements, seeds the speaking assistant from the given
	/// call assistant, and resolves transfer entries into the assistant handoff state.
	public static List<TranscriptLine> parse(List<DaltaliaLine> entries, string callAssistantId = null) {
		// Rebuilt on each call and built up in entry order, so entries must be chronological for
		// presence and assistant context to come out right.
		var participants = new List<string>();
		// Seed assistant context from the call entity's assistant_id.
		string assistant = callAssistantId;
		var lines = new List<TranscriptLine>();
		foreach (var daltalia in entries) {
			if (daltalia.isAnnouncement) {
				// Joins are de-duplicated, so a repeated join does not list a phone twice. A left
				// entry removes every copy.
				if (daltalia.announcement_type == "joined" && daltalia.participant_phone is { } joined
					&& !participants.Contains(joined)) participants.Add(joined);
				if (daltalia.announcement_type == "left" && daltalia.participant_phone is { } left)
					participants.RemoveAll(phone => phone == left);
			}
			// Both ids go through uuid, so unparseable or differently cased ids become null or the
			// canonical form before comparison.
			string fromId = uuid(daltalia.assistant_id), toId = uuid(daltalia.to_assistant_id);
			string lineAssistant;
			// A transfer entry is attributed to the assistant handing off, then the running
			// assistant switches to the target. With no to_assistant_id the speaker stays the
			// same.
			if (daltalia.announcement_type == "transfer") {
				// The transfer entry keeps the previous speaker; later lines belong to the target.
				lineAssistant = fromId ?? assistant;
				assistant = toId ?? lineAssistant;
			} else {
				// Any ordinary entry that names an assistant overrides the running context, so
				// later entries without an id inherit it.
				if (fromId != null) assistant = fromId;
				lineAssistant = fromId ?? assistant;
			}
			// Pass a copy so each line keeps the participant set as it was at that point; the
			// running list is still changed by later join and left entries.
			var line = daltalia.toTranscriptLine(participants.ToList(), lineAssistant);
			if (line != null) lines.Add(line);
		}
		// The API stamps entries in completion order, so a longer sentence overlapping
		// a shorter one can carry an earlier start than it. The native highlighter assumes
		// sorted ranges: widening the entry to the interval up to the next ranged entry's
		// start only ever makes the range cover more of the same segment.
		for (int i = 0; i < lines.Count; i++) {
			// Entries without both a start and an end cannot be widened, and announcements do not
			// take part in playback highlighting.
			if (lines[i].isAnnouncement || lines[i].timeRange.Count < 2) continue;
			int next = i + 1;
			while (next < lines.Count && (lines[next].isAnnouncement || lines[next].timeRange.Count < 2)) next++;
			// Widen only when the next ranged entry starts after this one ends; an overlapping or
			// earlier next start leaves the range as stamped. Example: [2.0, 3.5] followed by
			// [4.0, 5.0] becomes [2.0, 4.0], while [2.0, 4.5] followed by [4.0, 5.0] is unchanged.
			if (next < lines.Count && lines[next].timeRange[0] > lines[i].timeRange[1]) {
				lines[i] = lines[i].withTimeRange(new List<double> { lines[i].timeRange[0], lines[next].timeRange[0] });
			}
		}
		return lines;
	}
}

public sealed class DaltaliaUser {
	public readonly string user_id, iap_transaction_uid;
	public string voice;
	public readonly string language;
	public string agent_language;
	public readonly string carrier_name, carrier_type, receptionistAssistantId;
	public readonly int voice_clone_limit;
	public bool recording_enabled;
	public bool introduce_daltalia;
	public IntroRecording intro_recording;
	public IntroductionPreferenceStruct unknown_introduction;
	public bool callbacks_enabled, voicemail_enabled, typing_sound;
	public IReadOnlyList<AccountDevice> devices = [];
	public CallAudioStruct hold_music, background_audio;
	public List<CallAudioStruct> call_audio_files;
	public readonly string voip_number;
	public readonly bool personalization;
	public readonly string context;
	public readonly bool data_retention, contacts_autosave_enabled, deleted_account;
	public readonly string alternate_phone_number, device_photo;
	public readonly string name, phone_number;
	public readonly string referred_by_user_id;
	public readonly Referral referral;
	public readonly Acquisition source;
	public readonly Setup setup;
	public readonly string timezone, signup_provider;
	public readonly string email;
	public readonly Date? email_verified_at;
	public readonly Date createdAt;
	public readonly Date? updated_at;
	public double credits;
	public readonly string complimentaryProUntil;
	public readonly string tier;
	public readonly string firstTextStage;
	public Dictionary<string, string> assistantFolders;
	public string primaryDeviceId;
	/// <summary>
	/// True when any registered device reports the platform "macos".
	/// </summary>
	public bool hasDesktopDevice => devices.Any(device => device.platform == "macos");
	public string vaultKeyId;

	public DaltaliaUser(UserStruct @new) {
		// Never null after construction, so callers can index without a check.
		assistantFolders = @new.body.assistantFolders ?? new Dictionary<string, string>();
		var settings = @new.body.settings;
		user_id = @new.id;
		// When there is no in-app purchase record, the all-zero GUID string is used in place of
		// null.
		iap_transaction_uid = @new.body.iap?.transactionUid ?? "00000000-0000-0000-0000-000000000000";
		voice = settings?.voice ?? "";
		language = settings?.language ?? "";
		agent_language = settings?.agentLanguage ?? "";
		carrier_name = @new.body.carrier?.name ?? "";
		carrier_type = @new.body.carrier?.type ?? "";
		receptionistAssistantId = @new.receptionistAssistantId;
		voice_clone_limit = @new.body.voiceCloneLimit ?? 0;
		recording_enabled = settings?.recording ?? false;
		callbacks_enabled = settings?.callbacks ?? false;
		introduce_daltalia = settings?.introduceDaltalia ?? false;
		intro_recording = settings?.introRecording;
		unknown_introduction = settings?.unknownIntroduction;
		voicemail_enabled = settings?.voicemail ?? false;
		// Typing sound, personalization, data retention and contacts autosave default to on when
		// settings are missing; the other toggles default to off.
		typing_sound = settings?.typingSound ?? true;
		hold_music = settings?.holdMusic;
		background_audio = settings?.backgroundAudio;
		call_audio_files = settings?.callAudioFiles ?? new List<CallAudioStruct>();
		voip_number = @new.daltaliaPhoneNo ?? "";
		personalization = settings?.personalization ?? true;
		context = DaltaliaAPI.memoryString(@new.body.memory);
		data_retention = settings?.dataRetention ?? true;
		contacts_autosave_enabled = settings?.contactsAutosave ?? true;
		deleted_account = @new.deleted;
		// Only the first alternate number is kept; null when the list is missing or empty.
		alternate_phone_number = @new.body.alternatePhoneNos?.FirstOrDefault();
		device_photo = @new.body.devicePhoto;
		name = @new.name;
		phone_number = @new.phoneNo;
		createdAt = @new.createdAt;
		updated_at = @new.updatedAt;
		referred_by_user_id = @new.referredByUserId;
		var referral = @new.body.referral;
		this.referral = referral is null ? null : new Referral(
			referral.code, referral.status, referral.referredAt);
		var acquisition = @new.body.acquisition;
		source = acquisition is null
			? null
			: new Acquisition(acquisition.source, acquisition.answeredAt);
		setup = @new.body.setup;
		timezone = @new.body.timezone;
		// A pending address stands in when no confirmed email exists, so email can be unverified
		// while email_verified_at is null.
		email = @new.body.email ?? @new.body.pendingEmail;
		email_verified_at = @new.body.emailVerifiedAt;
		signup_provider = @new.body.signupProvider;
		credits = @new.credits ?? 0;
		complimentaryProUntil = @new.body.complimentaryProUntil;
		tier = @new.tier;
		firstTextStage = @new.body.firstTextStage;
	}

	public sealed class Referral {
		public string code;
		public string status;
		public string referredAt;
		public Referral(string code, string status, string referredAt) {
			this.code = code;
			this.status = status;
			this.referredAt = referredAt;
		}
	}

	public sealed class Acquisition {
		public string source;
		public string answeredAt;
		public Acquisition(string source, string answeredAt) {
			this.source = source;
			this.answeredAt = answeredAt;
		}
	}
}
