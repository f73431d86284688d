/*
 * Read-only view of a call record, mixing snake_case and camelCase property names. The nullable
 * value properties, such as is_voip_call, start_timestamp, end_timestamp, credits_consumed and
 * recording_enabled, may be null, so callers check HasValue before reading Value. Transcript data
 * comes in three shapes: a transcript_object string, a live_transcription list of strings and a
 * transcript_stream list of DaltaliaLine items.
 */
using Microsoft.UI.Xaml;
using System.Collections.Generic;

namespace IxvoTia;

public interface CallDelegate
{
    public string call_id { get; }
    public string assistantId { get; }
    public string contact_name { get; }
    public string title { get; }
    public string message { get; }
    public string agent_phone_number { get; }
    public string to_number { get; }
    public string contactNumber { get; }
    public string userNumber { get; }
    public string direction { get; }
    public bool? is_voip_call { get; }
    public string summary { get; }
    public string call_status { get; }
    public long? start_timestamp { get; }
    public long? end_timestamp { get; }
    public string timezone { get; }
    public string voice { get; }
    public string disconnection_reason { get; }
    public double? credits_consumed { get; }
    public bool? recording_enabled { get; }
    public string recording { get; }
    public string transcript_object { get; }
    public List<string> live_transcription { get; }
    public List<DaltaliaLine> transcript_stream { get; }
    public string recurrence_pattern { get; }
}
