/*
 * Immutable records that System.Text.Json binds to JSON bodies; every parameter's JsonPropertyName
 * pins the exact camelCase key, independent of serializer naming options.
 */
using System.Collections.Generic;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace IxvoTia;

/// <summary>
/// Separate flags report road and memory changes; a list key absent from the JSON leaves that list
/// null rather than empty.
/// </summary>
public sealed record MemoryUpdateResponse(
    [property: JsonPropertyName("status")] string status,
    [property: JsonPropertyName("changed")] bool changed,
    [property: JsonPropertyName("roadChanged")] bool roadChanged,
    [property: JsonPropertyName("roadTargets")] List<string> roadTargets,
    [property: JsonPropertyName("memoryChanged")] bool memoryChanged,
    [property: JsonPropertyName("changes")] List<string> changes,
    [property: JsonPropertyName("message")] string message);

/// <summary>
/// An absent transferredCount key deserializes to 0.
/// </summary>
public sealed record MemoryTransferResponse(
    [property: JsonPropertyName("changed")] bool changed,
    [property: JsonPropertyName("transferredCount")] int transferredCount);

/// <summary>
/// Carries the same status, changed and changes fields as a memory update, plus assistantName.
/// </summary>
public sealed record ScheduledCallEditResponse(
    [property: JsonPropertyName("status")] string status,
    [property: JsonPropertyName("changed")] bool changed,
    [property: JsonPropertyName("changes")] List<string> changes,
    [property: JsonPropertyName("message")] string message,
    [property: JsonPropertyName("assistantName")] string assistantName);
