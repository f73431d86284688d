#nullable disable

using System.Collections.Generic;
using System.Linq;
using Acheron;

namespace IxvoTia;
public sealed record ReloadCharge
{
    public string at { get; set; }
    public int? credits { get; set; }
    public string kind { get; set; }
    public int? cents { get; set; }

    /// <summary>
    /// Null properties are left out instead of written as null, so a round trip through fromJSON
    /// restores them as null.
    /// </summary>
    public Dictionary<string, object?> toJSON()
    {
        Dictionary<string, object?> atts = new() {};
        if (at != null) atts["at"] = at;
        if (credits != null) atts["credits"] = credits;
        if (kind != null) atts["kind"] = kind;
        if (cents != null) atts["cents"] = cents;
        return atts;
    }

    /// <summary>
    /// Never returns null. Missing or unreadable fields leave the matching property null, and
    /// unlike VaultBody no snake_case names are read.
    /// </summary>
    public static ReloadCharge fromJSON(Dictionary<string, object?> atts)
    {
        return new ReloadCharge
        {
            at = Structs.str(Structs.field(atts, "at")),
            credits = Structs.integer(Structs.field(atts, "credits")),
            kind = Structs.str(Structs.field(atts, "kind")),
            cents = Structs.integer(Structs.field(atts, "cents")),
        };
    }
}
public sealed record VaultStruct
{
    /// <summary>
    /// Canonical key in the database.
    /// </summary>
    public required string id { get; set; }

    /// <summary>
    /// Owning account id.
    /// </summary>
    public string userId { get; set; }

    /// <summary>
    /// Encrypted body (base64).
    /// </summary>
    public string cyphertext { get; set; }

    /// <summary>
    /// Plaintext name for listing and search.
    /// </summary>
    public required string name { get; set; }

    /// <summary>
    /// Decrypted body. Treat as sensitive in the UI.
    /// </summary>
    public required VaultBody body { get; set; }

    /// <summary>
    /// Creation time in UTC, parsed from the date text the engine sends.
    /// </summary>
    public required Date createdAt { get; set; }

    /// <summary>
    /// Last update time in UTC.
    /// </summary>
    public required Date updatedAt { get; set; }

    /// <summary>
    /// Writes snake_case column names, while fromRow also accepts the camelCase forms. The body is
    /// nested as its JSON dictionary, and the dates are stored as Date values, not text.
    /// </summary>
    public Dictionary<string, object?> toRow()
    {
        return new Dictionary<string, object?> {
            ["id"] = id,
            ["user_id"] = userId,
            ["cyphertext"] = cyphertext,
            ["name"] = name,
            ["body"] = body.toJSON(),
            ["created_at"] = createdAt,
            ["updated_at"] = updatedAt,
        };
    }

    /// <summary>
    /// Returns null instead of throwing when id, name, created_at or updated_at is missing or
    /// cannot be read, so callers must handle a skipped row.
    /// </summary>
    public static VaultStruct? fromRow(Dictionary<string, object?> atts)
    {
        string? id = Structs.str(Structs.field(atts, "id"));
        if (id == null) return null;
        string? name = Structs.str(Structs.field(atts, "name"));
        if (name == null) return null;
        // A missing or non-dictionary body becomes an empty VaultBody rather than rejecting the
        // row, so a row with no body still loads with every body field null.
        VaultBody body = VaultBody.fromJSON(Structs.field(atts, "body") as Dictionary<string, object?> ?? new Dictionary<string, object?>());
        // Each column is looked up under its snake_case row name first and then its camelCase
        // name, so rows and JSON dictionaries both parse.
        Date? createdAt = Structs.date(Structs.field(atts, "created_at", "createdAt"));
        if (createdAt == null) return null;
        Date? updatedAt = Structs.date(Structs.field(atts, "updated_at", "updatedAt"));
        if (updatedAt == null) return null;
        return new VaultStruct
        {
            id = id,
            userId = Structs.str(Structs.field(atts, "user_id", "userId")),
            cyphertext = Structs.str(Structs.field(atts, "cyphertext")),
            name = name,
            body = body,
            createdAt = createdAt.Value,
            updatedAt = updatedAt.Value,
        };
    }
}

public sealed record VaultBody
{
    /// <summary>
    /// Display label, typically the host name.
    /// </summary>
    public string? label { get; set; }

    /// <summary>
    /// Site origin, for example https://example.com.
    /// </summary>
    public string origin { get; set; }

    /// <summary>
    /// Optional login page URL. The engine navigates here during browser login.
    /// </summary>
    public string? loginUrl { get; set; }

    /// <summary>
    /// Username field selector, for example Selector::css("#username").
    /// </summary>
    public string? usernameSelector { get; set; }

    /// <summary>
    /// Password field selector.
    /// </summary>
    public string? passwordSelector { get; set; }

    /// <summary>
    /// Submit button selector. Optional, pressing enter also submits.
    /// </summary>
    public string? submitSelector { get; set; }

    public string? signedInSelector { get; set; }

    /// <summary>
    /// Learned navigation hints, per host and page.
    /// </summary>
    public List<VaultPathCacheEntry>? pathCache { get; set; }

    /// <summary>
    /// Saved browser sessions – a site may have more than one.
    /// </summary>
    public List<WebSession>? sessions { get; set; }

    /// <summary>
    /// Recorded login recipe. The engine replays these steps.
    /// </summary>
    public List<BrowserStep>? loginSteps { get; set; }

    /// <summary>
    /// Other origins the recipe is allowed to navigate to, such as an auth host.
    /// </summary>
    public List<string>? allowedOrigins { get; set; }

    /// <summary>
    /// User-ordered rank; lower comes first. Null means unranked.
    /// </summary>
    public int? rank { get; set; }

    /// <summary>
    /// Omits every null property, so a body with nothing set becomes an empty dictionary.
    /// </summary>
    public Dictionary<string, object?> toJSON()
    {
        Dictionary<string, object?> atts = new() {};
        if (label != null) atts["label"] = label;
        if (origin != null) atts["origin"] = origin;
        if (loginUrl != null) atts["loginUrl"] = loginUrl;
        if (usernameSelector != null) atts["usernameSelector"] = usernameSelector;
        if (passwordSelector != null) atts["passwordSelector"] = passwordSelector;
        if (submitSelector != null) atts["submitSelector"] = submitSelector;
        if (signedInSelector != null) atts["signedInSelector"] = signedInSelector;
        // Nested lists are written as lists of dictionaries cast to object, the shape fromJSON
        // reads back through Structs.body.
        if (pathCache != null) atts["pathCache"] = pathCache.Select(value => (object)value.toJSON()).ToList();
        if (sessions != null) atts["sessions"] = sessions.Select(value => (object)value.toJSON()).ToList();
        if (loginSteps != null) atts["loginSteps"] = loginSteps.Select(value => (object)value.toJSON()).ToList();
        if (allowedOrigins != null) atts["allowedOrigins"] = allowedOrigins;
        if (rank != null) atts["rank"] = rank;
        return atts;
    }

    /// <summary>
    /// Each field accepts its camelCase key and, where one is listed, a snake_case key, so both
    /// spellings load. A missing key leaves the property null, and toJSON then omits it again.
    /// </summary>
    public static VaultBody fromJSON(Dictionary<string, object?> atts)
    {
        return new VaultBody
        {
            label = Structs.str(Structs.field(atts, "label")),
            origin = Structs.str(Structs.field(atts, "origin")),
            loginUrl = Structs.str(Structs.field(atts, "loginUrl", "login_url")),
            usernameSelector = Structs.str(Structs.field(atts, "usernameSelector", "username_selector")),
            passwordSelector = Structs.str(Structs.field(atts, "passwordSelector", "password_selector")),
            submitSelector = Structs.str(Structs.field(atts, "submitSelector", "submit_selector")),
            signedInSelector = Structs.str(Structs.field(atts, "signedInSelector", "signed_in_selector")),
            pathCache = Structs.list<VaultPathCacheEntry>(Structs.field(atts, "pathCache", "path_cache"), static value => Structs.body(value, VaultPathCacheEntry.fromJSON)),
            sessions = Structs.list<WebSession>(Structs.field(atts, "sessions"), static value => Structs.body(value, WebSession.fromJSON)),
            loginSteps = Structs.list<BrowserStep>(Structs.field(atts, "loginSteps", "login_steps"), static value => Structs.body(value, BrowserStep.fromJSON)),
            allowedOrigins = Structs.list<string>(Structs.field(atts, "allowedOrigins", "allowed_origins"), Structs.str),
            rank = Structs.integer(Structs.field(atts, "rank")),
        };
    }
}

public sealed record BrowserScope
{
    /// <summary>
    /// CSS selector for the element to search within. Null for the whole page.
    /// </summary>
    public string? selector { get; set; }

    /// <summary>
    /// Optional text the scope element must contain, useful when a page has
    /// several similar regions.
    /// </summary>
    public string? containsText { get; set; }

    /// <summary>
    /// An empty dictionary here means a scope over the whole page with no text filter.
    /// </summary>
    public Dictionary<string, object?> toJSON()
    {
        Dictionary<string, object?> atts = new() {};
        if (selector != null) atts["selector"] = selector;
        if (containsText != null) atts["containsText"] = containsText;
        return atts;
    }

    /// <summary>
    /// Both properties may be null, and a missing selector means the whole page is searched.
    /// </summary>
    public static BrowserScope fromJSON(Dictionary<string, object?> atts)
    {
        return new BrowserScope
        {
            selector = Structs.str(Structs.field(atts, "selector")),
            containsText = Structs.str(Structs.field(atts, "containsText", "contains_text")),
        };
    }
}
