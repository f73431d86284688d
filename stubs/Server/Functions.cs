// STAND-IN for the named functions of the program's accounts, ai and calls services (see Program.cs), worked out
// from AccountWrapper, AIWrapper, CallsWrapper and DaltaliaAPI: each does its work on the in-memory rows. media/sign
// makes a catalog voice's stock preview clip the first time it is asked for: espeak-ng speaks it (ffmpeg for MP3);
// a cloned voice's is its recording (ffmpeg).
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace StandIn;

public static class Functions {
	static readonly Regex e164 = new(@"^\+[1-9]\d{7,14}$");
	static JsonObject ok => new();

	public static JsonNode route(Req r, string function) {
		switch (function) {
			// ---- accounts ----
			case "minimumRequiredVersion": return new JsonObject { ["minimumRequiredVersion"] = State.minimumVersion };
			case "checkSignupEligibility": {
				var phone = r.str("phoneNumber") ?? "";
				return e164.IsMatch(phone) ? new JsonObject { ["eligible"] = true } : new JsonObject { ["eligible"] = false, ["reason"] = "unsupported" };
			}
			case "redeemReferralCode": {
				var user = Data.user(r.uid);
				var referredBy = referrer(r.str("code"));
				if (referredBy == null || J.str(referredBy["id"]) == r.uid) throw new Fail(400, "invalid_code");
				if (J.str(user["referred_by_user_id"]) != null) throw new Fail(409, "already_redeemed");
				user["referred_by_user_id"] = J.str(referredBy["id"]);
				J.set(Data.body(user), ["referral", "referredAt"], State.now());
				Data.touch(user);
				// Recorded only: no referral grants a paid state here (only a test's own /test/billing call does).
				return new JsonObject { ["applied"] = true };
			}
			case "validateReferralCode": return new JsonObject { ["valid"] = referrer(r.str("code")) != null };
			case "syncData": return Data.sync(r);
			case "userStatus": {
				var row = Data.live("user", r.uid).FirstOrDefault();
				return new JsonObject {
					["exists"] = row != null, ["name"] = J.str(row?["name"]), ["phoneNumber"] = J.str(row?["phone_no"]),
					["voipNumber"] = J.str(row?["daltalia_phone_no"]), ["verified"] = row?["number_verified_at"] != null,
				};
			}
			case "onboardUser": return onboard(r);
			case "referralInfo": {
				var row = Data.user(r.uid);
				var referred = State.rows("user").Where(u => Data.alive(u) && J.str(u["referred_by_user_id"]) == r.uid);
				var referrer = State.rows("user").FirstOrDefault(u => Data.alive(u) && J.same(J.str(u["id"]), J.str(row["referred_by_user_id"])));
				return new JsonObject {
					["code"] = J.str(J.get(row, ["body", "referral", "code"])),
					["referrals"] = new JsonArray(referred.Select(u => (JsonNode)new JsonObject { ["name"] = J.str(u["name"]), ["createdAt"] = J.str(u["created_at"]), ["resetEarned"] = false }).ToArray()),
					["canRedeemCode"] = referrer == null,
					["referredStatus"] = referrer == null ? null : new JsonObject { ["referrerName"] = J.str(referrer["name"]), ["resetEarned"] = false },
				};
			}
			case "setAuthIdentity": {
				var uid = r.uid;
				State.accounts[uid].email = r.str("email");
				if (Data.live("user", uid).Any()) {
					Data.userBodySet(uid, ["email"], r.copy("email"));
					Data.userBodySet(uid, ["emailSource"], r.copy("emailSource"));
					Data.userBodySet(uid, ["signupProvider"], r.copy("signupProvider"));
				}
				return ok;
			}
			case "sendEmailVerificationLink": {
				var uid = r.uid;
				var email = r.str("email") ?? throw new Fail(400, "missing_email");
				if (State.accounts.Values.Any(a => a.uid != uid && J.same(a.email, email) && verifiedEmail(a.uid) == email)) throw new Fail(409, "email_in_use");
				if (verifiedEmail(uid) == email) return new JsonObject { ["alreadyVerified"] = true, ["sent"] = true };
				var token = State.secret43();
				State.emailLinks[token] = (uid, email);
				return new JsonObject { ["sent"] = false, ["devLink"] = $"{r.baseURL}/verifyEmail?token={token}" };
			}
			case "verifyEmail": {
				if (!State.emailLinks.Remove(r.str("token") ?? "", out var link)) throw new Fail(404, "invalid_link");
				State.accounts[link.uid].email = link.email;
				var doc = State.userDoc(link.uid);
				doc["email"] = link.email;
				doc["emailVerified"] = true;
				if (Data.live("user", link.uid).Any()) {
					Data.userBodySet(link.uid, ["email"], link.email);
					Data.userBodySet(link.uid, ["emailVerifiedAt"], State.now());
				}
				throw new Fail(302, "mitra://emailVerified");
			}
			case "confirmEmailVerification": {
				var email = verifiedEmail(r.uid);
				if (email == null || r.str("expectedEmail") is { } expected && !J.same(expected, email)) throw new Fail(409, "email not verified yet");
				return new JsonObject { ["email"] = email };
			}
			case "lookupCarrier": return ok;
			case "purchaseUSCAVOIPNumber": {
				var row = Data.user(r.uid);
				if (J.get(row, ["body", "customVoipNumber"]) != null) return new JsonObject { ["success"] = false, ["reason"] = "User already has a custom VOIP number" };
				Data.userBodySet(r.uid, ["carrier", "name"], r.copy("carrier_name"));
				Data.userBodySet(r.uid, ["customVoipNumber"], r.copy("phone_number"));
				return new JsonObject { ["success"] = true };
			}
			case "sipAnsweringAddress": {
				var number = J.str(Data.user(r.uid)["daltalia_phone_no"]) ?? throw new Fail(404, "no_number");
				return new JsonObject { ["sipAddress"] = $"sip:{number.TrimStart('+')}@{r.http.Request.Host.Host}" };
			}
			case "initiatePhoneSwitch": {
				var code = State.digits(6);
				State.phoneChecks[code] = new PhoneCheck(r.uid, "switch", r.str("phone_number"), r.str("purpose"));
				State.userDoc(r.uid)["phone_switch_status"] = "pending";
				return new JsonObject { ["validationCode"] = code, ["carrier"] = new JsonObject { ["name"] = "", ["type"] = "" } };
			}
			case "removeAlternatePhoneNumber": return Data.userBodySet(r.uid, ["alternatePhoneNos"], null);
			case "syncDevicePermissions": return syncPermissions(r);
			case "requestHealthSetup": {
				var devices = J.get(Data.user(r.uid), ["body", "permissions", "devices"]) as JsonObject ?? new JsonObject();
				return new JsonObject { ["successCount"] = devices.Count(d => J.@bool(d.Value?["is_phone"]) == true) };
			}
			case "deviceUpdateTodo": {
				var row = Data.find("directive", r.uid, r.str("todo_id"));
				row["status"] = r.str("status");
				if (r.copy("response") is { } response) Data.body(row)["response"] = response;
				Data.touch(row);
				return ok;
			}
			case "syncContacts": {
				var uid = r.uid;
				foreach (var entry in (JsonNode.Parse(r.str("contacts") ?? "[]") as JsonArray ?? new()).OfType<JsonObject>()) {
					var phone = J.str(entry["contact_number"]);
					var row = Data.live("contact", uid).FirstOrDefault(c => J.str(c["phone_no"]) == phone);
					Data.upsert("contact", uid, new JsonObject {
						["id"] = J.str(row?["id"]), ["name"] = J.str(entry["contact_name"]), ["phone_no"] = phone,
						["body"] = row?["body"]?.DeepClone() ?? new JsonObject { ["emails"] = entry["emails"]?.DeepClone(), ["phoneLabel"] = J.str(entry["phone_label"]) },
					});
				}
				return ok;
			}
			case "auth/logout": {
				var uid = r.uid;
				foreach (var token in State.idTokens.Where(t => t.Value.uid == uid).Select(t => t.Key).ToList()) State.idTokens.Remove(token);
				if (Data.live("user", uid).Any()) Data.userBodySet(uid, ["pushTokens", r.str("deviceId")], null);
				return ok;
			}
			case "deleteAccount": {
				var uid = r.uid;
				foreach (var rows in State.tables.Values) rows.RemoveAll(row => J.str(row["user_id"]) == uid);
				State.tombstones.RemoveAll(t => J.str(t["user_id"]) == uid);
				foreach (var path in State.blobs.Where(b => b.Value.uid == uid).Select(b => b.Key).ToList()) State.blobs.Remove(path);
				foreach (var token in State.idTokens.Where(t => t.Value.uid == uid).Select(t => t.Key).ToList()) State.idTokens.Remove(token);
				State.accounts.Remove(uid);
				State.userDocs.Remove(uid);
				State.billing.Remove(uid);
				return ok;
			}

			case "auth/apple/authorize": case "auth/authorize": {
				// Apple's sign-in page (at Apple's own path too): signs in the Apple ID named by login_hint (an e-mail) and
				// form-posts the identity token, with the nonce the program sent, to the accounts service's return URL.
				// Without login_hint it asks for the e-mail, and again with an error when the one given is blank.
				var email = r.str("login_hint");
				if (string.IsNullOrWhiteSpace(email)) throw new Page(appleForm(r, email != null));
				var claims = new JsonObject {
					["iss"] = "https://appleid.apple.com", ["aud"] = r.str("client_id"), ["sub"] = "apple-" + State.sign("apple/" + email.ToLowerInvariant())[..16],
					["email"] = email, ["nonce"] = r.str("nonce"), ["iat"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
				};
				throw new Fail(302, $"{r.baseURL}/auth/apple/desktop/callback?state={Uri.EscapeDataString(r.str("state") ?? "")}&id_token={State.jwt(claims)}");
			}
			case "auth/apple/desktop/callback": {
				// The accounts service's Apple return URL: hands the form post to the program's own scheme.
				var fragment = string.Join("&", new[] { "state", "id_token", "code", "user", "error" }.Where(key => r.str(key) != null)
					.Select(key => $"{key}={Uri.EscapeDataString(r.str(key))}"));
				throw new Fail(302, "mitra://apple-sign-in#" + fragment);
			}

			// ---- ai ----
			case "message": return reply(r);
			case "message/reaction": {
				var row = Data.find("message", r.uid, r.str("message_id"));
				J.set(Data.body(row), ["rating"], r.copy("reaction"));
				Data.touch(row);
				return ok;
			}
			case "startFirstText": {
				foreach (var beat in J.strings(r.body["beats"])) assistantSays(r.uid, r.str("assistant_id"), beat, new JsonObject { ["firstText"] = true });
				return ok;
			}
			case "memory/update": {
				// An instruction for one document (scope kind memory: its memoryId, else its memoryTitle) adds to it, which
				// keeps its id and title; any other makes a document of its own id, in the folder's path for a folder scope.
				var (row, path) = memoryOwner(r);
				var memory = J.get(row, path) as JsonArray ?? new JsonArray();
				var content = (r.str("content") ?? "").Trim();
				if (content.Length == 0) return new JsonObject { ["status"] = "no_change", ["changed"] = false };
				var scope = r.body["scope"] as JsonObject ?? new JsonObject();
				var doc = J.str(scope["kind"]) != "memory" ? null : memory.OfType<JsonObject>().FirstOrDefault(d =>
					J.str(scope["memoryId"]) is { } id ? J.same(J.str(d["id"]), id) : J.str(d["memoryTitle"]) == J.str(scope["memoryTitle"]));
				if (doc == null) memory.Add(doc = new JsonObject {
					["id"] = State.uuid(), ["memoryTitle"] = J.str(scope["memoryTitle"]) ?? (J.str(scope["kind"]) == "folder" ? J.str(scope["path"]) + "/Notes" : "Notes"),
				});
				(doc["memories"] as JsonArray ?? (JsonArray)(doc["memories"] = new JsonArray())).Add(content);
				doc["updatedAt"] = State.now();
				J.set(Data.body(row), path.Skip(1).ToList(), memory.DeepClone());
				Data.touch(row);
				return new JsonObject {
					["status"] = "updated", ["changed"] = true, ["memory_changed"] = true, ["road_changed"] = false,
					["changes"] = new JsonArray(content), ["message"] = $"Remembered: {content}",
				};
			}
			case "memory/transfer": {
				// to_assistant: from the user's shared memory (or source_assistant_id) to assistant_id; to_shared: back. An
				// item names a source document by memory_id or title, with the lines to take (none given: all of them).
				var assistant = Data.find("assistant", r.uid, r.str("assistant_id"));
				var other = r.str("source_assistant_id") is { } sourceId ? Data.find("assistant", r.uid, sourceId) : Data.user(r.uid);
				var (target, source) = r.str("direction") == "to_shared" ? (Data.user(r.uid), assistant) : (assistant, other);
				var docs = (J.get(source, ["body", "memory"]) as JsonArray ?? new JsonArray()).OfType<JsonObject>().ToList();
				var memory = J.get(target, ["body", "memory"]) as JsonArray ?? new JsonArray();
				var count = 0;
				foreach (var item in (r.body["items"] as JsonArray ?? new JsonArray()).OfType<JsonObject>()) {
					var title = J.str(item["memory_title"]) ?? J.str(item["memoryTitle"]);
					var doc = docs.FirstOrDefault(d => J.str(item["memory_id"]) is { } id ? J.str(d["id"]) == id : (J.str(d["memoryTitle"]) ?? J.str(d["memory_title"])) == title);
					if (doc == null) continue;
					var lines = item["memories"] is JsonArray given ? J.strings(given) : J.strings(doc["memories"]);
					memory.Add(new JsonObject { ["id"] = State.uuid(), ["memoryTitle"] = title, ["memories"] = new JsonArray(lines.Select(line => (JsonNode)line).ToArray()) });
					count++;
					if (r.str("mode") == "move") {
						doc["memories"] = J.list((doc["memories"] as JsonArray ?? new()).Where(line => !lines.Contains(J.str(line))));
						if (((JsonArray)doc["memories"]).Count == 0) docs.Remove(doc);
					}
				}
				Data.body(target)["memory"] = memory.DeepClone();
				Data.touch(target);
				if (r.str("mode") == "move") {
					Data.body(source)["memory"] = J.list(docs);
					Data.touch(source);
				}
				return new JsonObject { ["changed"] = count > 0, ["transferred_count"] = count };
			}
			case "updateRunningUserMemory": return forget(r);
			case "schedule/edit": {
				var row = Data.find("schedule", r.uid, r.str("schedule_id"));
				row["message"] = r.str("instruction");
				Data.touch(row);
				var assistant = Data.live("assistant", r.uid).FirstOrDefault(a => J.same(J.str(a["id"]), J.str(row["assistant_id"])));
				return new JsonObject {
					["status"] = "updated", ["changed"] = true, ["changes"] = new JsonArray(r.str("instruction")),
					["message"] = $"Updated the call: {r.str("instruction")}", ["schedule"] = new JsonObject { ["assistant_name"] = J.str(assistant?["name"]) },
				};
			}
			case "updateTodoStatus": {
				var row = Data.find("todo", r.uid, r.str("todo_id"));
				row["status"] = r.str("status");
				if (r.str("status") is "done" or "completed") row["completed_at"] = State.now();
				Data.touch(row);
				return ok;
			}
			case "cloneVoice": {
				var path = r.str("audioUrl") ?? "";
				if (!State.blobs.ContainsKey(path)) throw new Fail(404, "audio_not_found");
				Data.upsert("voice", r.uid, new JsonObject {
					["name"] = r.str("name"), ["provider_id"] = "clone-" + State.uuid(),
					["body"] = new JsonObject { ["url"] = Storage.url(r, path), ["provider"] = "clone", ["language"] = r.str("language"), ["recording"] = path },
				});
				return ok;
			}
			case "call-audio": {
				var path = r.str("audioPath") ?? "";
				if (!State.blobs.TryGetValue(path, out var blob)) throw new Fail(404, "audio_not_found");
				var audio = new JsonObject { ["mode"] = "custom", ["path"] = path, ["name"] = r.str("name"), ["durationSeconds"] = duration(blob) };
				var files = J.get(Data.user(r.uid), ["body", "settings", "callAudioFiles"]) as JsonArray ?? new JsonArray();
				files.Add(audio.DeepClone());
				Data.userBodySet(r.uid, ["settings", "callAudioFiles"], files.DeepClone());
				return new JsonObject { ["audio"] = audio, ["files"] = files.DeepClone() };
			}
			case "call-audio/remove": {
				var path = r.str("audioPath");
				var settings = J.get(Data.user(r.uid), ["body", "settings"]) as JsonObject ?? new JsonObject();
				var files = J.list((settings["callAudioFiles"] as JsonArray ?? new()).Where(f => J.str(f?["path"]) != path));
				Data.userBodySet(r.uid, ["settings", "callAudioFiles"], files.DeepClone());
				foreach (var kind in new[] { "holdMusic", "backgroundAudio" })
					if (J.str(settings[kind]?["path"]) == path) Data.userBodySet(r.uid, ["settings", kind], new JsonObject { ["mode"] = "default" });
				State.blobs.Remove(path ?? "");
				return new JsonObject { ["files"] = files, ["holdMusic"] = settings["holdMusic"]?.DeepClone(), ["backgroundAudio"] = settings["backgroundAudio"]?.DeepClone() };
			}
			case "introduce-daltalia/recording": {
				var path = r.str("audioPath") ?? "";
				if (!State.blobs.TryGetValue(path, out var blob)) throw new Fail(404, "audio_not_found");
				var recording = new JsonObject { ["path"] = path, ["transcript"] = transcript(blob), ["durationSeconds"] = duration(blob) };
				introductionSet(r, (JsonObject)recording.DeepClone());
				return new JsonObject { ["recording"] = recording };
			}
			case "introduce-daltalia/recording/delete": introductionSet(r, null); return ok;
			case "device/events": State.events.Add(new JsonObject { ["user_id"] = r.uid, ["event"] = r.body.DeepClone(), ["at"] = State.now() }); return ok;

			// ---- calls ----
			case "validatePhoneNumberForOutbound": {
				var user = Data.user(r.uid);
				if (user["number_verified_at"] != null && J.str(user["phone_no"]) == r.str("phoneNumber")) return new JsonObject { ["alreadyVerified"] = true };
				var code = State.digits(6);
				State.phoneChecks[code] = new PhoneCheck(r.uid, "outbound", r.str("phoneNumber"), r.str("friendlyName"));
				return new JsonObject { ["validationCode"] = code };
			}
			case "generateWelcomeMessage": {
				var name = (r.str("user_name") ?? "").Trim();
				return new JsonObject { ["welcome_message"] = name.Length > 0 ? $"Hi {name.Split(' ')[0]}, I'm ready when you are." : "Hi, I'm ready when you are." };
			}
			case "preparePhoneCall": Data.find("assistant", r.uid, r.str("assistant_id")); return ok;
			case "voipCall": return voipCall(r);
			case "toggleLiveKitRoomAccess": {
				var room = r.str("room_name") ?? throw new Fail(400, "missing_room");
				return new JsonObject { ["token"] = State.liveKitToken(r.uid, room), ["url"] = liveKitURL(r) };
			}
			case "manageCall": case "injectCallMessage": case "dialDigitsViaKeypad": return control(r, function);
			case "media/sign": {
				var path = r.str("path") ?? throw new Fail(400, "missing_path");
				_ = r.uid;
				if (!State.blobs.ContainsKey(path)) voiceSample(path);
				if (!State.blobs.ContainsKey(path)) cloneSample(path);
				if (!State.blobs.ContainsKey(path)) throw new Fail(404, "not_found");
				return new JsonObject { ["url"] = Storage.url(r, path) };
			}
		}
		throw new Fail(404, "unknown path " + function);
	}

	/// Apple's page asking for the Apple ID: a form that submits to itself, the request's other parameters hidden in it.
	static string appleForm(Req r, bool blank) {
		string html(string text) => System.Net.WebUtility.HtmlEncode(text);
		var hidden = string.Concat(r.http.Request.Query.Where(q => q.Key != "login_hint").Select(q => $"<input type=\"hidden\" name=\"{html(q.Key)}\" value=\"{html(q.Value.ToString())}\">"));
		return "<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>Sign in with Apple</title></head><body><h1>Sign in with Apple</h1>"
			+ (blank ? "<p class=\"error\">Enter the e-mail of your Apple ID.</p>" : "")
			+ $"<form method=\"get\">{hidden}<label>Apple ID <input type=\"email\" name=\"login_hint\" autofocus></label> <button type=\"submit\">Continue</button></form></body></html>";
	}

	static string verifiedEmail(string uid) => J.@bool(State.userDoc(uid)["emailVerified"]) == true ? J.str(State.userDoc(uid)["email"]) : null;

	static JsonObject referrer(string code) =>
		code == null ? null : State.rows("user").FirstOrDefault(row => Data.alive(row) && J.str(J.get(row, ["body", "referral", "code"])) == code.Trim().ToUpperInvariant());

	/// onboardUser: the account's user row, with the free tier's 120 credits and its own number, and its first assistant.
	static JsonNode onboard(Req r) {
		var uid = r.uid;
		var phone = r.str("phoneNumber") ?? State.accounts.GetValueOrDefault(uid)?.phoneNumber;
		if (phone == null || !e164.IsMatch(phone)) throw new Fail(400, "unsupported_country");
		var existing = Data.live("user", uid).FirstOrDefault();
		var referredBy = referrer(r.str("referralCode"));
		var code = J.str(J.get(existing, ["body", "referral", "code"])) ?? "DALTALIA-" + State.sign(uid)[..8].ToUpperInvariant().Replace('-', 'X').Replace('_', 'Y');
		var row = existing ?? new JsonObject {
			["credits"] = 120, ["tier"] = null, ["daltalia_phone_no"] = "+1555" + State.digits(7),
			["referred_by_user_id"] = J.str(referredBy?["id"]), ["number_verified_at"] = null,
			["body"] = new JsonObject {
				["referral"] = new JsonObject { ["code"] = code }, ["email"] = State.accounts.GetValueOrDefault(uid)?.email,
				["settings"] = new JsonObject { ["agentLanguage"] = r.str("language") }, ["timezone"] = r.str("timezone"),
			},
		};
		row["id"] = uid;
		row["name"] = r.str("user_name");
		row["phone_no"] = phone;
		// A new account is made with its receptionist, the assistant that answers the user's calls and texts.
		if (existing == null) row["receptionist_assistant_id"] = J.str(Data.upsert("assistant", uid, new JsonObject { ["name"] = "Daltalia" })["id"]);
		Data.upsert("user", uid, row);
		var doc = State.userDoc(uid);
		doc["name"] = r.str("user_name");
		doc["phone_number"] = phone;
		doc["isOnboarded"] ??= false;
		return new JsonObject {
			// A referral is recorded (referred_by_user_id) but grants no paid state here.
			["success"] = "Success", ["referralCode"] = code, ["referralApplied"] = referredBy != null,
		};
	}

	static JsonNode syncPermissions(Req r) {
		var uid = r.uid;
		var permissions = J.get(Data.user(uid), ["body", "permissions"]) as JsonObject ?? new JsonObject();
		foreach (var (key, value) in r.body["globalPermissions"] as JsonObject ?? new JsonObject()) permissions[key] = value?.DeepClone();
		var deviceId = r.str("deviceId") ?? throw new Fail(400, "missing_device");
		var device = J.obj(J.obj(permissions, "devices"), deviceId);
		foreach (var (key, value) in r.body["devicePermissions"] as JsonObject ?? new JsonObject()) device[key] = value?.DeepClone();
		device["last_seen_at"] = State.now();
		Data.userBodySet(uid, ["permissions"], permissions.DeepClone());
		return new JsonObject { ["deviceApps"] = new JsonArray(), ["permissions"] = permissions };
	}

	/// The ai `message` call: the assistant's reply, derived from what was sent, lands as a new assistant
	/// message row that the program gets through syncData. Each reply costs one credit.
	static JsonNode reply(Req r) {
		var uid = r.uid;
		var assistantId = r.str("assistant_id") ?? throw new Fail(400, "missing_assistant");
		var assistant = Data.live("assistant", uid).FirstOrDefault(row => J.same(J.str(row["id"]), assistantId));
		var user = Data.user(uid);
		Data.refuseWithoutCredits(uid);
		var content = (r.str("content") ?? "").Trim();
		var files = ((r.body["images"] as JsonArray)?.Count ?? 0) + ((r.body["attachments"] as JsonArray)?.Count ?? 0);
		var choice = J.str(r.body["interaction"]?["action_id"]);
		var text = choice != null ? $"You chose \"{choice}\"." + (content.Length > 0 ? $" {content}" : "")
			: $"{J.str(assistant?["name"]) ?? "Assistant"} heard: \"{content}\"" + (files > 0 ? $" with {files} attachment(s)." : ".");
		var row = assistantSays(uid, assistantId, text, new JsonObject { ["creditsConsumed"] = 1 });
		user["credits"] = (J.num(user["credits"]) ?? 0) - 1;
		Data.touch(user);
		State.usageItems.Add(new JsonObject {
			["user_id"] = uid, ["id"] = State.uuid(), ["kind"] = "messages", ["credits"] = 1, ["assistantId"] = assistantId,
			["at"] = J.str(row["created_at"]), ["items"] = new JsonArray(), ["text"] = content,
		});
		return new JsonObject { ["message_id"] = J.str(row["id"]) };
	}

	static JsonObject assistantSays(string uid, string assistantId, string text, JsonObject body) =>
		Data.upsert("message", uid, new JsonObject {
			["assistant_id"] = assistantId, ["role"] = "assistant", ["status"] = "completed", ["message"] = text, ["body"] = body,
		});

	/// The row and body path a memory edit applies to: a contact, an assistant, or the user.
	static (JsonObject row, List<string> path) memoryOwner(Req r) =>
		r.str("contact_id") is { } contact ? (Data.find("contact", r.uid, contact), ["body", "memory"])
		: r.str("assistant_id") is { } assistant ? (Data.find("assistant", r.uid, assistant), ["body", "memory"])
		: (Data.user(r.uid), ["body", "memory"]);

	/// "Forget X." / "Forget these memories: X, Y." removes the matching memory lines of the user.
	static JsonNode forget(Req r) {
		var message = (r.str("message") ?? "").Trim().TrimEnd('.');
		var what = Regex.Replace(message, @"^Forget( these memories:)?\s*", "", RegexOptions.IgnoreCase);
		var user = Data.user(r.uid);
		var memory = J.get(user, ["body", "memory"]) as JsonArray ?? new JsonArray();
		foreach (var doc in memory.OfType<JsonObject>()) {
			var kept = J.list((doc["memories"] as JsonArray ?? new()).Where(line => J.str(line) is { } text && !what.Contains(text, StringComparison.OrdinalIgnoreCase)));
			doc["memories"] = kept;
		}
		Data.userBodySet(r.uid, ["memory"], memory.DeepClone());
		return new JsonObject();
	}

	/// The recorded introduction: settings.introRecording for the default scope, else the recording fields (mode custom)
	/// of settings.unknownIntroduction or of the contact's introduction; null removes them.
	static void introductionSet(Req r, JsonObject recording) {
		if (r.str("scope") is not ("contact" or "unknown")) {
			Data.userBodySet(r.uid, ["settings", "introRecording"], recording);
			return;
		}
		var row = r.str("scope") == "contact" ? Data.find("contact", r.uid, r.str("contactId")) : Data.user(r.uid);
		List<string> path = r.str("scope") == "contact" ? ["introduction"] : ["settings", "unknownIntroduction"];
		var preference = (J.get(Data.body(row), path) as JsonObject)?.DeepClone() as JsonObject ?? new JsonObject();
		foreach (var key in new[] { "path", "transcript", "durationSeconds" }) {
			if (recording == null) preference.Remove(key);
			else preference[key] = recording[key]?.DeepClone();
		}
		if (recording != null) preference["mode"] = "custom";
		J.set(Data.body(row), path, preference);
		Data.touch(row);
	}

	/// What is said in a recording (16 kHz mono WAV), as the service transcribes an introduction: by the CMU PocketSphinx
	/// recogniser (`pocketsphinx_continuous`, Debian package pocketsphinx); empty where the tool is missing or hears nothing.
	static string transcript(Blob blob) {
		var file = Path.GetTempFileName();
		try {
			File.WriteAllBytes(file, blob.bytes);
			using var tool = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("pocketsphinx_continuous", ["-infile", file, "-logfn", "/dev/null"]) { RedirectStandardOutput = true });
			var text = tool.StandardOutput.ReadToEnd();
			tool.WaitForExit();
			return string.Join(" ", text.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries));
		} catch (System.ComponentModel.Win32Exception) {
			return "";
		} finally {
			File.Delete(file);
		}
	}

	/// The sentence a voice's preview clip speaks, by language; other languages hear the English one.
	static readonly Dictionary<string, string> sampleSentences = new() {
		["en"] = "Hi, I'm your assistant. This is how I sound.", ["de"] = "Hallo, ich bin dein Assistent. So klinge ich.",
		["fr"] = "Bonjour, je suis votre assistant. Voici ma voix.", ["es"] = "Hola, soy tu asistente. Así sueno.",
		["it"] = "Ciao, sono il tuo assistente. Ecco la mia voce.", ["pt"] = "Olá, sou o seu assistente. Esta é a minha voz.",
		["nl"] = "Hallo, ik ben je assistent. Zo klink ik.",
	};
	/// espeak-ng's English variants for the catalog's accents that have one (first match wins); others speak plain English.
	static readonly (string accent, string variant)[] englishAccents = [("American (East Coast)", "en-us-nyc"), ("American", "en-us"), ("Canadian", "en-us"), ("British", "en-gb")];

	/// The stock preview clip of a catalog voice, as the service keeps a recording of each voice per language:
	/// `default/<sex>-<accent>-<iso>.mp3` (the accent as the program writes it: "female British (Posh)" is
	/// female-British-Posh) or, for a live voice, `default/gpt-live-1/<liveVoice>-<iso>.wav`. Having no recordings, the
	/// stand-in speaks one the first time it is signed: espeak-ng (its female or male variant, the iso's language, for
	/// English the accent's variant), converted by ffmpeg for .mp3, kept among the blobs. Other paths, or a missing tool, stay missing.
	static void voiceSample(string path) {
		var match = Regex.Match(path, @"^default/(.+)-([a-z]{2,3})\.(mp3|wav)$");
		var voice = match.Success ? State.rows("voice").FirstOrDefault(row => row["user_id"] == null && clipName(row) == $"{match.Groups[1]}.{match.Groups[3]}") : null;
		if (voice == null) return;
		var iso = match.Groups[2].Value;
		var name = J.str(voice["name"]).Split(' ', 2);
		var language = sampleSentences.ContainsKey(iso) && iso != "en" ? iso : englishAccents.FirstOrDefault(pair => name[1].StartsWith(pair.accent)).variant ?? "en";
		var file = Path.GetTempFileName();
		try {
			using (var speak = System.Diagnostics.Process.Start("espeak-ng", ["-v", language + (name[0] == "male" ? "+m3" : "+f3"), "-w", file + ".wav", sampleSentences.GetValueOrDefault(iso, sampleSentences["en"])])) speak.WaitForExit();
			if (path.EndsWith(".mp3"))
				using (var convert = System.Diagnostics.Process.Start("ffmpeg", ["-v", "error", "-y", "-i", file + ".wav", file + ".mp3"])) convert.WaitForExit();
			State.blobs[path] = new Blob(File.ReadAllBytes(file + path[^4..]), path.EndsWith(".mp3") ? "audio/mpeg" : "audio/wav", null);
		} catch (Exception error) when (error is System.ComponentModel.Win32Exception or IOException) {
		} finally {
			foreach (var temp in new[] { file, file + ".wav", file + ".mp3" }) File.Delete(temp);
		}
	}

	/// A clone's preview clip, `<uid>/<provider_id>-<iso>.mp3` (VoiceLanguageController): its uploaded recording, which
	/// ffmpeg makes an MP3 the first time it is signed, in whatever language is asked (the clone speaks as recorded).
	static void cloneSample(string path) {
		var match = Regex.Match(path, @"^([^/]+)/([^/]+)-[a-z]{2,3}\.mp3$");
		var voice = match.Success ? Data.live("voice", match.Groups[1].Value).FirstOrDefault(row => J.str(row["provider_id"]) == match.Groups[2].Value) : null;
		if (voice == null || !State.blobs.TryGetValue(J.str(J.get(voice, ["body", "recording"])) ?? "", out var recording)) return;
		var file = Path.GetTempFileName();
		try {
			File.WriteAllBytes(file, recording.bytes);
			using (var convert = System.Diagnostics.Process.Start("ffmpeg", ["-v", "error", "-y", "-i", file, file + ".mp3"])) convert.WaitForExit();
			State.blobs[path] = new Blob(File.ReadAllBytes(file + ".mp3"), "audio/mpeg", recording.uid);
		} catch (Exception error) when (error is System.ComponentModel.Win32Exception or IOException) {
		} finally {
			foreach (var temp in new[] { file, file + ".mp3" }) File.Delete(temp);
		}
	}

	/// A catalog voice's clip, as the program names it: "gpt-live-1/coral.wav" for a live voice, else sex and accent
	/// (AssistantVoicePickerViewController.clipAccent), "female-British-Posh.mp3" for "female British (Posh)".
	static string clipName(JsonObject voice) => J.str(J.get(voice, ["body", "liveVoice"])) is { } live ? $"gpt-live-1/{live}.wav"
		: J.str(voice["name"]).Split(' ', 2) is [var sex, var accent]
			? $"{sex}-{Regex.Replace(Regex.Replace(Regex.Replace(accent, @" ?\(([^)]+)\)", "-$1"), @"\s+", ""), @"[^A-Za-z0-9\-]", "")}.mp3" : null;

	/// Seconds of audio: exact for WAV (byte rate from the header), else 0 (unknown).
	static double duration(Blob blob) {
		var b = blob.bytes;
		if (b.Length > 44 && b[0] == 'R' && b[1] == 'I' && b[2] == 'F' && b[3] == 'F' && BitConverter.ToInt32(b, 28) is > 0 and var byteRate)
			return Math.Round((b.Length - 44) / (double)byteRate, 2);
		return 0;
	}

	static string liveKitURL(Req r) => $"{(r.http.Request.IsHttps ? "wss" : "ws")}://{r.http.Request.Host}/livekit";

	/// voipCall: a call row in the history (in progress) and the room the program joins.
	static JsonNode voipCall(Req r) {
		var uid = r.uid;
		var callId = State.uuid();
		var sid = "CA" + State.sign(callId)[..32];
		var room = "room-" + callId;
		Data.upsert("conversation", uid, new JsonObject {
			["assistant_id"] = r.str("assistant_id"), ["providers_id"] = callId, ["status"] = "ongoing", ["direction"] = r.str("direction") ?? "outbound",
			["from_phone_no"] = r.str("from_number"), ["to_phone_no"] = r.str("to_number"), ["started_at"] = State.now(), ["title"] = "In-app call",
			["body"] = new JsonObject { ["provider"] = new JsonObject { ["callSid"] = sid, ["roomName"] = room }, ["kind"] = "voip", ["flags"] = new JsonObject { ["isVoip"] = true } },
		});
		return new JsonObject {
			["call_id"] = callId, ["twilio_call_sid"] = sid, ["room_name"] = room,
			["token"] = State.liveKitToken(uid, room), ["url"] = liveKitURL(r),
		};
	}

	/// manageCall (control: end_call, transfer, merge, join_call, ...), injectCallMessage and dialDigitsViaKeypad on the
	/// call named by call_id (the provider's id, or the row's own id for injectCallMessage), providers_id, room_name,
	/// twilio_call_sid or twilio_conference_sid; each is kept in the call's body.controls.
	static JsonNode control(Req r, string function) {
		var call = Data.live("conversation", r.uid).FirstOrDefault(row =>
			J.same(J.str(row["providers_id"]), r.str("call_id")) || J.same(J.str(row["id"]), r.str("call_id")) || J.same(J.str(row["providers_id"]), r.str("providers_id"))
			|| J.same(J.str(J.get(row, ["body", "provider", "roomName"])), r.str("room_name"))
			|| J.same(J.str(J.get(row, ["body", "provider", "callSid"])), r.str("twilio_call_sid"))
			|| J.same(J.str(J.get(row, ["body", "provider", "conferenceId"])), r.str("twilio_conference_sid"))) ?? throw new Fail(404, "call_not_found");
		if (J.str(call["status"]) is "ended") throw new Fail(409, "call_ended");
		var controls = J.get(call, ["body", "controls"]) as JsonArray ?? new JsonArray();
		var entry = (JsonObject)r.body.DeepClone();
		entry["function"] = function;
		entry["at"] = State.now();
		controls.Add(entry);
		Data.body(call)["controls"] = controls.DeepClone();
		if (function == "manageCall" && r.str("control") is "end_call" or "end") {
			call["status"] = "ended";
			call["ended_at"] = State.now();
		}
		// The assistant's mute and the user's place on the call are the call's own flags (body.flags.mute, joined).
		if (function == "manageCall" && r.str("control") is "mute_daltalia" or "unmute_daltalia") J.set(Data.body(call), ["flags", "mute"], r.str("control") == "mute_daltalia");
		if (function == "manageCall" && r.str("control") is "join_call" or "leave_call") J.set(Data.body(call), ["flags", "joined"], r.str("control") == "join_call");
		Data.touch(call);
		return new JsonObject();
	}
}
