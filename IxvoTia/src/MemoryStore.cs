/*
 * Turns a stored memory context string into memory groups, knowledge sources and the raw decoded
 * items, and writes them back as JSON. load parses the text and unwraps wrapper keys or JSON held
 * inside strings. It renames snake_case keys to camelCase and sorts each item into a knowledge
 * source, a memory group, or neither. Text that does not decode becomes one group under the
 * fallback title. serializedContext rebuilds the item list from the current groups and sources,
 * keeps raw items that were neither, and stores that list back in rawContextItems.
 */
using System.Linq;
using System.Collections.Generic;

namespace IxvoTia;

public class MemoryStore
{
    public List<MemoryGroup> groups = new();
    public List<KnowledgeSource> knowledgeSources = new();
    public List<Dictionary<string, object>> rawContextItems = new();
    public HashSet<SelectedMemory> selectedMemories = new();
    public HashSet<string> selectedSourceTitles = new();
    public bool isSelecting = false;

    private List<Dictionary<string, object>>? decodedContextItems(object? value, int depth = 0)
    {
        // Each wrapper key or re-parsed string costs one level, so after four levels the value
        // counts as undecodable instead of recursing further.
        if (depth >= 4)
        {
            return null;
        }
        // A list counts only when every element is a dictionary; an empty list passes All and
        // yields an empty item list, not null.
        if (value is List<object> arr && arr.All(item => item is Dictionary<string, object>))
        {
            return arr.Cast<Dictionary<string, object>>().Select(normalizeContextItem).ToList();
        }
        if (value is Dictionary<string, object> dict)
        {
            // Keys are tried in this order and the first whose value decodes wins; later keys are
            // ignored.
            foreach (var key in new string[] { "memory", "longTerm", "long_term", "context" })
            {
                if (dict.TryGetValue(key, out var nested))
                {
                    var decoded = decodedContextItems(nested, depth + 1);
                    if (decoded != null) return decoded;
                }
            }
        }
        if (value is string str)
        {
            var parsed = parse(str);
            if (parsed != null) return decodedContextItems(parsed, depth + 1);
        }
        return null;
    }

    private static object? parse(string text)
    {
        var trimmed = text.TrimStart();
        // Only text starting with a quote, brace or bracket goes to the JSON parser, so plain
        // prose returns null and load falls back to a single group.
        if (trimmed.Length == 0 || !(trimmed[0] == '"' || trimmed[0] == '{' || trimmed[0] == '['))
        {
            return null;
        }
        return Acheron.JSON.parse(text);
    }

    private static Dictionary<string, object> normalizeContextItem(Dictionary<string, object> raw)
    {
        var item = new Dictionary<string, object>(raw);

        // Example: {"memory_title":"A"} becomes {"memoryTitle":"A"}; if both spellings exist, the
        // camelCase value is kept and the alias is dropped.
        foreach (var (canonical, aliases) in new[] {
            ("memoryTitle", new[] { "memory_title" }),
            ("updatedAt", new[] { "updated_at" }),
            ("sourceId", new[] { "source_id" }),
            ("lastChecked", new[] { "last_checked" }),
            ("watchFor", new[] { "watch_for" })
        })
        {
            if (!item.ContainsKey(canonical))
            {
                var alias = aliases.FirstOrDefault(item.ContainsKey);
                if (alias != null) item[canonical] = item[alias];
            }
            foreach (var alias in aliases) item.Remove(alias);
        }

        // A list of sources collapses to the first dictionary with a string url, else the first
        // dictionary; a bare string becomes a dictionary with that string as url.
        if (item.GetValueOrDefault("source") is List<object> sources)
        {
            var preferred = sources.OfType<Dictionary<string, object>>().FirstOrDefault(map => map.GetValueOrDefault("url") is string) ?? sources.OfType<Dictionary<string, object>>().FirstOrDefault();
            if (preferred != null)
            {
                item["source"] = preferred;
            }
        }
        else if (item.GetValueOrDefault("source") is string sourceTitle)
        {
            item["source"] = new Dictionary<string, object> { ["url"] = sourceTitle };
        }

        if (item.GetValueOrDefault("source") is Dictionary<string, object> source)
        {
            var normalized = new Dictionary<string, object>(source);
            if (!normalized.ContainsKey("fileType") && normalized.Remove("file_type", out var fileType))
                normalized["fileType"] = fileType;
            if (!normalized.ContainsKey("uploadedAt") && normalized.Remove("uploaded_at", out var uploadedAt))
                normalized["uploadedAt"] = uploadedAt;
            item["source"] = normalized;
        }

        return item;
    }

    public void load(string context, string fallbackTitle)
    {
        var trimmed = context.Trim();
        // Blank context clears the three lists but leaves the selection sets as they are.
        if (trimmed.Length == 0)
        {
            groups = new();
            knowledgeSources = new();
            rawContextItems = new();
            return;
        }

        var items = decodedContextItems(parse(trimmed));
        if (items == null)
        {
            groups = new() { new MemoryGroup(null, fallbackTitle, new[] { trimmed }, null) };
            knowledgeSources = new();
            rawContextItems = new();
            return;
        }

        rawContextItems = items;
        // An item that reads as a knowledge source is never also taken as a group, so sources win
        // when an item fits both.
        groups = items
            .Select(dict => KnowledgeSource.from(dict) is not null ? null : memoryGroup(dict))
            .OfType<MemoryGroup>()
            .ToList();

        knowledgeSources = items.Select(dict => KnowledgeSource.from(dict))
            .OfType<KnowledgeSource>()
            .ToList();
    }

    public string serializedContext()
    {
        var items = groups.Select(group =>
        {
            var item = new Dictionary<string, object>
            {
                ["memoryTitle"] = group.memoryTitle,
                ["memories"] = group.memories.ToList(),
            };
            if (group.id is { } id) item["id"] = id;
            if (group.updatedAt is { } updatedAt) item["updatedAt"] = updatedAt;
            return item;
        }).ToList();

        // The output order is groups first, then sources from their stored dictionaries, then
        // leftover raw items that are neither.
        items.AddRange(knowledgeSources.Select(source => source.rawDict));
        items.AddRange(rawContextItems.Where(dict => KnowledgeSource.from(dict) is null && memoryGroup(dict) is null));
        // Group and source items are filtered out of the leftovers on each call, so calling this
        // again does not duplicate them.
        rawContextItems = items;
        return Acheron.JSON.stringify(items, false);
    }

    /// <summary>The memory group a stored context item holds, or null when it is no group.</summary>
    private static MemoryGroup? memoryGroup(Dictionary<string, object> dict) =>
        Acheron.AttributesAcheron.@string(dict, "memoryTitle") is { } title &&
        Acheron.AttributesAcheron.list(dict, "memories") is { } memories &&
        memories.All(memory => memory is string) ? new MemoryGroup(
            Acheron.AttributesAcheron.@string(dict, "id"),
            title,
            memories.Cast<string>().ToList(),
            Acheron.AttributesAcheron.@string(dict, "updatedAt")
        ) : null;
}
