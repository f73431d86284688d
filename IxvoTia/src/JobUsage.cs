/*
 * Carries usage and relay figures for a job and moves them between the record and a dictionary
 * keyed by property name. toJSON skips every null property, so a missing key is how an unset value
 * is carried. fromJSON reads each key back through Structs.field and converts it with
 * Structs.integer, Structs.boolean or Structs.str, according to the property's type.
 */
using System.Collections.Generic;

namespace IxvoTia;

public sealed record JobUsage
{
    public int? durationMs { get; set; }              = null;
    public int? tokens { get; set; }                  = null;
    public bool? continuation { get; set; }            = null;
    public bool? deployStarted { get; set; }          = null;
    public int? deployDeadline { get; set; }           = null;
    public int? relayedArtifacts { get; set; }          = null;
    public string relayedUpdateAt { get; set; }         = null;
    public int? lastRelayMs { get; set; }              = null;
    public string preRevision { get; set; }             = null;

    public Dictionary<string, object> toJSON()
    {
        Dictionary<string, object> atts = new Dictionary<string, object>();
        // Each set int? or bool? is boxed as a plain int or bool, not as a nullable wrapper, so
        // readers of the dictionary see ordinary value types.
        if (durationMs != null)      atts["durationMs"]    = durationMs;
        if (tokens != null)         atts["tokens"]       = tokens;
        if (continuation != null)    atts["continuation"] = continuation;
        if (deployStarted != null)   atts["deployStarted"]= deployStarted;
        if (deployDeadline != null)  atts["deployDeadline"]=deployDeadline;
        if (relayedArtifacts != null)atts["relayedArtifacts"]=relayedArtifacts;
        if (relayedUpdateAt != null) atts["relayedUpdateAt"]=relayedUpdateAt;
        if (lastRelayMs != null)     atts["lastRelayMs"]  = lastRelayMs;
        if (preRevision != null)     atts["preRevision"] = preRevision;
        return atts;
    }

    /// <summary>
    /// Only tokens and continuation pass null as the alternative name; every other property also
    /// offers a snake_case key such as duration_ms. relayedUpdateAt and preRevision stay strings
    /// rather than being parsed as dates.
    /// </summary>
    public static JobUsage fromJSON(Dictionary<string, object> atts) => new JobUsage
    {
        durationMs        = Structs.integer(Structs.field(atts, "durationMs", "duration_ms")),
        tokens           = Structs.integer(Structs.field(atts, "tokens", null)),
        continuation      = Structs.boolean(Structs.field(atts, "continuation", null)),
        deployStarted   = Structs.boolean(Structs.field(atts, "deployStarted", "deploy_started")),
        deployDeadline  = Structs.integer(Structs.field(atts, "deployDeadline", "deploy_deadline")),
        relayedArtifacts= Structs.integer(Structs.field(atts, "relayedArtifacts", "relayed_artifacts")),
        relayedUpdateAt = Structs.str(Structs.field(atts, "relayedUpdateAt", "relayed_update_at")),
        lastRelayMs    = Structs.integer(Structs.field(atts, "lastRelayMs", "last_relay_ms")),
        preRevision     = Structs.str(Structs.field(atts, "preRevision", "pre_revision"))
    };
}
