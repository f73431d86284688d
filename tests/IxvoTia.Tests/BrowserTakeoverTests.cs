using System.Security.Cryptography;
using IxvoTia;
using Xunit;

namespace IxvoTia.Tests;

[Collection("Program")]
public class BrowserTakeoverTests(ProgramFixture program)
{
	const string phone = "+14155553301";

	[Fact]
	public async Task TakingOverNeedsTheAttestedEnclaveAndStoppingEndsTheTask()
	{
		await program.SignUp(phone, "Takeover Owner");
		var assistantId = Guid.NewGuid().ToString().ToUpperInvariant();
		var taskId = (string)(await program.Test("browserTask", new { phoneNumber = phone, assistantId = assistantId.ToLowerInvariant() }))!["taskId"];

		// The assistant hands it over in the chat: its message's card, whose browser_takeover action opens the takeover.
		var message = new Message((await ChatSession.ServerMessages(program, assistantId)).Single());
		var card = message.renderableCardContent;
		Assert.Equal(("browser", taskId, true), (card.kind, card.id, card.browserNeedsUser));
		Assert.Equal("browser_takeover|" + taskId, card.actions.Single().id);

		// What the card's action opens: the viewer's controller taking control of the agent's browser.
		var controller = new BrowserControlController(assistantId, card.id, card.browserNeedsUser);
		await controller.load();
		// Without an attested enclave key (VaultEnclaveService.isConfigured is false) nothing is sealed or sent: no control.
		Assert.False(controller.manual);
		Assert.Null(controller.frameId);

		Assert.Equal("OK", await controller.service.resumed());
		await controller.stopTask();
		Assert.Equal("BROWSER_STOPPED", await controller.service.resumed());
		Assert.Equal("BROWSER_STOPPED", (await controller.service.send(new() { ["action"] = "frame" }))!["code"]);
	}

	[Fact]
	public void ASealedBrowserReplyOpensOnlyForItsOwnRequest()
	{
		var key = RandomNumberGenerator.GetBytes(32);
		var context = BrowserControlSeal.context("uid-1", "ASSISTANT", "request-1", "task-1");
		var nonce = RandomNumberGenerator.GetBytes(12);
		var reply = new byte[2];
		var tag = new byte[16];
		using (var gcm = new AesGcm(key, 16)) gcm.Encrypt(nonce, "{}"u8, reply, tag, context);
		var box = nonce.Concat(reply).Concat(tag).ToArray();

		Assert.Equal("{}"u8.ToArray(), BrowserControlSeal.open(box, key, BrowserControlSeal.context("uid-1", "assistant", "REQUEST-1", "task-1")));
		Assert.ThrowsAny<CryptographicException>(() => BrowserControlSeal.open(box, key, BrowserControlSeal.context("uid-1", "assistant", "request-2", "task-1")));
	}
}
