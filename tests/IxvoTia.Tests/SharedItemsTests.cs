using Acheron;
using SkiaSharp;
using Xunit;

namespace IxvoTia.Tests;

[Collection("Program")]
public class SharedItemsTests(ProgramFixture program)
{
	[Fact]
	public async Task AssistantDetailListsTheSharedPhotosFilesAndLinks()
	{
		var dashboard = await ChatSession.Boot(program, "+14155552008");
		var assistant = await ChatSession.NewAssistant(program, "Gallery");
		var chat = dashboard.chatViewController!;
		var folder = Directory.CreateTempSubdirectory("shared").FullName;
		// A 4×4 PNG, enough for the upload to be listed as a photo.
		using (var bitmap = new SKBitmap(4, 4)) {
			bitmap.Erase(SKColors.Teal);
			await File.WriteAllBytesAsync($"{folder}/beach.png", bitmap.Encode(SKEncodedImageFormat.Png, 100).ToArray());
		}
		await File.WriteAllTextAsync($"{folder}/itinerary.txt", "Day 1: beach");

		await program.RunAsync(() => chat.controller.attach([new Uri($"{folder}/beach.png"), new Uri($"{folder}/itinerary.txt")]));
		// Both files must be attached and uploaded before the send.
		await ChatSession.Until(program, () => chat.controller.attachments.Count == 2 && Observers.attachments.areAllUploadsComplete(chat.controller.attachments));
		await program.RunAsync(() => chat.controller.sendMessage(assistant.id, "Our trip, booked on https://example.org/trips/42"));
		// Once the server's copy has replaced the pending send, what is listed is what the server's shared rows carry.
		await ChatSession.Until(program, () => Observers.messages.trailing(assistant.id) is { Count: > 0 } sent && sent.All(message => !message.syncPending));

		var detail = await ChatSession.Main(program, () => new AssistantDetailController(assistant.id));
		await program.RunAsync(() => detail.loadSharedItemsIfNeeded());
		await ChatSession.Until(program, () => !detail.isLoading);
		var media = await ChatSession.Main(program, () => detail.items(AssistantDetailTab.media));
		var files = await ChatSession.Main(program, () => detail.items(AssistantDetailTab.files));
		// Exactly one photo, while the text file is listed among files as one document.
		Assert.Equal([AssistantSharedItem.Kind.photo], media.Select(item => item.kind));
		Assert.Single(files, item => item.kind == AssistantSharedItem.Kind.document);
		// The link, once for each message that carries it (the assistant's reply may quote it too).
		Assert.Equal(["https://example.org/trips/42"], files.Where(item => item.kind == AssistantSharedItem.Kind.link).Select(item => item.url.OriginalString).Distinct());
	}
}
