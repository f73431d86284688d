using System.Reflection;
using System.Text.Json.Nodes;
using IxvoTia;
using Xunit;

namespace IxvoTia.Tests;

[Collection("Program")]
public class RelayTests(ProgramFixture program)
{
	const string phone = "+14155553201";

	/// <summary>
	/// Goes through JSON text to turn the first user row's body into a JsonObject.
	/// </summary>
	static async Task<JsonObject> permissions() =>
		(JsonObject)JsonNode.Parse(Acheron.JSON.stringify(((Dictionary<string, object>)(await Accounts.All("user"))[0])["body"], false))!["permissions"];

	[Fact]
	public async Task BrowserPermissionAndThisDeviceReachTheServerAndTheRelayTunnelAnswersOnlyPublicTargets()
	{
		await program.SignUp(phone, "Relay Owner");
		// The Browser permissions screen's choice, sent with this device's report.
		await program.RunAsync(() => DaltaliaAPI.syncPermissions(new() { [BrowserPermissionStep.signIn.rawValue] = BrowserPermissionMode.ask.rawValue }));
		JsonObject stored = null;
		// Up to 50 polls 100 ms apart (about 5 s), until this device appears under devices.
		for (var i = 0; i < 50 && stored?["devices"]?[DaltaliaAPI.deviceId] == null; i++, await Task.Delay(100)) stored = await permissions();
		Assert.Equal("ask", (string)stored[BrowserPermissionStep.signIn.rawValue]);
		Assert.Equal("linux", (string)stored["devices"]![DaltaliaAPI.deviceId]!["platform"]);

		// "Browse from this computer" stays off while the enclave is not configured (VaultEnclaveService.isConfigured).
		var relay = DesktopBrowsingRelay.shared;
		await program.RunAsync(() => { Observers.userDefaults.browseFromThisMacEnabled = true; relay.refresh(); });
		Assert.False(relay.isActive);

		// The deepest part that runs here: the relay's own session loop against the stand-in's tunnel on loopback.
		typeof(DesktopBrowsingRelay).GetMethod("start", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(relay, null);
		try {
			// Up to 100 polls 100 ms apart (about 10 s) for the tunnel to connect.
			for (var i = 0; i < 100 && relay.state != DesktopBrowsingRelay.State.connected; i++) await Task.Delay(100);
			Assert.Equal(DesktopBrowsingRelay.State.connected, relay.state);
			// Each POST asks the tunnel to open one target. All three answers are expected as
			// frame type 5 with payload INVALID_TARGET.
			foreach (var target in new[] { "127.0.0.1:443", "example.com:80", "localhost:443" })
				await program.Test("relay", new { phoneNumber = phone, target });
			JsonArray frames = null;
			for (var i = 0; i < 50 && (frames?.Count ?? 0) < 3; i++, await Task.Delay(100)) frames = (JsonArray)await program.Test("relayFrames", new { phoneNumber = phone });
			Assert.All(frames, frame => Assert.Equal((5, "INVALID_TARGET"), ((int)frame!["type"], (string)frame["payload"]))); // openFail
		} finally {
			// Stopped even when an assertion fails, so later tests in the shared process find the
			// relay off.
			relay.stop();
		}
		Assert.Equal(DesktopBrowsingRelay.State.off, relay.state);
	}
}
