using System.Text.Json.Nodes;
using Acheron;
using Xunit;

namespace IxvoTia.Tests;

/// <summary>The call jobs (jobs.md §2 C, J17–J27), each through the observers and controllers its screens use.</summary>
[Collection("Program")]
public class CallTests(ProgramFixture program)
{
	/// Signs up (phone sign-in, onboardUser) and loads the account's data as the boot does.
	async Task<string> signedUp(string phone)
	{
		var uid = await program.SignIn(phone);
		Assert.NotNull(await program.OnMain<string>(done => DaltaliaAPI.onboardUser(phone, "Call Tester", "en", id => done(id ?? ""), _ => done(null))));
		await program.OnMain<bool>(done => { Daltalia.deltaPoller.stop(); Observers.reset(); Observers.initialLoad(() => done(true)); });
		await program.RunAsync(() => { Daltalia.deltaPoller.start(); return Observers.appStore.loadEntitlements(); });
		return uid;
	}

	/// One poll of the program's sync loop, answered once the observers took the changes.
	Task sync() => program.OnMain<bool>(done => Daltalia.deltaPoller.poll(() => done(true)));

	static async Task until(Func<bool> condition, int seconds = 15)
	{
		for (var end = DateTime.UtcNow.AddSeconds(seconds); !condition(); await Task.Delay(100))
			if (DateTime.UtcNow > end) throw new TimeoutException("condition not met");
	}

	[Fact]
	public async Task InAppCallConnectsToTheRoomAndEnds()
	{
		await signedUp("+14155557001");
		ChatViewController chat = null;
		await program.RunAsync(() => { chat = new ChatViewController(); chat.controller.onAudioCallTapped(); });
		await until(() => Observers.voip.isActive);
		Assert.Equal(LiveKit.Status.connected, LiveKit.status);
		var sid = Observers.voip.activeCallSID;
		Assert.True(Observers.room.isPrimaryAudioConnected(sid));
		await sync();
		var call = Assert.Single(Observers.calls.activeCalls, c => c.raw.body.provider?.callSid == sid);
		Assert.True(call.raw.body.isInAppVoip);

		await program.RunAsync(() => Observers.voip.deactivate());
		await until(() => !Observers.voip.isActive && LiveKit.status == LiveKit.Status.disconnected);
		await sync();
		Assert.Equal("ended", Observers.calls.call(call.raw.id).raw.status);
		Assert.Empty(Observers.calls.activeCalls);
	}
}
