// STAND-IN (see Program.cs) for the ai service's browser side: `browser/task` (the remote browser task an agent hands
// to the user: status, stop, resumed; the sealed `control` actions need the attested enclave, which this stand-in
// does not have, so they answer 503) and the WebSocket `/browser/desktop-tunnel` through which the service browses
// from the user's computer (binary frames: 4-byte big-endian stream id, a type byte, the payload). Tests play the
// agent: `test/browserTask {phoneNumber, assistantId}` starts a task and hands it over in the chat; `test/relay
// {phoneNumber, target}` asks the user's connected computer to open a stream to target, and `test/relayFrames
// {phoneNumber}` lists what came back.
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;

namespace StandIn;

public static class Browser {
	static readonly Dictionary<string, JsonObject> tasks = new();
	static readonly Dictionary<string, (WebSocket socket, List<JsonObject> frames)> tunnels = new();
	static uint nextStream = 1;

	static string uidOf(Req r) => r.str("uid") ?? State.accounts.Values.FirstOrDefault(a => a.phoneNumber == r.str("phoneNumber"))?.uid ?? throw new Fail(404, "no_account");

	public static JsonNode task(Req r) {
		var task = tasks.GetValueOrDefault(r.str("taskId") ?? "");
		if (task == null || J.str(task["uid"]) != r.uid || !J.same(J.str(task["assistantId"]), r.str("assistantId"))) throw new Fail(404, "task_not_found");
		if (J.str(task["state"]) == "stopped") throw new Fail(410, "browser_stopped");
		switch (r.str("action")) {
			case "status": return new JsonObject { ["state"] = J.str(task["state"]) };
			case "stop": task["state"] = "stopped"; return new JsonObject();
			case "resumed": task["state"] = "agent"; return new JsonObject { ["code"] = "OK" };
			default: throw new Fail(503, "enclave_unavailable");
		}
	}

	public static JsonNode test(Req r, string path) {
		var uid = uidOf(r);
		switch (path) {
			case "browserTask": {
				var id = State.uuid();
				tasks[id] = new JsonObject { ["uid"] = uid, ["assistantId"] = r.str("assistantId"), ["state"] = "user" };
				// The agent hands it over in the chat: the assistant's message with the task's card, whose action opens the
				// takeover (browser_takeover|<card>).
				Data.upsert("message", uid, new JsonObject {
					["assistant_id"] = r.str("assistantId"), ["role"] = "assistant", ["status"] = "completed", ["message"] = "I need you to take over the browser.",
					["body"] = new JsonObject { ["card"] = new JsonObject {
						["id"] = id, ["kind"] = "browser", ["title"] = "Browser task", ["subtitle"] = "Paused",
						["actions"] = new JsonArray(new JsonObject { ["id"] = "browser_takeover|" + id, ["label"] = "Take over", ["responseText"] = "Take over the browser" }),
					} },
				});
				return new JsonObject { ["taskId"] = id };
			}
			case "relay": {
				if (!tunnels.TryGetValue(uid, out var tunnel)) throw new Fail(409, "computer_off");
				var id = nextStream++;
				var frame = new byte[5 + Encoding.UTF8.GetByteCount(r.str("target") ?? "")];
				System.Buffers.Binary.BinaryPrimitives.WriteUInt32BigEndian(frame, id);
				frame[4] = 1; // open
				Encoding.UTF8.GetBytes(r.str("target") ?? "", frame.AsSpan(5));
				tunnel.socket.SendAsync(frame, WebSocketMessageType.Binary, true, CancellationToken.None).Wait();
				return new JsonObject { ["stream"] = id };
			}
			case "relayFrames":
				return tunnels.TryGetValue(uid, out var open) ? J.list(open.frames) : new JsonArray();
		}
		throw new Fail(404, "unknown test/" + path);
	}

	/// The computer's end of the tunnel: told it is connected, then sent whatever tests ask for; its answers are kept.
	public static async Task tunnel(HttpContext http) {
		var auth = http.Request.Headers.Authorization.ToString();
		string uid;
		lock (State.gate) uid = State.uidFor(auth.StartsWith("Bearer ") ? auth[7..] : null);
		if (!http.WebSockets.IsWebSocketRequest || uid == null) { http.Response.StatusCode = uid == null ? 401 : 400; return; }
		using var socket = await http.WebSockets.AcceptWebSocketAsync();
		var frames = new List<JsonObject>();
		lock (State.gate) tunnels[uid] = (socket, frames);
		await socket.SendAsync(Encoding.UTF8.GetBytes("{\"status\":\"connected\"}"), WebSocketMessageType.Text, true, CancellationToken.None);
		var buffer = new byte[70000];
		try {
			while (socket.State == WebSocketState.Open) {
				var result = await socket.ReceiveAsync(buffer, CancellationToken.None);
				if (result.MessageType == WebSocketMessageType.Close || result.Count < 5) break;
				lock (State.gate) frames.Add(new JsonObject {
					["stream"] = System.Buffers.Binary.BinaryPrimitives.ReadUInt32BigEndian(buffer), ["type"] = buffer[4],
					["payload"] = Encoding.UTF8.GetString(buffer, 5, result.Count - 5),
				});
			}
		} catch (WebSocketException) { }
		lock (State.gate) if (tunnels.GetValueOrDefault(uid).socket == socket) tunnels.Remove(uid);
	}
}
