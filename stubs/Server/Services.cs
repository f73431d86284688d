// STAND-IN (see Program.cs) for the accounts service's /billing/* (Stripe behind it) and connectors/* endpoints, for
// Firebase's server side (Auth phone/Apple sign-in and ID tokens, Firestore users/{uid}, Storage), and the /test/*
// calls through which a test plays the outside world (the SMS code, the phone call that speaks a validation code,
// a finished Stripe checkout).
using System.Text;
using System.Text.Json.Nodes;

namespace StandIn;

public static class Billing {
	/// The catalog: every monthly plan (AppStoreObserver.loadProducts requires them) and the credit prices, in cents.
	static readonly (string key, int amount)[] catalog = [
		("proMonthly", 1999), ("proAnnual", 19900), ("premierMonthly", 4999), ("premierAnnual", 49900), ("primeMonthly", 19999),
		("topUp", 999), ("usageCredits", 1000), ("topUp5Hours", 4495), ("topUp10Hours", 8490), ("topUp20Hours", 15980),
	];

	static int allotment(string uid) => State.subscribed(uid)
		? J.str(State.billingOf(uid)["tier"]) switch { "prime" => 4800, "ultimate" => 1200, _ => 300 }
		: 120;

	static double credits(string uid) => J.num(Data.live("user", uid).FirstOrDefault()?["credits"]) ?? 0;

	public static JsonObject usage(string uid) {
		var state = State.billingOf(uid);
		var left = credits(uid);
		return new JsonObject {
			["percentLeft"] = Math.Clamp(left / allotment(uid) * 100, 0, 100), ["allowed"] = left > 0, ["credits"] = left,
			["resets"] = state["resets"]?.DeepClone(), ["autoReset"] = state["autoReset"]?.DeepClone(), ["autoReload"] = state["autoReload"]?.DeepClone(),
			["autoReloadCredits"] = state["autoReloadSettings"]?["credits"]?.DeepClone(), ["reloadBelow"] = state["autoReloadSettings"]?["below"]?.DeepClone(),
			["reloadMonthlyCents"] = state["autoReloadSettings"]?["monthlyCents"]?.DeepClone(),
			["trial"] = J.str(state["freeTrial"]) == "active", ["resetsAt"] = null, ["breakdown"] = breakdown(uid), ["balance"] = balance(uid),
			// What each paid tier grants a month (as allotment gives it) and the five-hour pack at a credit a minute.
			["grants"] = new JsonObject { ["pro"] = 300, ["premier"] = 1200, ["prime"] = 4800, ["packOf5Hours"] = 300 },
		};
	}

	/// The balance as CreditBalance reads it: the month's credits, what was spent (in all and per kind) and is left, the
	/// credits bought on top (test/billing {bought}), and the rate the call context bills calls at.
	static JsonObject balance(string uid) {
		var spent = State.usageItems.Where(item => J.str(item["user_id"]) == uid).GroupBy(item => J.str(item["kind"]))
			.Select(group => new JsonObject { ["kind"] = group.Key, ["credits"] = group.Sum(item => J.num(item["credits"]) ?? 0) }).ToList();
		return new JsonObject {
			["monthly"] = allotment(uid), ["used"] = spent.Sum(line => J.num(line["credits"]) ?? 0), ["left"] = credits(uid),
			["bought"] = J.num(State.billingOf(uid)["bought"]) ?? 0, ["creditsPerMinute"] = Data.callContext(uid)["tierCreditsPerMinute"]?.DeepClone(),
			["spent"] = new JsonArray(spent.ToArray()),
		};
	}

	/// The share of spent credits per usage group.
	static JsonArray breakdown(string uid) {
		var spent = State.usageItems.Where(item => J.str(item["user_id"]) == uid).GroupBy(item => J.str(item["kind"]))
			.Select(group => (kind: group.Key, credits: group.Sum(item => J.num(item["credits"]) ?? 0))).ToList();
		var total = spent.Sum(group => group.credits);
		return new JsonArray(spent.Select(group => (JsonNode)new JsonObject { ["kind"] = group.kind, ["percent"] = (int)Math.Round(group.credits * 100 / total) }).ToArray());
	}

	public static JsonObject warning(string uid) =>
		new() { ["warning"] = null, ["chatOut"] = State.subscribed(uid) && credits(uid) <= 0 };

	public static JsonNode route(Req r, string path) {
		var uid = r.uid;
		var state = State.billingOf(uid);
		switch (path) {
			case "status":
				return new JsonObject {
					["provider"] = state["provider"]?.DeepClone(), ["tier"] = state["tier"]?.DeepClone(), ["plan"] = state["plan"]?.DeepClone(),
					["periodEnd"] = state["periodEnd"]?.DeepClone(), ["referralDiscountEligible"] = state["referralDiscountEligible"]?.DeepClone(),
					["freeTrial"] = state["freeTrial"]?.DeepClone(), ["card"] = state["card"]?.DeepClone(),
				};
			case "catalog": {
				var prices = new JsonObject();
				foreach (var (key, amount) in catalog) prices[key] = new JsonObject { ["id"] = "price_" + key, ["amount"] = amount, ["currency"] = "usd" };
				return prices;
			}
			case "checkout": {
				if (r.str("plan") is { } plan && !catalog.Any(entry => entry.key == plan)) throw new Fail(400, "unknown_plan");
				// An Apple or Google subscriber never gets a second (Stripe) subscription.
				if (r.str("plan") != null && State.subscribed(uid) && J.str(state["provider"]) is "apple" or "google") throw new Fail(409, "already_subscribed");
				// A test may play a server that hands out another address (test/billing {checkoutUrl}).
				return new JsonObject { ["url"] = J.str(state["checkoutUrl"]) ?? "https://checkout.stripe.com/c/pay/cs_" + State.sign(uid + r.str("requestId"))[..24] };
			}
			case "portal":
				if (J.str(state["provider"]) != "stripe") throw new Fail(409, "no_stripe_customer");
				return new JsonObject { ["url"] = "https://billing.stripe.com/p/session/" + State.sign(uid + r.str("requestId"))[..24] };
			case "card": return new JsonObject { ["url"] = "https://checkout.stripe.com/c/pay/cs_setup_" + State.sign(uid + r.str("requestId"))[..24] };
			case "usage/reset": {
				var resets = (int)(J.num(state["resets"]) ?? 0);
				if (resets <= 0 || J.str(state["freeTrial"]) == "active") throw new Fail(409, "reset_refused");
				state["resets"] = resets - 1;
				var user = Data.user(uid);
				user["credits"] = allotment(uid);
				Data.touch(user);
				return usage(uid);
			}
			case "usage/auto-reset":
				state["autoReset"] = J.@bool(r.body["enabled"]) == true;
				return new JsonObject { ["usage"] = usage(uid) };
			case "usage/warning/dismiss": return warning(uid);
			case "auto-reload":
				if (state["card"] == null) throw new Fail(409, "no_card");
				state["autoReload"] = J.@bool(r.body["chat"]) ?? true;
				state["autoReloadSettings"] = r.body.DeepClone();
				return new JsonObject { ["usage"] = usage(uid), ["card"] = state["card"].DeepClone() };
			case "usage/items": {
				var items = State.usageItems.Where(item => J.str(item["user_id"]) == uid && (r.str("group") is not { } group || J.str(item["kind"]) == group)).Reverse().ToList();
				var from = int.TryParse(r.str("cursor"), out var cursor) ? cursor : 0;
				var page = items.Skip(from).Take(50).ToList();
				return new JsonObject {
					["items"] = J.list(page.Select(item => { var copy = (JsonObject)item.DeepClone(); copy.Remove("user_id"); return copy; })), ["next"] = from + page.Count < items.Count ? (from + page.Count).ToString() : null, ["unitemized"] = 0,
				};
			}
			case "chat-models": {
				// The models an assistant can use; the bigger ones only on a paid tier.
				var models = new JsonArray(new JsonObject { ["key"] = "standard", ["name"] = "Standard", ["multiple"] = 1, ["thinking"] = new JsonArray("none", "low") });
				if (State.subscribed(uid))
					models.Add(new JsonObject { ["key"] = "advanced", ["name"] = "Advanced", ["multiple"] = 3, ["thinking"] = new JsonArray("none", "low", "medium", "high") });
				return new JsonObject { ["models"] = models };
			}
		}
		throw new Fail(404, "unknown billing/" + path);
	}
}

public static class Connectors {
	/// The providers this service can connect, with how each signs in.
	static readonly (string provider, string flow)[] catalog = [
		("google_workspace", "oauth_redirect"), ("microsoft_365", "oauth_redirect"), ("slack", "oauth_redirect"), ("notion", "oauth_redirect"),
		("linear", "oauth_redirect"), ("github", "oauth_redirect"), ("granola", "api_key"), ("whatsapp", "desktop"), ("telegram", "desktop"),
	];

	public static JsonObject pub(JsonObject connection) {
		var copy = (JsonObject)connection.DeepClone();
		foreach (var key in new[] { "user_id", "verifier", "nonce", "handoff", "linkCode" }) copy.Remove(key);
		return copy;
	}

	static JsonObject find(Req r, string id) =>
		State.connections.TryGetValue(id ?? "", out var c) && J.str(c["user_id"]) == r.uid ? c : throw new Fail(404, "connector_not_found");

	static JsonNode mcpItem(JsonObject c) => new JsonObject {
		["provider"] = J.str(c["provider"]), ["kind"] = "mcp", ["displayName"] = J.str(c["name"]), ["serverUrl"] = J.str(c["serverUrl"]),
		["authFlow"] = "oauth_redirect", ["connection"] = pub(c),
	};

	static void change(JsonObject c, string status) {
		c["status"] = status;
		c["generation"] = ((int.TryParse(J.str(c["generation"]), out var generation) ? generation : 0) + 1).ToString();
		c["updatedAt"] = State.now();
	}

	static JsonObject authorization(Req r, JsonObject c) {
		var flow = catalog.FirstOrDefault(entry => entry.provider == J.str(c["provider"])).flow ?? "oauth_redirect";
		c["verifier"] = State.secret43();
		if (flow == "desktop") c["handoff"] = State.secret43();
		return new JsonObject {
			["connection"] = pub(c),
			["authorization"] = new JsonObject {
				["flow"] = flow, ["connectionId"] = J.str(c["id"]), ["completionVerifier"] = J.str(c["verifier"]),
				["startPath"] = flow switch { "api_key" => "/connectors/api-key", "desktop" => "/connectors/desktop/start?handoff=" + J.str(c["handoff"]), _ => "/connectors/oauth/start" },
			},
		};
	}

	public static JsonNode route(Req r, string path) {
		switch (path) {
			case "connectors": {
				var uid = r.uid;
				return new JsonObject {
					["connectors"] = new JsonArray(catalog.Select(entry => (JsonNode)new JsonObject {
						["provider"] = entry.provider, ["authFlow"] = entry.flow, ["linkFlow"] = entry.provider == "whatsapp" ? "whatsapp_code" : null,
						["connections"] = J.list(State.connections.Values.Where(c => J.str(c["user_id"]) == uid && J.str(c["provider"]) == entry.provider).Select(pub)),
					}).Concat(State.connections.Values.Where(c => J.str(c["user_id"]) == uid && J.str(c["kind"]) == "mcp").Select(mcpItem)).ToArray()),
					["deviceApps"] = new JsonArray(),
				};
			}
			case "connectors/connect": {
				var provider = r.str("provider");
				if (!catalog.Any(entry => entry.provider == provider)) throw new Fail(400, "unknown_provider");
				var id = State.uuid();
				var now = State.now();
				var c = State.connections[id] = new JsonObject {
					["id"] = id, ["user_id"] = r.uid, ["provider"] = provider, ["status"] = "pending", ["generation"] = "1", ["accountLabel"] = "",
					["toolReads"] = "always", ["toolWrites"] = "ask", ["providerWriteAccess"] = "needs_authorization", ["createdAt"] = now, ["updatedAt"] = now,
				};
				return authorization(r, c);
			}
			case "connectors/mcp/connect": {
				// A custom MCP server: with an API key it is usable at once; without one its OAuth sign-in starts.
				if (!Uri.TryCreate(r.str("url"), UriKind.Absolute, out var url) || url.Scheme != "https") throw new Fail(400, "invalid_url");
				var id = State.uuid();
				var now = State.now();
				var keyed = (r.str("api_key") ?? "").Length > 0;
				var c = State.connections[id] = new JsonObject {
					["id"] = id, ["user_id"] = r.uid, ["provider"] = "mcp_" + id[..8], ["kind"] = "mcp", ["name"] = r.str("name"), ["serverUrl"] = url.ToString(),
					["status"] = keyed ? "connected" : "pending", ["generation"] = "1", ["accountLabel"] = url.Host,
					["toolReads"] = "always", ["toolWrites"] = "ask", ["createdAt"] = now, ["updatedAt"] = now,
				};
				if (keyed) return new JsonObject { ["connector"] = mcpItem(c) };
				var start = authorization(r, c);
				start["connector"] = mcpItem(c);
				return start;
			}
			case "connectors/reconnect": case "connectors/write-access": {
				var c = find(r, r.str("connector_id"));
				checkGeneration(r, c);
				if (path.EndsWith("write-access")) c["providerWriteAccess"] = "granted";
				return authorization(r, c);
			}
			case "connectors/oauth/start": {
				var c = find(r, r.str("connector_id"));
				var id = J.str(c["id"]);
				return new JsonObject { ["authorizationUrl"] = $"{r.baseURL}/connectors/oauth/authorize?connection_id={id}&state={State.sign("oauth/" + id)}" };
			}
			case "connectors/oauth/authorize": {
				// The provider's consent page: approves and returns to the program with a one-time nonce.
				var id = r.str("connection_id");
				if (r.str("state") != State.sign("oauth/" + id) || !State.connections.TryGetValue(id ?? "", out var c)) throw new Fail(400, "invalid_state");
				c["nonce"] = State.secret43();
				throw new Fail(302, $"mitra://connectors?provider={J.str(c["provider"])}&status=pending_completion&connection_id={id}&completion_nonce={J.str(c["nonce"])}");
			}
			case "connectors/oauth-complete": {
				var c = find(r, r.str("connector_id"));
				if (J.str(c["nonce"]) is not { } nonce || nonce != r.str("completion_nonce") || J.str(c["verifier"]) != r.str("completion_verifier"))
					throw new Fail(400, "invalid_completion");
				c.Remove("nonce");
				c["accountLabel"] = State.accounts.GetValueOrDefault(r.uid)?.email ?? State.accounts.GetValueOrDefault(r.uid)?.phoneNumber ?? "";
				change(c, "connected");
				return new JsonObject { ["connection"] = pub(c) };
			}
			case "connectors/api-key": {
				var c = find(r, r.str("connector_id"));
				if ((r.str("api_key") ?? "").Trim().Length == 0) throw new Fail(400, "invalid_api_key");
				c["apiKeyScope"] = r.str("api_key_scope");
				c["accountLabel"] = "…" + r.str("api_key").Trim()[^Math.Min(4, r.str("api_key").Trim().Length)..];
				change(c, "connected");
				return new JsonObject { ["connection"] = pub(c) };
			}
			case "connectors/desktop/connect": {
				// This computer hosts the connection (the WhatsApp/Telegram desktop bridge), proven by the start's handoff.
				var c = find(r, r.str("connector_id"));
				if (J.str(c["handoff"]) is not { } handoff || handoff != r.str("handoff")) throw new Fail(403, "invalid_handoff");
				c.Remove("handoff");
				c["desktopDeviceId"] = r.str("device_id");
				c["desktopAccountId"] = r.str("account_id");
				c["accountLabel"] = r.str("account_id") ?? "";
				c["whatsappHost"] = "computer";
				c["desktopOnline"] = true;
				change(c, "connected");
				return new JsonObject { ["connection"] = pub(c) };
			}
			case "connectors/desktop/heartbeat": {
				var c = find(r, r.str("connector_id"));
				if (!State.subscribed(r.uid)) throw new Fail(403, "subscription_required");
				if (J.str(c["generation"]) != r.str("generation") || J.str(c["desktopDeviceId"]) != r.str("device_id")) throw new Fail(409, "generation_mismatch");
				c["desktopOnline"] = true;
				if (r.body.ContainsKey("issue")) c["desktopIssue"] = r.copy("issue");
				if (r.copy("link_code") is { } linkCode) c["linkCode"] = linkCode;
				c["lastHeartbeatAt"] = State.now();
				return new JsonObject { ["connection"] = pub(c) };
			}
			case "connectors/desktop/call/incoming": {
				// Answers a ringing WhatsApp call as the user's answering mode says: all calls at once, missed calls once
				// unanswered; otherwise it keeps ringing.
				var mode = J.str(J.get(Data.user(r.uid), ["body", "permissions", "call_answering_mode"])) ?? "off";
				var phase = r.str("phase");
				if (!(mode == "all" || mode == "missed" && phase == "unanswered")) return new JsonObject { ["action"] = phase == "ringing" ? "wait" : "ignore" };
				var callId = State.uuid();
				var room = "room-" + callId;
				var receptionist = J.str(Data.user(r.uid)["receptionist_assistant_id"]) ?? J.str(Data.live("assistant", r.uid).FirstOrDefault()?["id"]) ?? "";
				Data.upsert("conversation", r.uid, new JsonObject {
					["assistant_id"] = receptionist, ["providers_id"] = callId, ["status"] = "ongoing", ["direction"] = "inbound",
					["from_phone_no"] = J.str(r.body["call"]?["phone"]), ["started_at"] = State.now(), ["title"] = "WhatsApp call",
					["body"] = new JsonObject { ["provider"] = new JsonObject { ["roomName"] = room }, ["kind"] = "whatsapp", ["channel"] = "whatsapp",
						["callerId"] = Data.contactName(r.uid, J.str(r.body["call"]?["phone"])) },
				});
				return new JsonObject {
					["action"] = "answer", ["call_id"] = callId, ["token"] = State.liveKitToken(r.uid, room),
					["livekit_url"] = $"{(r.http.Request.IsHttps ? "wss" : "ws")}://{r.http.Request.Host}/livekit",
				};
			}
			case "connectors/desktop/call/event": {
				var call = Data.live("conversation", r.uid).FirstOrDefault(row => J.same(J.str(row["providers_id"]), r.str("call_id"))) ?? throw new Fail(404, "call_not_found");
				call["status"] = r.str("event") is "failed" ? "failed" : "ended";
				call["ended_at"] = State.now();
				Data.touch(call);
				return new JsonObject();
			}
			case "connectors/status": return new JsonObject { ["connection"] = pub(find(r, r.str("connector_id"))) };
			case "connectors/permissions": {
				var c = find(r, r.str("connector_id"));
				checkGeneration(r, c);
				c["toolReads"] = r.str("tool_reads") ?? J.str(c["toolReads"]);
				c["toolWrites"] = r.str("tool_writes") ?? J.str(c["toolWrites"]);
				change(c, J.str(c["status"]));
				return new JsonObject { ["connection"] = pub(c) };
			}
			case "connectors/suspend": case "connectors/resume": {
				var c = find(r, r.str("connector_id"));
				change(c, path.EndsWith("suspend") ? "suspended" : "connected");
				return new JsonObject { ["connection"] = pub(c) };
			}
			case "connectors/disconnect": {
				var c = find(r, r.str("connector_id"));
				checkGeneration(r, c);
				State.connections.Remove(J.str(c["id"]));
				change(c, "disconnected");
				return new JsonObject { ["connection"] = pub(c) };
			}
		}
		throw new Fail(404, "unknown path " + path);
	}

	static void checkGeneration(Req r, JsonObject c) {
		if (r.str("expected_generation") is { } expected && expected != J.str(c["generation"])) throw new Fail(409, "generation_mismatch");
	}

	static readonly HttpClient outside = new() { Timeout = TimeSpan.FromSeconds(10) };

	/// connectors/mcp/probe: what the service finds at a custom server's address before it is added (nothing is kept). It
	/// asks the server itself (MCP's initialize), outside the state's lock: an answer means no sign-in; a 401 means OAuth,
	/// whose settings come from the server's protected-resource metadata (RFC 9728) and its authorization server's
	/// metadata (RFC 8414), where a registration endpoint lets apps register on their own (RFC 7591).
	public static async Task<IResult> probe(HttpContext http) {
		var auth = http.Request.Headers.Authorization.ToString();
		lock (State.gate) if (State.uidFor(auth.StartsWith("Bearer ") ? auth[7..] : null) == null) return Results.Json(new { error = "unauthenticated" }, statusCode: 401);
		var body = await JsonNode.ParseAsync(http.Request.Body) as JsonObject;
		if (!Uri.TryCreate(J.str(body?["url"]), UriKind.Absolute, out var url) || url.Scheme != "https") return Results.Json(new { error = "invalid_url" }, statusCode: 400);
		static IResult found((string status, string detail) server, (string status, string detail) signIn, (string status, string detail) provider, string problem = null, string host = null) {
			static JsonObject step((string status, string detail) seen) => new() { ["status"] = seen.status, ["detail"] = seen.detail };
			return Results.Text(new JsonObject {
				["auth"] = host != null ? "oauth" : "none", ["steps"] = new JsonObject { ["server"] = step(server), ["signIn"] = step(signIn), ["provider"] = step(provider) },
				["problem"] = problem, ["needsClientId"] = host != null && provider.status == "warning", ["providerHost"] = host,
			}.ToJsonString(), "application/json");
		}
		HttpResponseMessage reply;
		try {
			using var initialize = new HttpRequestMessage(HttpMethod.Post, url) {
				Content = new StringContent("""{"jsonrpc":"2.0","id":1,"method":"initialize","params":{"protocolVersion":"2025-06-18","capabilities":{},"clientInfo":{"name":"Daltalia","version":"1"}}}""", Encoding.UTF8, "application/json"),
			};
			initialize.Headers.Accept.ParseAdd("application/json, text/event-stream");
			reply = await outside.SendAsync(initialize);
		} catch (Exception error) when (error is HttpRequestException or TaskCanceledException) {
			return found(("warning", "Couldn’t reach the server."), ("skipped", ""), ("skipped", ""), "Couldn’t reach the server.");
		}
		if (reply.IsSuccessStatusCode) return found(("ok", "The server answered."), ("not_needed", "No sign-in needed."), ("not_needed", ""));
		var answered = $"The server answered HTTP {(int)reply.StatusCode}.";
		if (reply.StatusCode != System.Net.HttpStatusCode.Unauthorized) return found(("warning", answered), ("skipped", ""), ("skipped", ""), answered);
		var origin = url.GetLeftPart(UriPartial.Authority);
		var resource = System.Text.RegularExpressions.Regex.Match(reply.Headers.WwwAuthenticate.ToString(), "resource_metadata=\"([^\"]+)\"") is { Success: true } named
			? named.Groups[1].Value : origin + "/.well-known/oauth-protected-resource";
		var issuer = J.strings((await metadata(resource))?["authorization_servers"]).FirstOrDefault() ?? origin;
		var settings = await metadata(issuer.TrimEnd('/') + "/.well-known/oauth-authorization-server");
		if (settings == null) return found(("ok", "The server asks for sign-in."), ("warning", "No sign-in settings found."), ("skipped", ""), "No sign-in settings found.");
		var host = new Uri(issuer).Host;
		var closed = $"{host} doesn’t let apps register on their own.";
		return J.str(settings["registration_endpoint"]) != null
			? found(("ok", "The server asks for sign-in."), ("ok", $"Sign in with {host}"), ("ok", "Apps can register on their own."), host: host)
			: found(("ok", "The server asks for sign-in."), ("ok", $"Sign in with {host}"), ("warning", closed), closed, host);
	}

	/// A JSON document the outside world serves at an address, or null.
	static async Task<JsonObject> metadata(string address) {
		try {
			using var reply = await outside.GetAsync(address);
			return reply.IsSuccessStatusCode ? JsonNode.Parse(await reply.Content.ReadAsStringAsync()) as JsonObject : null;
		} catch (Exception error) when (error is HttpRequestException or TaskCanceledException or System.Text.Json.JsonException or InvalidOperationException or UriFormatException) {
			return null;
		}
	}
}

/// The ai service's linking of a messaging account by phone number: Telegram (a login code, as Telegram would text it,
/// listed by /test/verificationCodes) and WhatsApp (a pairing code the user types on the phone; /test/pair plays the
/// phone). Both need a paid tier, as the service's own gate.
public static class Links {
	static readonly Dictionary<string, (string uid, string phone, string code)> pending = new();

	static JsonObject connect(string uid, string provider, string phone) {
		foreach (var old in State.connections.Values.Where(c => J.str(c["user_id"]) == uid && J.str(c["provider"]) == provider).ToList())
			State.connections.Remove(J.str(old["id"]));
		var id = State.uuid();
		var now = State.now();
		return State.connections[id] = new JsonObject {
			["id"] = id, ["user_id"] = uid, ["provider"] = provider, ["status"] = "connected", ["generation"] = "1", ["accountLabel"] = phone,
			["toolReads"] = "always", ["toolWrites"] = "ask", ["whatsappHost"] = provider == "whatsapp" ? "cloud" : null, ["createdAt"] = now, ["updatedAt"] = now,
		};
	}

	public static JsonObject pair(string code) {
		if (!pending.Remove("whatsapp/" + code, out var link)) throw new Fail(404, "unknown_code");
		connect(link.uid, "whatsapp", link.phone);
		return new JsonObject { ["uid"] = link.uid };
	}

	public static JsonNode route(Req r, string path) {
		var uid = r.uid;
		var provider = path.Split('/')[1];
		if (!State.subscribed(uid)) throw new Fail(403, provider + "_subscription_required");
		var key = provider + "/" + uid;
		switch (path) {
			case "connectors/telegram/link": case "connectors/telegram/resend": {
				var phone = path.EndsWith("link") ? r.str("phone") : pending.GetValueOrDefault(key).phone ?? throw new Fail(409, "no_link_in_progress");
				var code = State.digits(5);
				pending[key] = (uid, phone, code);
				State.smsSessions["telegram/" + State.uuid()] = (phone, code);
				return new JsonObject { ["state"] = "code", ["codeType"] = "sms", ["nextType"] = "call" };
			}
			case "connectors/telegram/code": {
				if (!pending.TryGetValue(key, out var link)) throw new Fail(409, "no_link_in_progress");
				if (link.code != r.str("code")?.Trim()) throw new Fail(400, "telegram_code_invalid");
				pending.Remove(key);
				return new JsonObject { ["state"] = "ready", ["connection"] = Connectors.pub(connect(uid, "telegram", link.phone)) };
			}
			case "connectors/telegram/password": throw new Fail(409, "no_password_required");
			case "connectors/whatsapp/link": {
				var code = State.letters(8);
				pending["whatsapp/" + code] = (uid, r.str("phone"), code);
				return new JsonObject { ["state"] = "code", ["code"] = code[..4] + "-" + code[4..], ["codeExpiresAt"] = State.iso(DateTime.UtcNow.AddMinutes(3)) };
			}
			case "connectors/whatsapp/status": {
				var connection = State.connections.Values.FirstOrDefault(c => J.str(c["user_id"]) == uid && J.str(c["provider"]) == "whatsapp");
				if (connection != null) return new JsonObject { ["state"] = "ready", ["connection"] = Connectors.pub(connection) };
				var waiting = pending.FirstOrDefault(p => p.Key.StartsWith("whatsapp/") && p.Value.uid == uid);
				return waiting.Key == null ? new JsonObject { ["state"] = "expired" }
					: new JsonObject { ["state"] = "code", ["code"] = waiting.Value.code[..4] + "-" + waiting.Value.code[4..] };
			}
		}
		throw new Fail(404, "unknown path " + path);
	}
}

public static class Firebase {
	static readonly System.Text.RegularExpressions.Regex e164 = new(@"^\+[1-9]\d{7,14}$");

	static Account byPhone(string phone) => State.accounts.Values.FirstOrDefault(a => a.phoneNumber == phone);

	static Account create(Action<Account> fill) {
		var account = new Account { uid = State.uuid().Replace("-", "")[..28] };
		fill(account);
		return State.accounts[account.uid] = account;
	}

	/// The phone number a verification session was for, once its code matches; the session is used up.
	static string redeem(Req r) {
		if (!State.smsSessions.TryGetValue(r.str("verificationId") ?? "", out var session)) throw new Fail(400, "SESSION_EXPIRED");
		if (session.code != r.str("code")) throw new Fail(400, "INVALID_CODE");
		State.smsSessions.Remove(r.str("verificationId"));
		return session.phoneNumber;
	}

	public static JsonNode route(Req r, string path) {
		switch (path) {
			case "verifyPhoneNumber": {
				var phone = r.str("phoneNumber") ?? "";
				if (!e164.IsMatch(phone)) throw new Fail(400, "INVALID_PHONE_NUMBER");
				if (State.smsSessions.Values.Count(s => s.phoneNumber == phone) >= 5) throw new Fail(429, "TOO_MANY_ATTEMPTS_TRY_LATER");
				var id = State.secret43();
				// Nothing here ages a session out, unlike Firebase's phone sign-in, whose codes
				// lapse after a while. A session stays until its code is redeemed, and a wrong
				// code leaves it in place. So the fifth unredeemed session for a number refuses
				// any further ones, with no timeout that lifts the refusal.
				State.smsSessions[id] = (phone, State.digits(6));
				return new JsonObject { ["verificationId"] = id };
			}
			case "signInWithPhoneNumber": {
				var phone = redeem(r);
				return State.session(byPhone(phone) ?? create(a => a.phoneNumber = phone));
			}
			case "linkPhone": {
				var account = State.accounts[r.uid];
				var phone = redeem(r);
				if (byPhone(phone) is { } owner && owner.uid != account.uid) {
					var switched = State.session(owner);
					switched["outcome"] = "switched";
					return switched;
				}
				account.phoneNumber = phone;
				var linked = State.session(account);
				linked["outcome"] = "linked";
				return linked;
			}
			case "signInWithIdp": {
				// The provider's ID token is a JWT; its subject names the provider account.
				var parts = (r.str("idToken") ?? "").Split('.');
				JsonObject claims;
				try {
					// Only the payload is base64url-decoded here. The token's signature, issuer,
					// audience and expiry are never checked in this stub, unlike Firebase Auth,
					// which verifies the identity provider's ID token before it signs anyone in.
					var payload = parts[1].Replace('-', '+').Replace('_', '/');
					claims = JsonNode.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(payload.PadRight((payload.Length + 3) / 4 * 4, '=')))) as JsonObject;
				} catch (Exception) {
					throw new Fail(400, "INVALID_IDP_RESPONSE");
				}
				var sub = J.str(claims?["sub"]) ?? throw new Fail(400, "INVALID_IDP_RESPONSE");
				var email = J.str(claims["email"]) ?? r.str("email");
				var existing = State.accounts.Values.FirstOrDefault(a => a.appleSub == sub);
				var account = existing ?? create(a => { a.appleSub = sub; a.email = email; a.displayName = r.str("fullName"); });
				var session = State.session(account);
				session["isNewUser"] = existing == null;
				return session;
			}
			case "token": {
				if (!State.refreshTokens.TryGetValue(r.str("refreshToken") ?? "", out var uid) || !State.accounts.TryGetValue(uid, out var account))
					throw new Fail(400, "INVALID_REFRESH_TOKEN");
				return State.session(account);
			}
			case "storage/downloadURL": {
				var blobPath = r.str("path") ?? "";
				if (!State.blobs.TryGetValue(blobPath, out var blob) || blob.uid != r.uid) throw new Fail(404, "object-not-found");
				return new JsonObject { ["url"] = Storage.url(r, blobPath) };
			}
			case "storage/delete": {
				var blobPath = r.str("path") ?? "";
				if (!State.blobs.TryGetValue(blobPath, out var blob) || blob.uid != r.uid) throw new Fail(404, "object-not-found");
				State.blobs.Remove(blobPath);
				return new JsonObject();
			}
		}
		if (path.StartsWith("users/")) {
			var uid = path["users/".Length..];
			if (uid != r.uid) throw new Fail(403, "permission-denied");
			if (r.http.Request.Method == "POST") {
				var doc = State.userDoc(uid);
				foreach (var (key, value) in r.body) {
					if (value == null) doc.Remove(key);
					else doc[key] = value.DeepClone();
				}
			}
			return State.userDocs.TryGetValue(uid, out var found) ? found.DeepClone() : throw new Fail(404, "not-found");
		}
		throw new Fail(404, "unknown firebase/" + path);
	}
}

public static class Tests {
	public static JsonNode route(Req r, string path) {
		switch (path) {
			case "verificationCodes":
				return new JsonObject {
					["verificationCodes"] = new JsonArray(State.smsSessions.Select(s => (JsonNode)new JsonObject {
						["phoneNumber"] = s.Value.phoneNumber, ["sessionInfo"] = s.Key, ["code"] = s.Value.code,
					}).ToArray()),
				};
			case "accounts":
				return new JsonArray(State.accounts.Values.Select(a => (JsonNode)new JsonObject {
					["uid"] = a.uid, ["phoneNumber"] = a.phoneNumber, ["email"] = a.email, ["displayName"] = a.displayName,
				}).ToArray());
			case "billing": {
				// A finished checkout (or any other billing state) for one account, named by uid or phone number.
				var account = State.accounts.GetValueOrDefault(r.str("uid") ?? "") ?? State.accounts.Values.FirstOrDefault(a => a.phoneNumber == r.str("phoneNumber"))
					?? throw new Fail(404, "no_account");
				var state = State.billingOf(account.uid);
				foreach (var (key, value) in r.body)
					if (key is not ("uid" or "phoneNumber" or "credits")) state[key] = value?.DeepClone();
				if (J.num(r.body["credits"]) is { } credits) {
					var user = Data.user(account.uid);
					user["credits"] = credits;
					Data.touch(user);
				}
				return state.DeepClone();
			}
			case "phoneCall": {
				// The phone call that speaks a validation code: verifies the caller ID or finishes a phone switch.
				if (!State.phoneChecks.Remove(r.str("code") ?? "", out var check)) throw new Fail(404, "unknown_code");
				var doc = State.userDoc(check.uid);
				if (check.kind == "outbound") {
					var user = Data.user(check.uid);
					user["number_verified_at"] = State.now();
					Data.touch(user);
					doc["isOnboarded"] = true;
				} else {
					if (check.purpose == "alternate") {
						var alternates = J.get(Data.user(check.uid), ["body", "alternatePhoneNos"]) as JsonArray ?? new JsonArray();
						alternates.Add(check.phoneNumber);
						Data.userBodySet(check.uid, ["alternatePhoneNos"], alternates.DeepClone());
					} else {
						var user = Data.user(check.uid);
						user["phone_no"] = check.phoneNumber;
						Data.touch(user);
						State.accounts[check.uid].phoneNumber = check.phoneNumber;
						doc["phone_number"] = check.phoneNumber;
					}
					doc["phone_switch_status"] = "success";
				}
				return new JsonObject { ["uid"] = check.uid, ["kind"] = check.kind };
			}
			case "incomingCall": {
				// A phone call to the user's assistant number from `from`, which the assistant answers: live, with a room
				// (or already over, with `status`), with an optional `transcript` and `recording`. It carries the caller's
				// name when the user has the number as a contact, and whether the user's settings record calls.
				var account = State.accounts.Values.FirstOrDefault(a => a.phoneNumber == r.str("phoneNumber")) ?? throw new Fail(404, "no_account");
				var user = Data.user(account.uid);
				var callId = State.uuid();
				var body = new JsonObject { ["transcript"] = r.copy("transcript"), ["provider"] = new JsonObject {
					["callSid"] = "CA" + State.sign(callId)[..32], ["conferenceId"] = "CF" + State.sign("conference" + callId)[..32], ["roomName"] = "room-" + callId },
					["callerId"] = Data.contactName(account.uid, r.str("from")),
					["config"] = new JsonObject { ["recording"] = J.@bool(J.get(user, ["body", "settings", "recording"])) == true } };
				if (r.str("recording") is { } wav) {
					// The call's recording (base64 WAV), kept in Storage as the call service records it.
					body["recording"] = $"{account.uid}/recordings/{callId}.wav";
					State.blobs[J.str(body["recording"])] = new Blob(Convert.FromBase64String(wav), "audio/wav", account.uid);
				}
				return Data.upsert("conversation", account.uid, new JsonObject {
					["assistant_id"] = J.str(user["receptionist_assistant_id"]) ?? J.str(Data.live("assistant", account.uid).FirstOrDefault()?["id"]),
					["providers_id"] = callId, ["status"] = r.str("status") ?? "ongoing", ["direction"] = "inbound", ["from_phone_no"] = r.str("from"),
					["to_phone_no"] = J.str(user["daltalia_phone_no"]), ["started_at"] = State.now(), ["title"] = "Phone call",
					["body"] = body,
				}).DeepClone();
			}
			case "scheduleCall": {
				// A phone call the user's assistant has scheduled (as asked in a chat): to `to`, at `dueAt`, about `message`.
				var account = State.accounts.Values.FirstOrDefault(a => a.phoneNumber == r.str("phoneNumber")) ?? throw new Fail(404, "no_account");
				return Data.upsert("schedule", account.uid, new JsonObject {
					["assistant_id"] = J.str(Data.user(account.uid)["receptionist_assistant_id"]), ["kind"] = "phone_call", ["due_at"] = r.str("dueAt"),
					["message"] = r.str("message"), ["body"] = new JsonObject { ["toPhoneNo"] = r.str("to") },
				}).DeepClone();
			}
			case "user": {
				// The account's user row as the server keeps it (settings, permissions, numbers).
				var account = State.accounts.Values.FirstOrDefault(a => a.phoneNumber == r.str("phoneNumber")) ?? throw new Fail(404, "no_account");
				return Data.user(account.uid).DeepClone();
			}
			case "directive": {
				// A directive the assistant sends the user's devices (`command`: type, action and its fields, all strings).
				var account = State.accounts.Values.FirstOrDefault(a => a.phoneNumber == r.str("phoneNumber")) ?? throw new Fail(404, "no_account");
				return Data.upsert("directive", account.uid, new JsonObject {
					["status"] = "pending", ["device_id"] = r.str("deviceId"), ["body"] = new JsonObject { ["command"] = r.copy("command") },
				}).DeepClone();
			}
			case "todo": {
				// A to-do the user's assistant makes for the user (as the service's agent does): `name`, with an optional
				// `detail`, `dueAt`, `docketDate` (the day it stands on Today's docket) and `assistantId` (else the receptionist).
				var account = State.accounts.Values.FirstOrDefault(a => a.phoneNumber == r.str("phoneNumber")) ?? throw new Fail(404, "no_account");
				return Data.upsert("todo", account.uid, new JsonObject {
					["assistant_id"] = r.str("assistantId") ?? J.str(Data.user(account.uid)["receptionist_assistant_id"]), ["name"] = r.str("name"), ["status"] = "open",
					["due_at"] = r.str("dueAt"), ["body"] = new JsonObject { ["detail"] = r.str("detail"), ["docketDate"] = r.str("docketDate") },
				}).DeepClone();
			}
			case "collaboration": {
				// One of the user's assistants asks another (an exchange): `question` from `fromAssistantId`, a user row in
				// `toAssistantId`'s thread, and the `answer` there when given (without one the exchange is under way).
				var account = State.accounts.Values.FirstOrDefault(a => a.phoneNumber == r.str("phoneNumber")) ?? throw new Fail(404, "no_account");
				var from = Data.find("assistant", account.uid, r.str("fromAssistantId"));
				var to = J.str(Data.find("assistant", account.uid, r.str("toAssistantId"))["id"]);
				var exchange = new JsonObject { ["id"] = State.uuid(), ["fromAssistantId"] = J.str(from["id"]), ["fromName"] = J.str(from["name"]) };
				var asked = Data.upsert("message", account.uid, new JsonObject {
					["assistant_id"] = to, ["role"] = "user", ["status"] = "completed", ["body"] = new JsonObject { ["exchange"] = exchange.DeepClone() },
					["message"] = new JsonObject { ["type"] = "assistant_question", ["question"] = r.str("question") }.ToJsonString(),
				});
				if (r.str("answer") is { } answer)
					Data.upsert("message", account.uid, new JsonObject {
						["assistant_id"] = to, ["role"] = "assistant", ["status"] = "completed", ["message"] = answer, ["reply_to_id"] = J.str(asked["id"]),
						["body"] = new JsonObject { ["exchange"] = exchange.DeepClone() },
					});
				return exchange;
			}
			case "directives": {
				// The directives of an account with the status and response each device reported.
				var account = State.accounts.Values.FirstOrDefault(a => a.phoneNumber == r.str("phoneNumber")) ?? throw new Fail(404, "no_account");
				return J.list(Data.live("directive", account.uid));
			}
			case "calls": {
				// The calls of an account as the phone network saw them, with the controls sent to each (body.controls).
				var account = State.accounts.Values.FirstOrDefault(a => a.phoneNumber == r.str("phoneNumber")) ?? throw new Fail(404, "no_account");
				return J.list(Data.live("conversation", account.uid));
			}
			case "pair": return Links.pair((r.str("code") ?? "").Replace("-", "").ToUpperInvariant());
			case "reset": State.reset(); return new JsonObject();
		}
		throw new Fail(404, "unknown test/" + path);
	}
}
