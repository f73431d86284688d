/*
 * Wraps a scheduled item's raw record as an Observed entry and presents it through the
 * CallDelegate call properties. Contact name and number come from the shared contacts index when
 * the contact id is found there, otherwise from values stored in the record body. The assistant
 * comes from the record, else the receptionist. Fields a scheduled item cannot have yet report
 * fixed values or null.
 */
using System.Text.Json;
using Acheron;

namespace IxvoTia;

public class Schedule : Observed, CallDelegate
{
  public ScheduleStruct raw;

  public Schedule(ScheduleStruct raw)
  {
    this.raw = raw;
  }

  internal static bool isPhoneCallKind (string? kind)
  {
    var k = (kind ?? "").Trim().ToLowerInvariant();
    // A null, empty or whitespace-only kind counts as a phone call, as does " Phone_Call " after
    // trimming and lowercasing.
    return k.Length == 0 || k == "phone_call";
  }

  internal static string? nonEmptyDescription (string? description)
  {
    return string.IsNullOrWhiteSpace(description) ? null : description;
  }

  private string normalizedKind
  {
    get
    {
      return (raw.kind ?? "").Trim().ToLowerInvariant();
    }
  }

  public bool isPhoneCall => isPhoneCallKind(raw.kind);
  public bool isChatMessage => normalizedKind == "chat_message";
  public bool isTask => isChatMessage;
  public string? displayDescription => nonEmptyDescription(raw.body.description);

  /// <summary>
  /// Uses the record's assistant id, else the receptionist's id; null only when neither id exists
  /// or the lookup finds nothing.
  /// </summary>
  public Assistant? owningAssistant => 
    raw.assistantId is not null ? Observers.assistants.assistant(raw.assistantId) :
    Observers.assistants.receptionistId is not null ? Observers.assistants.assistant(Observers.assistants.receptionistId) :
    null;

  /// <summary>
  /// Trims the name; a null or blank name falls back to the localized default.
  /// </summary>
  public string assistantName =>
    owningAssistant?.name is { } a && a.Trim() is { Length: > 0 } trimmed ? trimmed : "Mitra".localized;

  public string taskTitle
  {
    get
    {
      // A blank description counts as absent, so the message is used; if both are empty, the
      // localized title applies.
      var txt = (displayDescription ?? raw.message ?? "").Trim();
      return txt.Length > 0 ? txt : "Task".localized;
    }
  }

  // Observed
  public override string iden => raw.id;
  public override Date updatedAt => raw.updatedAt;

  // CallDelegate
  public string call_id => raw.id;
  public string? assistantId => raw.assistantId;
  public string? contact_name
  {
    get
    {
      if (!isPhoneCall)
        return assistantName;

      // An id missing from the index falls back to the name in the body.
      return raw.contactId is { } cid && Observers.contacts.index.GetValueOrDefault(cid) is { } c
        ? c.name
        : raw.body.dbContactName;
    }
  }
  public string? message => raw.message;
  public string? to_number =>
    raw.contactId is { } cid && Observers.contacts.index.GetValueOrDefault(cid) is { } c ?
    c.phoneNo : raw.body.toPhoneNo;
    
  public string? contactNumber => to_number;
  public string? userNumber => Observers.user.phoneNumber;

  public string? timezone => raw.body.config?.timezone;

  public string? voice => raw.body.config?.voice;

  public string? recurrence_pattern => raw.body.recurrencePattern;

  public string? title => "";

  public string? agent_phone_number => raw.body.config?.agentPhoneNo;

  public string? call_status => "scheduled";

  public string? direction => "outbound";

  public bool? is_voip_call => false;

  public long? end_timestamp => null;

  public string? disconnection_reason => null;

  public double? credits_consumed => null;

  public string? summary => null;

  public bool? recording_enabled => null;

  public string? recording => null;

  public List<string>? live_transcription => null;

  public List<DaltaliaLine>? transcript_stream => null;

  public long? start_timestamp => raw.dueAt?.millis;

  /// <summary>
  /// Builds a one-key JSON object whose key is the escaped message, e.g. hi becomes {"hi": [0, 0]}.
  /// </summary>
  public string? transcript_object =>
    !string.IsNullOrEmpty(raw.message) ? "{" + JsonSerializer.Serialize(raw.message) + ": [0, 0]}" : null;
}
