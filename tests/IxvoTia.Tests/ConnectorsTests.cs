using System.Reflection;
using IxvoTia;
using Xunit;

namespace IxvoTia.Tests;

[Collection("Program")]
public class ConnectorsTests(ProgramFixture program)
{
	static readonly HttpClient browser = new(new HttpClientHandler { AllowAutoRedirect = false });

	Task<ConnectorStartResult> connect(ConnectorProvider provider) =>
		program.OnMain<ConnectorStartResult>(done => ConnectorAPI.connect(provider, done, reason => throw new Exception(reason)));

	/// <summary>The provider's consent page in the system browser: it approves and redirects to the program's scheme.</summary>
	async Task<Uri> consent(ConnectorStartResult start)
	{
		var bootstrap = await program.OnMain<Dictionary<string, object>>(done => ConnectorAPI.authorizationBootstrap(start.authorization, done, reason => throw new Exception(reason)));
		using var page = await browser.GetAsync((string)bootstrap["authorizationUrl"]);
		return page.Headers.Location;
	}

	[Fact]
	public async Task OAuthApiKeyAndMcpConnectorsLinkAndTakeTheirPermissions()
	{
		await program.SignUp("+14155553101", "Connector Owner");
		var catalog = await program.OnMain<List<ConnectorCatalogItem>>(done => ConnectorAPI.catalog(done, reason => throw new Exception(reason)));
		Assert.Contains(catalog, item => item.provider == ConnectorProvider.github && !item.isConnected);
		// WhatsApp links by code from anywhere, so Settings > Connectors lists it.
		Assert.True(catalog.Single(item => item.provider == ConnectorProvider.whatsapp).linksAnywhere);

		// OAuth: the browser returns on mitra://connectors, read as the program's callback and completed with the nonce.
		var github = await connect(ConnectorProvider.github);
		var callback = await consent(github);
		Assert.Equal("mitra", callback.Scheme);
		var pending = Assert.IsType<ConnectorOAuthCallback.PendingCompletion>(ConnectorOAuthCallback.fromURL(callback, ConnectorProvider.github, github.authorization.connectionId));
		var linked = await program.OnMain<ConnectorConnection>(done => ConnectorAPI.completeOAuth(github.authorization, pending.completionNonce, done, reason => throw new Exception(reason)));
		Assert.Equal(ConnectorStatus.connected, linked.status);
		var set = await program.OnMain<ConnectorConnection>(done => ConnectorAPI.updatePermissions(linked.id, ConnectorPermission.ask, ConnectorPermission.never, done, reason => throw new Exception(reason)));
		Assert.Equal((ConnectorPermission.ask, ConnectorPermission.never), (set.toolReads, set.toolWrites));

		// API key: the key goes to the authorization's start path.
		var granola = await connect(ConnectorProvider.granola);
		var keyed = await program.OnMain<ConnectorConnection>(done => ConnectorAPI.submitAPIKey(granola.authorization, "grn_live_abcd1234", ConnectorGranolaKeyScope.personal, done, reason => throw new Exception(reason)));
		Assert.Equal(ConnectorStatus.connected, keyed.status);

		// MCP: a custom server added by its address on the Add MCP screen. The service's probe can't reach it (no such
		// host), so the screen offers Continue anyway to the manual setup, where it is added with its key.
		var saved = new TaskCompletionSource<ConnectorCatalogItem>(TaskCreationOptions.RunContinuationsAsynchronously);
		var screen = await ChatSession.Main(program, () => new AddMcpViewController { onSaved = saved.SetResult });
		void type(int section, string text) => ((VaultFieldCell)screen.cell(screen.tableView, new Acheron.IndexPath(section, 0))).onChanged(text);
		await program.RunAsync(() => {
			_ = screen.view;
			type(0, "Team tools");
			type(1, "https://mcp.team.example/mcp");
			screen.navigationItem.rightBarButtonItem.action();
		});
		await program.Until(() => screen.probe != null);
		Assert.Equal([McpCheckStatus.warning, McpCheckStatus.skipped, McpCheckStatus.skipped], screen.probe.steps.Select(step => step.status));
		Assert.NotNull(screen.probe.problem);
		await program.RunAsync(() => {
			Assert.Equal(Acheron.StringAcheron.localized("Continue anyway"), screen.navigationItem.rightBarButtonItem.title);
			screen.navigationItem.rightBarButtonItem.action();
			type(3, "mcp-key-1");
			screen.navigationItem.rightBarButtonItem.action();
		});
		var mcp = await saved.Task.WaitAsync(TimeSpan.FromSeconds(30));
		Assert.True(mcp.isCustomMcp && mcp.isConnected);

		// Telegram (a paid plan's): a wrong login code is refused with its message; the one Telegram texted links.
		await program.Test("billing", new { phoneNumber = "+14155553101", provider = "apple", tier = "pro" });
		await program.OnMain<TelegramLinkStatus>(done => ConnectorAPI.linkTelegram("+14155553199", done, reason => throw new Exception(reason)));
		var refused = await program.OnMain<string>(done => ConnectorAPI.telegramCode("0000", _ => done(null), reason => done(ConnectorErrorCopy.message(reason))));
		Assert.Equal(Acheron.StringAcheron.localized("That code isn’t right. Check it and try again."), refused);
		var texted = (string)(await program.Test("verificationCodes"))["verificationCodes"].AsArray().Last(code => (string)code["phoneNumber"] == "+14155553199")["code"];
		Assert.True((await program.OnMain<TelegramLinkStatus>(done => ConnectorAPI.telegramCode(texted, done, reason => throw new Exception(reason)))).isLinked);

		catalog = await program.OnMain<List<ConnectorCatalogItem>>(done => ConnectorAPI.catalog(done, reason => throw new Exception(reason)));
		Assert.Contains(catalog, item => item.isCustomMcp && item.isConnected && item.serverUrl == "https://mcp.team.example/mcp");
		Assert.True(catalog.Single(item => item.provider == ConnectorProvider.github).isConnected);
		Assert.True(catalog.Single(item => item.provider == ConnectorProvider.granola).isConnected);
		Assert.Equal(ConnectorPermission.never, catalog.Single(item => item.provider == ConnectorProvider.github).connection.toolWrites);
	}

	[Fact]
	public async Task EditingTheMcpAddressWhileItIsCheckedBringsSaveBack()
	{
		await program.SignUp("+14155553103", "Hasty Connector");
		// A server slow to answer: the check runs until the connection is dropped.
		var slow = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
		slow.Start();
		var address = $"https://127.0.0.1:{((System.Net.IPEndPoint)slow.LocalEndpoint).Port}/mcp";
		var screen = await ChatSession.Main(program, () => new AddMcpViewController());
		// Typed into the row's own text field, as a user types.
		void type(int section, string text) =>
			((Acheron.TextField)typeof(VaultFieldCell).GetField("field", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(screen.cell(screen.tableView, new Acheron.IndexPath(section, 0)))!).text = text;
		await program.RunAsync(() => {
			_ = screen.view;
			type(0, "Team tools");
			type(1, address);
		});
		await program.Until(() => screen.draftUrl == address);
		await program.RunAsync(() => screen.navigationItem.rightBarButtonItem.action());
		using (await slow.AcceptTcpClientAsync().WaitAsync(TimeSpan.FromSeconds(30))) {
			await program.RunAsync(() => {
				Assert.Null(screen.navigationItem.rightBarButtonItem);
				type(1, address + "/v2");
			});
			await program.Until(() => screen.draftUrl == address + "/v2");
		}
		slow.Stop();
		// The check's answer is for the old address: it is not shown, and Save comes back.
		await program.Until(() => screen.navigationItem.rightBarButtonItem != null);
		await program.RunAsync(() => {
			Assert.Null(screen.probe);
			Assert.Equal(Acheron.StringAcheron.localized("Save"), screen.navigationItem.rightBarButtonItem.title);
			Assert.True(screen.navigationItem.rightBarButtonItem.isEnabled);
		});
	}

	[Fact]
	public async Task OAuthCallbacksForAnotherConnectionOrAReusedNonceAndPlainHttpStartsAreRefused()
	{
		await program.SignUp("+14155553102", "Careful Connector");
		var slack = await connect(ConnectorProvider.slack);
		// The sign-in page opens only on an https start link of the account service; this stand-in runs plain http.
		var refused = await program.OnMain<Exception>(done => new ConnectorAuthorizationController().start(slack, new Acheron.AEViewController(), completion: (_, error) => done(error)));
		Assert.Equal(ConnectorAuthorizationController.AuthorizationError.Code.invalidStartURL, ((ConnectorAuthorizationController.AuthorizationError)refused).code);

		var callback = await consent(slack);
		Assert.Null(ConnectorOAuthCallback.fromURL(callback, ConnectorProvider.slack, (await connect(ConnectorProvider.slack)).authorization.connectionId));
		Assert.Null(ConnectorOAuthCallback.fromURL(new Uri(callback.ToString().Replace("mitra://", "daltalia://")), ConnectorProvider.slack, slack.authorization.connectionId));
		var nonce = ((ConnectorOAuthCallback.PendingCompletion)ConnectorOAuthCallback.fromURL(callback, ConnectorProvider.slack, slack.authorization.connectionId)).completionNonce;

		Task<string> complete(string withNonce) => program.OnMain<string>(done => ConnectorAPI.completeOAuth(slack.authorization, withNonce, c => done(c.status.ToString()), reason => done("failed: " + reason)));
		Assert.StartsWith("failed", await complete(new string('x', 43)));
		Assert.Equal("connected", await complete(nonce));
		Assert.StartsWith("failed", await complete(nonce));
	}
}
