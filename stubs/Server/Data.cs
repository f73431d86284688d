// STAND-IN for the accounts service's device/* data rows and syncData (see Program.cs): one generic row store per
// table, keyed by the signed-in user, answering in the shapes DaltaliaAPI decodes.
using System.Text.Json.Nodes;

namespace StandIn;

public static class Data {
	/// Row table → its key in syncData's `changes`.
	public static readonly Dictionary<string, string> deltaKeys = new() {
		["assistant"] = "threads", ["conversation"] = "calls", ["message"] = "conversations", ["contact"] = "contactInfo",
		["voice"] = "voice_clones", ["user"] = "userInfo", ["card"] = "cards", ["todo"] = "todos", ["schedule"] = "schedule",
		["directive"] = "todo",
	};

	public static IEnumerable<JsonObject> mine(string table, string uid) => State.rows(table).Where(row => J.str(row["user_id"]) == uid);
	public static bool alive(JsonObject row) => J.@bool(row["deleted"]) != true;
	public static IEnumerable<JsonObject> live(string table, string uid) => mine(table, uid).Where(alive);
	static string created(JsonObject row) => J.str(row["created_at"]) is { } t ? State.isoFrom(t) : "";

	public static JsonObject find(string table, string uid, string id) =>
		live(table, uid).FirstOrDefault(row => J.same(J.str(row["id"]), id)) ?? throw new Fail(404, "not_found");

	public static JsonObject body(JsonObject row) => J.obj(row, "body");
	public static void touch(JsonObject row) => row["updated_at"] = State.now();

	/// Inserts or replaces a row of the user; the server owns user_id and updated_at.
	public static JsonObject upsert(string table, string uid, JsonObject row) {
		var id = J.str(row["id"]) ?? State.uuid();
		State.rows(table).RemoveAll(other => J.str(other["user_id"]) == uid && J.same(J.str(other["id"]), id));
		row["id"] = id;
		row["user_id"] = uid;
		row["deleted"] ??= false;
		row["body"] ??= new JsonObject();
		var now = State.now();
		row["created_at"] = J.str(row["created_at"]) ?? now;
		row["updated_at"] = now;
		State.rows(table).Add(row);
		return row;
	}

	/// Soft delete (the row arrives through syncData with deleted: true) plus a tombstone.
	public static void remove(string table, JsonObject row) {
		row["deleted"] = true;
		touch(row);
		State.tombstones.Add(new JsonObject {
			["user_id"] = J.str(row["user_id"]), ["object_type"] = table, ["object_id"] = J.str(row["id"]), ["created_at"] = J.str(row["updated_at"]),
		});
	}

	public static JsonObject user(string uid) => live("user", uid).FirstOrDefault() ?? throw new Fail(404, "no_user");

	/// The name of the user's contact with this phone number (a caller's label, a call's body.callerId), or null.
	public static string contactName(string uid, string phone) => J.str(live("contact", uid).FirstOrDefault(row => phone != null && J.str(row["phone_no"]) == phone)?["name"]);

	/// The rows of a table the user sees, newest first, one page at a time.
	static JsonArray page(Req r, IEnumerable<JsonObject> rows, int pageSize) {
		int offset = (int)(J.num(r.body["offset"]) ?? (J.num(r.body["pageNo"]) ?? 0) * pageSize);
		int limit = (int)(J.num(r.body["limit"]) ?? pageSize);
		return J.list(rows.OrderByDescending(created).Skip(offset).Take(limit));
	}

	static IEnumerable<JsonObject> messagesOf(string uid, string assistantId) =>
		live("message", uid).Where(row => J.same(J.str(row["assistant_id"]), assistantId));

	static bool flagged(JsonObject row, params string[] path) => J.@bool(J.get(row, path)) == true;

	static bool contains(JsonObject row, string query) => row.ToJsonString().Contains(query, StringComparison.OrdinalIgnoreCase);

	public static JsonNode op(Req r, string table, string op) {
		var uid = r.uid;
		switch ($"{table}/{op}") {
			case "user/rows": return J.list(live("user", uid));
			case "user/callCredits": return J.num(live("user", uid).FirstOrDefault()?["credits"]) ?? 0;
			case "user/usage": return Billing.usage(uid);
			case "user/usageWarning": return Billing.warning(uid);
			case "user/daltaliaPhoneNo": return new JsonObject { ["daltalia_phone_no"] = J.str(user(uid)["daltalia_phone_no"]) };
			case "user/callContext": return callContext(uid);
			case "user/setContextCompaction": {
				userBodySet(uid, ["settings", "contextCompaction"], new JsonObject { ["on"] = J.@bool(r.body["on"]) == true, ["target"] = J.num(r.body["target"]) ?? 0 });
				return callContext(uid);
			}
			case "user/setName": { var row = user(uid); row["name"] = r.str("name"); touch(row); return new JsonObject(); }
			case "user/setPrimaryDevice": return userBodySet(uid, ["permissions", "primary_device_id"], r.copy("deviceId"));
			case "user/forgetDevice": return userBodySet(uid, ["permissions", "devices", r.str("deviceId")], null);
			case "user/setReceptionist": { var row = user(uid); row["receptionist_assistant_id"] = r.str("assistantId"); touch(row); return new JsonObject(); }
			case "user/releaseReceptionist": {
				var row = user(uid);
				if (J.same(J.str(row["receptionist_assistant_id"]), r.str("assistantId"))) { row["receptionist_assistant_id"] = null; touch(row); }
				return new JsonObject();
			}
			case "assistant/setFolderName": return userBodySet(uid, ["assistantFolders", r.str("folderId")], r.copy("name"));
			case "assistant/repointVoice":
				foreach (var row in live("assistant", uid).Where(row => J.same(J.str(row["voice_id"]), r.str("fromVoiceId")))) { row["voice_id"] = r.str("toVoiceId"); touch(row); }
				return new JsonObject();
			case "assistant/page": return withLastMessages(uid, page(r, live("assistant", uid).Where(row => J.@bool(row["archived"]) != true), 1000));
			case "assistant/archived": return withLastMessages(uid, J.list(live("assistant", uid).Where(row => J.@bool(row["archived"]) == true)));
			case "assistant/archiveAll":
				foreach (var row in live("assistant", uid)) { row["archived"] = true; touch(row); }
				return new JsonObject();
			case "conversation/listPage": return page(r, live("conversation", uid).Where(row => !flagged(row, "body", "flags", "archived")), 1000);
			case "conversation/archivedList": return J.list(live("conversation", uid).Where(row => flagged(row, "body", "flags", "archived")));
			case "conversation/search": return J.list(live("conversation", uid).Where(row => contains(row, r.str("query") ?? "")));
			case "conversation/archiveAll":
				foreach (var row in live("conversation", uid)) { J.set(body(row), ["flags", "archived"], true); touch(row); }
				return new JsonObject();
			case "message/insert": return insertMessage(r, uid);
			case "message/byId": return J.list(messagesOf(uid, r.str("assistantId")).Where(row => J.same(J.str(row["id"]), r.str("id"))));
			case "message/page": return page(r, messagesOf(uid, r.str("assistantId")), 100);
			case "message/latest": return J.list(messagesOf(uid, r.str("assistantId")).OrderByDescending(created).Take(1));
			case "message/recent": return J.list(messagesOf(uid, r.str("assistantId")).OrderByDescending(created).Take((int)(J.num(r.body["limit"]) ?? 20)));
			case "message/shared": {
				// Each row as the shared items read it: the body's parts at the top of the row.
				var rows = page(r, messagesOf(uid, r.str("assistantId")).Where(row => new[] { "images", "attachments", "sources" }.Any(key => J.get(row, ["body", key]) is JsonArray { Count: > 0 })), 100);
				foreach (var row in rows.OfType<JsonObject>()) {
					var parts = body(row);
					row.Remove("body");
					foreach (var key in new[] { "images", "attachments", "sources", "card", "interaction", "exchange", "external" })
						if (parts[key] is { } part) { parts.Remove(key); row[key] = part; }
				}
				return rows;
			}
			case "message/collaborationSeeds":
				// Every exchange the assistant took part in: its own rows and those of the assistants it asked.
				return J.list(live("message", uid).Where(row => J.get(row, ["body", "exchange", "id"]) != null
					&& (J.same(J.str(row["assistant_id"]), r.str("assistantId")) || J.same(J.str(J.get(row, ["body", "exchange", "fromAssistantId"])), r.str("assistantId")))));
			case "message/byExchangeIds": {
				var ids = J.strings(r.body["ids"]);
				var rows = live("message", uid).Where(row => ids.Contains(J.str(J.get(row, ["body", "exchange", "id"])))).OrderBy(created);
				return J.list(rows.Skip((int)(J.num(r.body["offset"]) ?? 0)).Take(200));
			}
			case "message/stats": {
				var rows = messagesOf(uid, r.str("assistantId")).OrderBy(created).ToList();
				var after = State.isoFrom(r.str("unreadAfter") ?? "");
				return new JsonObject {
					["count"] = rows.Count, ["firstCreatedAt"] = rows.FirstOrDefault()?["created_at"]?.DeepClone(),
					["lastCreatedAt"] = rows.LastOrDefault()?["created_at"]?.DeepClone(),
					["lastUpdatedAt"] = rows.Select(row => J.str(row["updated_at"])).Max(),
					["unreadRows"] = J.list(rows.Where(row => J.str(row["role"]) != "user" && string.CompareOrdinal(J.str(row["updated_at"]), after) > 0)),
				};
			}
			case "daltalia/stop":
				foreach (var row in live("message", uid).Where(row => J.same(J.str(J.get(row, ["body", "exchange", "id"])), r.str("exchangeId")))) {
					J.set(body(row), ["exchange", "state"], "stopped");
					touch(row);
				}
				return new JsonObject();
			case "contact/setDaltaliaAccess": {
				// The contact-wide access mode rides on the contact's all-day road (no days, start or end;
				// InboundRoadStruct.daltalia), made when there is none; the timed roads keep their own. Null clears it, and
				// an all-day road left with nothing on it goes.
				var row = find("contact", uid, r.str("id"));
				var roads = body(row)["inboundRoads"] as JsonArray ?? new JsonArray();
				var allDay = roads.OfType<JsonObject>().FirstOrDefault(road =>
					J.strings(road["days"]).Count == 0 && (J.str(road["start"]) ?? "").Trim().Length == 0 && (J.str(road["end"]) ?? "").Trim().Length == 0);
				if (allDay == null) roads.Add(allDay = new JsonObject());
				J.set(allDay, ["daltalia"], r.copy("mode"));
				if (allDay.Count == 0) roads.Remove(allDay);
				body(row)["inboundRoads"] = roads.DeepClone();
				touch(row);
				return new JsonObject { ["inboundRoads"] = roads.DeepClone() };
			}
			case "contact/setInboundRoads": {
				var row = find("contact", uid, r.str("id"));
				body(row)["inboundRoads"] = r.copy("roads") ?? new JsonArray();
				body(row)["callSounds"] = r.copy("callSounds");
				touch(row);
				return new JsonObject { ["inboundRoads"] = body(row)["inboundRoads"].DeepClone() };
			}
			case "schedule/deleteWebMonitors":
				foreach (var row in live("schedule", uid).Where(row => J.str(row["kind"]) is "web_monitor" or "webMonitor").ToList()) remove("schedule", row);
				return new JsonObject();
			case "vault/byName":
				return J.list(State.rows("vault").Where(row => alive(row) && J.str(row["name"]) == r.str("name") && (J.str(row["user_id"]) is null || J.str(row["user_id"]) == uid)));
			case "vault/bodyById": return new JsonObject { ["body"] = body(find("vault", uid, r.str("id"))).DeepClone() };
			case "vault/setCyphertext": { var row = find("vault", uid, r.str("id")); row["cyphertext"] = r.str("cyphertext"); touch(row); return new JsonObject(); }
			case "vault/claimKey": return userBodySet(uid, ["permissions", "vault_key_id"], r.copy("keyId"));
			case "vault/grantKey": {
				userBodySet(uid, ["permissions", "devices", r.str("deviceId"), "vault_key_box"], r.copy("box"));
				return userBodySet(uid, ["permissions", "devices", r.str("deviceId"), "vault_key_box_kid"], r.copy("keyId"));
			}
			case "voice/page": return page(r, State.rows("voice").Where(row => alive(row) && (J.str(row["user_id"]) is null || J.str(row["user_id"]) == uid)), 1000);
			case "voice/clones": return J.list(live("voice", uid));
		}
		switch (op) {
			case "insert": case "create":
				return upsert(table, uid, r.copy("row") as JsonObject ?? throw new Fail(400, "missing_row")).DeepClone();
			case "ensure": {
				var row = r.copy("row") as JsonObject ?? throw new Fail(400, "missing_row");
				return (live(table, uid).FirstOrDefault(other => J.same(J.str(other["id"]), J.str(row["id"]))) ?? upsert(table, uid, row)).DeepClone();
			}
			case "update": {
				var row = find(table, uid, r.str("id"));
				foreach (var (key, value) in (r.body["fields"] ?? r.body["patch"]) as JsonObject ?? new JsonObject())
					if (key is not ("id" or "user_id")) row[key] = value?.DeepClone();
				touch(row);
				return row.DeepClone();
			}
			case "bodySet": {
				var row = table == "user" ? user(uid) : find(table, uid, r.str("id"));
				J.set(body(row), J.strings(r.body["path"]), r.copy("value"));
				touch(row);
				return new JsonObject();
			}
			case "bodySetByPhone": {
				var row = live(table, uid).FirstOrDefault(row => J.str(row["phone_no"]) == r.str("phoneNo")) ?? throw new Fail(404, "not_found");
				J.set(body(row), J.strings(r.body["path"]), r.copy("value"));
				touch(row);
				return new JsonObject();
			}
			case "byId": return find(table, uid, r.str("id")).DeepClone();
			case "page": case "listPage": return page(r, live(table, uid), 1000);
			case "all": return J.list(live(table, uid));
			case "delete": remove(table, find(table, uid, r.str("id"))); return new JsonObject();
			case "deleteByPhone":
				foreach (var row in live(table, uid).Where(row => J.str(row["phone_no"]) == r.str("phoneNo")).ToList()) remove(table, row);
				return new JsonObject();
		}
		throw new Fail(404, $"unknown device/{table}/{op}");
	}

	public static JsonObject userBodySet(string uid, IReadOnlyList<string> path, JsonNode value) {
		var row = user(uid);
		J.set(body(row), path, value);
		touch(row);
		return new JsonObject();
	}

	/// What a call's context is made of (the user's memory and contacts, estimated at four characters a token) and
	/// the compaction setting.
	public static JsonObject callContext(string uid) {
		var account = user(uid);
		double tokens(JsonNode node) => Math.Ceiling((node?.ToJsonString().Length ?? 0) / 4.0);
		var parts = new JsonObject {
			["memory"] = tokens(J.get(account, ["body", "memory"])), ["contacts"] = live("contact", uid).Sum(row => tokens(row)),
			["instructions"] = live("assistant", uid).Sum(row => tokens(J.get(row, ["body", "instructions"]))),
		};
		var total = parts.Sum(part => J.num(part.Value) ?? 0);
		var compaction = J.get(account, ["body", "settings", "contextCompaction"]);
		return new JsonObject {
			["pricing"] = true, ["contextTokens"] = total, ["contextParts"] = parts, ["tierCreditsPerMinute"] = total > 8000 ? 2 : 1,
			["tiers"] = new JsonArray(new JsonObject { ["upTo"] = 8000, ["creditsPerMinute"] = 1 }, new JsonObject { ["creditsPerMinute"] = 2 }),
			["compaction"] = new JsonObject {
				["on"] = J.@bool(compaction?["on"]) == true, ["target"] = J.num(compaction?["target"]) ?? 8000, ["fullTokens"] = total,
				["compactedTokens"] = J.@bool(compaction?["on"]) == true ? Math.Min(total, J.num(compaction?["target"]) ?? 8000) : null,
			},
		};
	}

	/// Each assistant row carries its latest messages under "message", newest first.
	static JsonArray withLastMessages(string uid, JsonArray assistants) {
		foreach (var assistant in assistants.OfType<JsonObject>())
			assistant["message"] = J.list(messagesOf(uid, J.str(assistant["id"])).OrderByDescending(created).Take(5));
		return assistants;
	}

	/// The server's send gate: no credits left refuses the message (access_locked, or usage_exhausted on a paid
	/// tier); a card answered once refuses a second selection (already_selected).
	static JsonNode insertMessage(Req r, string uid) {
		var row = r.copy("row") as JsonObject ?? throw new Fail(400, "missing_row");
		if (J.str(row["role"]) == "user") refuseWithoutCredits(uid);
		var cardId = J.str(J.get(row, ["body", "interaction", "cardId"])) ?? J.str(J.get(row, ["body", "interaction", "card_id"]));
		if (cardId != null && live("message", uid).Any(other => (J.str(J.get(other, ["body", "interaction", "cardId"])) ?? J.str(J.get(other, ["body", "interaction", "card_id"]))) == cardId))
			throw new Fail(409, "already_selected");
		return upsert("message", uid, row).DeepClone();
	}

	/// No credits left: an unpaid account is locked (the paywall), a paid one has used up its usage.
	public static void refuseWithoutCredits(string uid) {
		if ((J.num(live("user", uid).FirstOrDefault()?["credits"]) ?? 0) <= 0) throw new Fail(403, State.subscribed(uid) ? "usage_exhausted" : "access_locked");
	}

	/// syncData: every row of the user changed after `since`, by delta key, plus tombstones.
	public static JsonObject sync(Req r) {
		var uid = r.uid;
		var since = State.isoFrom(r.str("since") ?? "");
		var until = State.serverTime;
		bool changed(string time) => string.CompareOrdinal(time, since) > 0 && string.CompareOrdinal(time, until) <= 0;
		var changes = new JsonObject();
		foreach (var (table, key) in deltaKeys) changes[key] = J.list(mine(table, uid).Where(row => changed(J.str(row["updated_at"]))));
		changes["deleted"] = J.list(State.tombstones.Where(t => J.str(t["user_id"]) == uid && changed(J.str(t["created_at"]))));
		return new JsonObject { ["serverTime"] = until, ["changes"] = changes };
	}
}
