/*
 * Sends HTTP requests through the base Wrapper and, when auth is required, adds a bearer token
 * from Firebase.idToken. Exceptions that are not Failure are rethrown as Failure with a readable
 * message. requestData runs data without being awaited, may send it a second time, and posts its
 * outcome to DispatchQueue.main. requestJSON builds on requestData and decodes the bytes as UTF-8
 * JSON.
 */
using Acheron;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace IxvoTia;

/// <summary>
/// Firebase wrapper that authenticates requests with the signed-in user's ID token.
/// </summary>
public class FirebaseWrapper: Wrapper
{
	public FirebaseWrapper(string baseURL)
		: base(baseURL)
	{
	}

	private static string errorMessage(Exception error)
	{
		// Errors that are not HTTP errors keep their own message.
		if (error is not Wrapper.HTTPError httpError)
		{
			return error.Message;
		}

		// Only a body starting with '{' is read for an "error" attribute; otherwise the value is
		// null.
		string error_ =
			httpError.body.TrimStart().StartsWith('{')
				? AttributesAcheron.@string(StringAcheron.toAttributes(httpError.body), "error")
				: null;
		// With no usable error attribute, status 500 and body "oops" give "HTTP 500: oops".
		return string.IsNullOrEmpty(error_)
			? $"HTTP {httpError.statusCode}: {httpError.body}"
			: error_;
	}

	public async Task<byte[]> data(
		string path,
		Wrapper.Method method = Wrapper.Method.get,
		IReadOnlyDictionary<string, object>? @params = null,
		bool requiresAuth = true,
		double? timeout = null)
	{
		HttpRequestMessage? request = this.buildRequest(path, method, @params);
		if (request == null)
		{
			throw new Failure("Invalid request URL.");
		}

		if (requiresAuth)
		{
			string token = await Firebase.idToken().ConfigureAwait(false)
				?? throw new Failure("Missing Firebase user token.");
			request.Headers.Authorization =
				new AuthenticationHeaderValue("Bearer", token);
		}

		try
		{
			// A null timeout falls back to 15 seconds.
			return await base.data(request, timeout ?? 15.0).ConfigureAwait(false);
		}
		catch (Exception error) when (error is not Failure)
		{
			// Failure is excluded by the filter, so its message is not wrapped a second time.
			throw new Failure(errorMessage(error));
		}
	}

	public void requestData(
		string path,
		Wrapper.Method method = Wrapper.Method.get,
		IReadOnlyDictionary<string, object>? @params = null,
		bool requiresAuth = true,
		double? timeout = null,
		Action<byte[]>? success = null,
		Action<string>? failure = null,
		bool retry = false)
	{
		// Because run is async void, every exception must be caught inside it; the outer catch
		// does this.
		async void run()
		{
			try
			{
				byte[] bytes;
				try
				{
					bytes = await this
						.data(path, method, @params, requiresAuth, timeout)
						.ConfigureAwait(false);
				}
				// A request marked retry is sent once more before its failure is reported.
				catch (Exception) when (retry)
				{
					// If this second attempt also fails, its error goes to the outer catch.
					bytes = await this.data(path, method, @params, requiresAuth, timeout).ConfigureAwait(false);
				}
				DispatchQueue.main.@async(() => success?.Invoke(bytes));
			}
			catch (Exception error)
			{
				DispatchQueue.main.@async(() => failure?.Invoke(error.Message));
			}
		}

		run();
	}

	public void requestJSON(
		string path,
		Wrapper.Method method = Wrapper.Method.get,
		IReadOnlyDictionary<string, object>? @params = null,
		bool requiresAuth = true,
		double? timeout = null,
		Action<Dictionary<string, object>>? success = null,
		Action<string>? failure = null,
		bool retry = false)
	{
		this.requestData(
			path,
			method,
			@params: @params,
			requiresAuth: requiresAuth,
			timeout: timeout,
			retry: retry,
			success: bytes =>
			{
				// An empty body gives an empty dictionary without parsing.
				if (bytes.Length == 0)
				{
					success?.Invoke(new Dictionary<string, object>());
					return;
				}

				// A parse result that is not a Dictionary<string, object> is reported as invalid
				// JSON.
				Dictionary<string, object>? object_ =
					JSON.parse(System.Text.Encoding.UTF8.GetString(bytes))
						as Dictionary<string, object>;
				if (object_ == null)
				{
					failure?.Invoke("Invalid JSON response.");
				}
				else
				{
					success?.Invoke(object_);
				}
			},
			failure: failure);
	}

	private class Failure: Exception
	{
		public Failure(string message)
			: base(message) {}
	}
}
