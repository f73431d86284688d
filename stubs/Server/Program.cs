// STAND-IN for the IxvoTia program's own backend, which cannot be had here: the accounts service (device/* data
// rows, syncData, the account functions, connectors, /billing/*), the ai service (message and the other ai
// calls), the calls service (voipCall, media/sign, ...), and the server side of Firebase (phone/Apple sign-in and
// ID tokens, the Firestore users/{uid} documents, Storage blobs) that stubs/Firebase/Firebase.cs talks to.
// All state is in memory. One Kestrel on 127.0.0.1 listens on three ports; every port serves every path, so the
// program's three base URLs (-newDataAccountURL, -newDataAIURL, -newDataCallsURL) can point at their own port.
// Billing answers unpaid (no tier, free trial available); only a test's own call to /test/billing changes that.
// Usage: dotnet run --project stubs/Server -- [--accounts 18130] [--ai 18131] [--calls 18132]
//        [--cert cert.pem --key key.pem] [--min-version 0.0.0]
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json.Nodes;
using StandIn;

int port(string name, int fallback) => Array.IndexOf(args, "--" + name) is var i and >= 0 && i + 1 < args.Length ? int.Parse(args[i + 1]) : fallback;
string arg(string name) => Array.IndexOf(args, "--" + name) is var i and >= 0 && i + 1 < args.Length ? args[i + 1] : null;

State.minimumVersion = arg("min-version") ?? "0";
var cert = arg("cert") is { } certPath ? X509Certificate2.CreateFromPemFile(certPath, arg("key")) : null;
var builder = WebApplication.CreateSlimBuilder();
builder.Logging.SetMinimumLevel(LogLevel.Warning);
builder.WebHost.ConfigureKestrel(kestrel => {
	foreach (var p in new[] { port("accounts", 18130), port("ai", 18131), port("calls", 18132) })
		kestrel.Listen(IPAddress.Loopback, p, listen => { if (cert != null) listen.UseHttps(cert); });
});
var app = builder.Build();
app.MapPost("/firebase/storage/upload", (Delegate)Storage.upload);
app.MapGet("/firebase/storage/o", Storage.download);
app.MapPost("/connectors/mcp/probe", (Delegate)Connectors.probe);
app.UseWebSockets();
app.Map("/browser/desktop-tunnel", Browser.tunnel);
app.Map("/{**path}", Api.handle);
Console.WriteLine($"IxvoTia stand-in server on {(cert != null ? "https" : "http")}://127.0.0.1 ports {port("accounts", 18130)} (accounts), {port("ai", 18131)} (ai), {port("calls", 18132)} (calls)");
app.Run();

namespace StandIn {
	/// An error answer: `{"error": code}` with the status; a 302 carries the location as its code.
	public sealed class Fail(int status, string code) : Exception(code) {
		public readonly int status = status;
		public readonly string code = code;
	}

	/// An HTML page as the answer (the stand-in's Apple sign-in page).
	public sealed class Page(string html) : Exception(html) {
		public readonly string html = html;
	}

	public sealed class Req(HttpContext http, JsonObject body, string token) {
		public readonly HttpContext http = http;
		public readonly JsonObject body = body;
		public string uid => State.uidFor(token) ?? throw new Fail(401, "unauthenticated");
		public string optionalUid => State.uidFor(token);
		public string baseURL => $"{http.Request.Scheme}://{http.Request.Host}";
		public string str(string key) => J.str(body[key]);
		public JsonNode copy(string key) => body[key]?.DeepClone();
	}

	public static class Api {
		static readonly System.Text.Json.JsonSerializerOptions jsonOptions = new() { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

		public static async Task handle(HttpContext http, string path) {
			JsonObject body = new();
			if (http.Request.HasFormContentType)
				foreach (var (key, value) in await http.Request.ReadFormAsync()) body[key] = value.ToString();
			else if (http.Request.ContentLength is > 0 || http.Request.Headers.TransferEncoding.Count > 0) {
				var text = await new StreamReader(http.Request.Body, Encoding.UTF8).ReadToEndAsync();
				try {
					if (text.Trim().Length > 0) body = JsonNode.Parse(text) as JsonObject ?? new JsonObject();
				} catch (System.Text.Json.JsonException) {
					http.Response.StatusCode = 400;
					await http.Response.WriteAsJsonAsync(new { error = "invalid_json" });
					return;
				}
			}
			// GET carries its params in the query string (Acheron.Wrapper).
			foreach (var (key, value) in http.Request.Query) body[key] = value.ToString();
			var auth = http.Request.Headers.Authorization.ToString();
			var request = new Req(http, body, auth.StartsWith("Bearer ") ? auth[7..] : null);
			int status = 200;
			JsonNode answer;
			try {
				lock (State.gate) answer = route(request, (path ?? "").Trim('/')) ?? new JsonObject();
			} catch (Page page) {
				http.Response.ContentType = "text/html; charset=utf-8";
				await http.Response.WriteAsync(page.html);
				return;
			} catch (Fail fail) {
				status = fail.status;
				answer = new JsonObject { ["error"] = fail.code };
				if (status == 302) { http.Response.Redirect(fail.code); return; }
			} catch (Exception error) when (error is InvalidCastException or FormatException or ArgumentException or KeyNotFoundException or InvalidOperationException) {
				// A request of the wrong shape (a string where an object belongs, a missing key, ...).
				status = 400;
				answer = new JsonObject { ["error"] = "bad_request: " + error.Message };
			}
			http.Response.StatusCode = status;
			http.Response.ContentType = "application/json";
			await http.Response.WriteAsync(answer.ToJsonString(jsonOptions));
		}

		static JsonNode route(Req r, string path) {
			if (path.StartsWith("device/") && path != "device/events") {
				var parts = path.Split('/');
				if (parts.Length != 3) throw new Fail(404, "unknown path " + path);
				return Data.op(r, parts[1], parts[2]);
			}
			if (path.StartsWith("firebase/")) return Firebase.route(r, path["firebase/".Length..]);
			if (path.StartsWith("billing/")) return Billing.route(r, path["billing/".Length..]);
			if (path.StartsWith("connectors/telegram/") || path.StartsWith("connectors/whatsapp/")) return Links.route(r, path);
			if (path == "connectors" || path.StartsWith("connectors/")) return Connectors.route(r, path);
			if (path is "test/browserTask" or "test/relay" or "test/relayFrames") return Browser.test(r, path["test/".Length..]);
			if (path.StartsWith("test/")) return Tests.route(r, path["test/".Length..]);
			if (path == "browser/task") return Browser.task(r);
			return Functions.route(r, path);
		}
	}

	/// Storage blobs: upload with the signed-in user's token into that user's folder; download with the signed token
	/// that downloadURL and media/sign hand out.
	public static class Storage {
		public static async Task<IResult> upload(HttpContext http) {
			var auth = http.Request.Headers.Authorization.ToString();
			var path = http.Request.Query["path"].ToString();
			using var buffer = new MemoryStream();
			await http.Request.Body.CopyToAsync(buffer);
			lock (State.gate) {
				var uid = State.uidFor(auth.StartsWith("Bearer ") ? auth[7..] : null);
				if (uid == null) return Results.Json(new { error = "unauthenticated" }, statusCode: 401);
				if (!path.StartsWith(uid + "/") || path.Contains("..")) return Results.Json(new { error = "permission_denied" }, statusCode: 403);
				var contentType = http.Request.ContentType ?? "application/octet-stream";
				State.blobs[path] = new Blob(buffer.ToArray(), contentType, uid);
				return Results.Json(new { path, size = buffer.Length, contentType });
			}
		}

		public static IResult download(string path, string token) {
			lock (State.gate) {
				if (path == null || token != State.sign(path) || !State.blobs.TryGetValue(path, out var blob))
					return Results.Json(new { error = "not_found" }, statusCode: 404);
				return Results.Bytes(blob.bytes, blob.contentType, enableRangeProcessing: true);
			}
		}

		public static string url(Req r, string path) =>
			$"{r.baseURL}/firebase/storage/o?path={Uri.EscapeDataString(path)}&token={State.sign(path)}";
	}
}
