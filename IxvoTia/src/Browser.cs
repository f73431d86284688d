using System.Collections.Generic;
using System.Linq;

namespace IxvoTia;

/// <summary>
/// One step of a recorded `browser` recipe: the `op` the agent
/// invoked plus the arguments it chose. Recipe steps never reference
/// a `ref` (refs are short-lived per snapshot), so they carry logical
/// identity (selector / nth / scope)
/// </summary>
public sealed record BrowserStep
{
    /// <summary>
    /// op names the browser operation; every argument below is optional and stays null when the
    /// step did not use it.
    /// </summary>
    public string? op { get; set; }
    public string? selector { get; set; }
    public string? url { get; set; }
    public double? timeout { get; set; }
    /// <summary>
    /// Kept as double because JSON numbers arrive as doubles; a whole count such as 2 reads back as
    /// 2.0.
    /// </summary>
    public double? nth { get; set; }
    public BrowserScope? under { get; set; }
    public string? text { get; set; }
    public string? prompt { get; set; }
    public string? inputType { get; set; }
    public bool? optional { get; set; }

    /// <summary>
    /// This step as a JSON value: only the arguments it carried.
    /// </summary>
    public Dictionary<string, object?> toJSON()
    {
        // Null arguments are left out rather than written as null, so a step round-trips to the
        // same key set it was recorded with.
        var atts = new Dictionary<string, object?>();
        if (op is not null) atts["op"] = op;
        if (selector is not null) atts["selector"] = selector;
        if (url is not null) atts["url"] = url;
        if (timeout is not null) atts["timeout"] = timeout;
        if (nth is not null) atts["nth"] = nth;
        // The scope is nested as its own JSON object, not flattened into this step's keys.
        if (under is not null) atts["under"] = under.toJSON();
        if (text is not null) atts["text"] = text;
        if (prompt is not null) atts["prompt"] = prompt;
        if (inputType is not null) atts["inputType"] = inputType;
        if (optional is not null) atts["optional"] = optional;
        return atts;
    }

    /// <summary>
    /// The step from its wire form.
    /// </summary>
    public static BrowserStep fromJSON(Dictionary<string, object?> atts)
    {
        // Each field reads independently, so a missing or mistyped key yields null for that field
        // alone and never rejects the whole step.
        return new()
        {
            op = Structs.str(Structs.field(atts, "op")),
            selector = Structs.str(Structs.field(atts, "selector")),
            url = Structs.str(Structs.field(atts, "url")),
            timeout = Structs.number(Structs.field(atts, "timeout")),
            nth = Structs.number(Structs.field(atts, "nth")),
            under = Structs.body(Structs.field(atts, "under"), BrowserScope.fromJSON),
            text = Structs.str(Structs.field(atts, "text")),
            prompt = Structs.str(Structs.field(atts, "prompt")),
            inputType = Structs.str(Structs.field(atts, "inputType", "input_type")),
            optional = Structs.boolean(Structs.field(atts, "optional")),
        };
    }
}

/// <summary>
/// A cached recipe for one prompt: the ask and the recorded steps.
/// </summary>
public sealed record VaultPathCacheEntry
{
    public string? ask { get; set; }
    public List<BrowserStep>? steps { get; set; }

    /// <summary>
    /// This entry as a JSON value: its ask and recorded steps, if any.
    /// </summary>
    public Dictionary<string, object?> toJSON()
    {
        var atts = new Dictionary<string, object?>();
        if (ask is not null) atts["ask"] = ask;
        // Each step is boxed to object? so the list matches the untyped JSON shape the other
        // records emit.
        if (steps is not null) atts["steps"] = steps.Select(
            (BrowserStep value) => (object?)value.toJSON()).ToList();
        return atts;
    }

    /// <summary>
    /// The entry from its wire form.
    /// </summary>
    public static VaultPathCacheEntry fromJSON(Dictionary<string, object?> atts)
    {
        // Steps that fail to parse are handled by Structs.list and Structs.body; an absent steps
        // key leaves the list null, distinct from an empty recipe.
        return new()
        {
            ask = Structs.str(Structs.field(atts, "ask")),
            steps = Structs.list(Structs.field(atts, "steps"),
                (object? value) => Structs.body(value, BrowserStep.fromJSON)),
        };
    }
}

/// <summary>
/// One finished web drive: when, what was done, how long it took,
/// how much it read, and whether it came off the path cache.
/// </summary>
public sealed record WebSession
{
    public string? at { get; set; }
    public string? label { get; set; }
    public double? seconds { get; set; }
    public double? reads { get; set; }
    /// <summary>
    /// Null means the session did not record whether the cache was used, which differs from false.
    /// </summary>
    public bool? cacheHit { get; set; }

    /// <summary>
    /// This session as a JSON value: when, what, how long, how much it
    /// read, and whether it hit the cache.
    /// </summary>
    public Dictionary<string, object?> toJSON()
    {
        var atts = new Dictionary<string, object?>();
        if (at is not null) atts["at"] = at;
        if (label is not null) atts["label"] = label;
        if (seconds is not null) atts["seconds"] = seconds;
        if (reads is not null) atts["reads"] = reads;
        if (cacheHit is not null) atts["cacheHit"] = cacheHit;
        return atts;
    }

    /// <summary>
    /// The session from its wire form.
    /// </summary>
    public static WebSession fromJSON(Dictionary<string, object?> atts)
    {
        // Keys written camelCase by toJSON are also accepted in snake_case on read, as with
        // cacheHit here.
        return new()
        {
            at = Structs.str(Structs.field(atts, "at")),
            label = Structs.str(Structs.field(atts, "label")),
            seconds = Structs.number(Structs.field(atts, "seconds")),
            reads = Structs.number(Structs.field(atts, "reads")),
            cacheHit = Structs.boolean(Structs.field(atts, "cacheHit", "cache_hit")),
        };
    }
}
