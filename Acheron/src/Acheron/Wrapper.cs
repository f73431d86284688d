/*
 * Sends HTTP requests against one base URL. url joins base and path, adding an escaped query
 * string for GET only, and buildRequest turns that into a message with a JSON body for POST and
 * subclass-supplied headers. data sends it through the overridable client under a per-call
 * deadline and throws HTTPError on non-success statuses. request chains these steps, parses the
 * body into a dictionary and reports to one of two callbacks on the main queue.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Acheron;

public class Wrapper {
	public readonly string baseURL;

	public Wrapper(string baseURL) {
		this.baseURL = baseURL;
	}

	//	Amortize connection pools / DNS / TLS sessions across requests
	public static readonly HttpClient sharedClient = new(new SocketsHttpHandler {
		ConnectTimeout = TimeSpan.FromSeconds(15),
	}) {
		//	Timeouts are enforced per-request via CancellationTokenSource in `data` so a single request isn't killed if it just needed one more second.
		Timeout = System.Threading.Timeout.InfiniteTimeSpan,
	};

	//	Overridable for tests or alternate configurations (proxy, client cert, etc.)
	public virtual HttpClient client => sharedClient;

	public virtual void headers(HttpRequestMessage request) { }

	public Uri? url(string path, Method method, IReadOnlyDictionary<string, object>? @params) {
		string trimmedBase = baseURL.Trim('/');
		string trimmedPath = path.Trim('/');
		if (!Uri.TryCreate(trimmedPath.Length == 0 ? trimmedBase : trimmedBase + "/" + trimmedPath, UriKind.Absolute, out Uri? url))
			return null;
		// POST parameters go into the JSON body instead of the query.
		if (method != Method.get || @params is null || @params.Count == 0)
			return url;
		string query = string.Join("&", @params.Select(param =>
			Uri.EscapeDataString(param.Key) + "=" + Uri.EscapeDataString(param.Value == null ? "" : StringAcheron.description(param.Value))));
		// url.Query keeps its leading '?', so a length above 1 means an existing query that is
		// kept and joined to the new pairs with '&'.
		return new UriBuilder(url) { Query = url.Query.Length > 1 ? url.Query.Substring(1) + "&" + query : query }.Uri;
	}

	//	Construct the outgoing request (URL, method, headers, body).
	public HttpRequestMessage? buildRequest(string path, Method method, IReadOnlyDictionary<string, object>? @params) {
		Uri? requestURL = url(path, method, @params);
		if (requestURL is null)
			return null;
		var request = new HttpRequestMessage(method == Method.post ? HttpMethod.Post : HttpMethod.Get, requestURL);
		if (method == Method.post)
			request.Content = new StringContent(@params?.toJSON() ?? "{}", Encoding.UTF8, "application/json");
		headers(request);
		return request;
	}

	//	Returns the raw response body. Throws HTTPError on a non-2xx status.
	public async Task<byte[]> data(HttpRequestMessage request, double timeout = 15) {
		// One deadline covers both the send and the body read; when it elapses the pending await
		// is cancelled and throws.
		using var deadline = new CancellationTokenSource(TimeSpan.FromSeconds(timeout));
		using HttpResponseMessage response = await client.SendAsync(request, deadline.Token).ConfigureAwait(false);
		byte[] data = await response.Content.ReadAsByteArrayAsync(deadline.Token).ConfigureAwait(false);
		if (response.IsSuccessStatusCode)
			return data;
		string body = Encoding.UTF8.GetString(data);
		// The body is cut to 4096 characters here, and HTTPError's message cuts it further to 200.
		throw new HTTPError((int)response.StatusCode, body.Substring(0, Math.Min(4096, body.Length)));
	}

	//	Completion handlers fire on the main thread.
	public void request(string path, Method method, IReadOnlyDictionary<string, object>? @params, Action<Dictionary<string, object>> success, Action<string> failure) {
		var request = this.buildRequest(path, method, @params);
		if (request is null) {
			// This failure runs at once on the caller's thread, unlike the main-queue callbacks
			// below.
			failure("invalid url");
			return;
		}
		send();

		// Every exception, including timeouts, HTTPError and parse errors, is caught here and
		// passed to failure as its message.
		async void send() {
			try {
				byte[] results = await this.data(request).ConfigureAwait(false);
				var attributes = StringAcheron.toAttributes(Encoding.UTF8.GetString(results));
				DispatchQueue.main.async(() => { success.Invoke(attributes); });
			} catch (Exception e) {
				DispatchQueue.main.async(() => { failure.Invoke(e.Message); });
			}
		}
	}

	public class HTTPError : IOException {
		public readonly int statusCode;
		public readonly string body;
		public HTTPError(int statusCode, string body) : base($"HTTP {statusCode}: {body.Substring(0, Math.Min(200, body.Length))}") {
			this.statusCode = statusCode;
			this.body = body;
		}
	}

	public enum Method { get, post }
}
