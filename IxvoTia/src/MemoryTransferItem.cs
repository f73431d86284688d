/*
 * Builds the dictionary payload for a memory transfer request, keyed by snake_case field names,
 * and gives each transfer mode its string form: "move" for move and "copy" for any other mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxvoTia;

public static class MemoryTransferModeMitra
{
    extension(MemoryTransferMode mode)
    {
        public string rawValue => mode == MemoryTransferMode.move ? "move" : "copy";
    }
}

public sealed record MemoryTransferItem(
    string memoryId,
    string memoryTitle,
    IReadOnlyList<string> memories,
    string sourceType = null)
{
    public Dictionary<string, object> payload
    {
        get
        {
            var payload = new Dictionary<string, object>
            {
                ["memory_title"] = memoryTitle,
            };
            // The trimmed id is added only when text is left, so an id of "  " leaves memory_id
            // out while the title is always present.
            var normalizedMemoryId = memoryId?.Trim();
            if (!string.IsNullOrEmpty(normalizedMemoryId)) payload["memory_id"] = normalizedMemoryId;
            if (memories != null) payload["memories"] = memories.ToList();
            if (sourceType != null) payload["source_type"] = sourceType;
            return payload;
        }
    }
}
