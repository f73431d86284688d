using Acheron;
using IxvoTia;
using Xunit;

namespace IxvoTia.Tests;

/// <summary>Row helpers the people, memory, vault and connector tests share.</summary>
static class Accounts
{
	/// <summary>A row the stand-in holds for the signed-in user (the server side of the world, e.g. a saved caller).</summary>
	public static async Task<Dictionary<string, object>> Insert(string table, Dictionary<string, object> row) =>
		(Dictionary<string, object>)await new DataWrapper().rows($"device/{table}/insert", new() { ["row"] = row });

	public static async Task<List<object>> All(string table) => (List<object>)await new DataWrapper().rows($"device/{table}/all");
}

[Collection("Program")]
public class ContactsTests(ProgramFixture program)
{
	[Fact]
	public async Task ContactRuleAndAccessAreSavedAndComeBackWithTheContacts()
	{
		await program.SignUp("+14155552801", "Contact Owner");
		var row = await Accounts.Insert("contact", new() { ["name"] = "Ada Lovelace", ["phone_no"] = "+14155559001", ["body"] = new Dictionary<string, object>() });
		var id = (string)row["id"];
		// The initial load's rows are passed to the observers, so they hold the contact inserted
		// above.
		await program.RunAsync(() => Observers.contacts.initialLoad(all => Observers.contacts.loadObserveds(all)));
		await program.Until(() => Observers.contacts.contacts.Any(c => c.id == id));
		// Settings > Contacts lists her, and her row opens her detail.
		ContactsViewController list = null;
		AENavigationController navigation = null;
		// Made the window's root so the list loads and shows.
		await program.RunAsync(() => program.window.rootViewController = navigation = new AENavigationController(list = new ContactsViewController()));
		await program.Until(() => list.hasData && list.numberOfRows(list.tableView, 0) == 1);
		await program.RunAsync(() => list.didSelectRow(list.tableView, new IndexPath(0, 0)));
		Assert.Equal(id, Assert.IsType<MemorySubject.ContactSubject>(Assert.IsType<ContactDetailViewController>(navigation.topViewController).subject).person.id);

		var weekends = new InboundRoadStruct { days = ["sat", "sun"], blocked = true };
		// A failed call completes with null, so it fails the assertion below instead of hanging.
		var saved = await program.OnMain<List<InboundRoadStruct>>(done => DaltaliaAPI.setContactInboundRoads(id, [weekends], done, () => done(null)));
		Assert.True(saved.Single().blocked);
		// The contact-wide level (the access sheet's choice) goes on the all-day road; the weekend rule keeps its own.
		var roads = await program.OnMain<List<InboundRoadStruct>>(done => DaltaliaAPI.setContactDaltaliaAccess(id, BrowserPermissionMode.always, done, () => done(null)));
		// Two roads: the weekend rule and the all-day road carrying the contact-wide level.
		Assert.Equal(2, roads.Count);

		// Refetched so the local contact holds what the server saved.
		await program.RunAsync(() => new ContactDetailController().refetchContacts());
		await program.Until(() => Observers.contacts.contact("+14155559001")?.raw.body.inboundRoads?.Count == 2);
		await program.RunAsync(() => {
			// The weekend road is the one with days; the all-day road has none.
			var road = Observers.contacts.contact("+14155559001").raw.body.inboundRoads.Single(road => road.days?.Count > 0);
			Assert.Equal(["sat", "sun"], road.days);
			Assert.True(road.blocked);
			// The contact's "Allow messages to my Daltalia" row, as its detail screen reads it.
			var detail = new ContactDetailViewController(Observers.contacts.contact("+14155559001"));
			var shown = typeof(ContactDetailViewController).GetProperty("daltaliaWindows", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!.GetValue(detail);
			// One row with an empty label and the level's title; the weekend rule adds no row
			// here.
			Assert.Equal([new ContactDetailCell.Window("", BrowserPermissionMode.always.title)], (List<ContactDetailCell.Window>)shown);
		});
	}

	[Fact]
	public async Task DeletedGroupLeavesTheServerAndChangesMadeElsewhereArriveThroughTheDelta()
	{
		await program.SignUp("+14155552802", "Contact Cleaner");
		var ids = new Dictionary<string, string>();
		foreach (var (name, phone) in new[] { ("Ada", "+14155559101"), ("Bob", "+14155559102"), ("Cy", "+14155559103") })
			ids[name] = (string)(await Accounts.Insert("contact", new() { ["name"] = name, ["phone_no"] = phone, ["body"] = new Dictionary<string, object>() }))["id"];
		await program.RunAsync(() => Observers.contacts.initialLoad(all => Observers.contacts.loadObserveds(all)));
		await program.Until(() => Observers.contacts.contacts.Count == 3);

		await program.RunAsync(() => new ContactsController().onDeleteContactGroup(Observers.contacts.group(Observers.contacts.contact("+14155559101"))));
		await program.Until(() => Observers.contacts.contact("+14155559101") == null);
		// The server delete lands later: up to 50 tries 100 ms apart, about 5 seconds, before the
		// count is asserted.
		for (var i = 0; i < 50 && (await Accounts.All("contact")).Count != 2; i++) await Task.Delay(100);
		Assert.Equal(2, (await Accounts.All("contact")).Count);

		// Another device deletes Bob and renames Cy; the delta brings both.
		await new DataWrapper().rows("device/contact/deleteByPhone", new() { ["phoneNo"] = "+14155559102" });
		await new DataWrapper().rows("device/contact/update", new() { ["id"] = ids["Cy"], ["fields"] = new Dictionary<string, object> { ["name"] = "Cy Young" } });
		// The poller's state is restored in finally, so later tests sharing the program find it as
		// it was.
		var wasRunning = Daltalia.deltaPoller.running;
		Daltalia.deltaPoller.start();
		try {
			// Forces a poll rather than waiting for the next one.
			await program.OnMain<bool>(done => Daltalia.deltaPoller.poll(() => done(true)));
			// Only the renamed contact remains: the first left by the group delete, the second
			// through the delta.
			await program.Until(() => Observers.contacts.contacts.Select(c => c.name).SequenceEqual(["Cy Young"]));
		} finally {
			if (!wasRunning) Daltalia.deltaPoller.stop();
		}
	}

	[Fact]
	public async Task ContactWithAnUppercaseIdDeletedElsewhereLeavesThroughTheDelta()
	{
		await program.SignUp("+14155552803", "Contact Keeper");
		// An uppercase id, so the delete arriving through the delta still has to find this
		// contact.
		await Accounts.Insert("contact", new() { ["id"] = Guid.NewGuid().ToString().ToUpperInvariant(), ["name"] = "Dee", ["phone_no"] = "+14155559201", ["body"] = new Dictionary<string, object>() });
		await program.RunAsync(() => Observers.contacts.initialLoad(all => Observers.contacts.loadObserveds(all)));
		await program.Until(() => Observers.contacts.contact("+14155559201") != null);

		await new DataWrapper().rows("device/contact/deleteByPhone", new() { ["phoneNo"] = "+14155559201" });
		var wasRunning = Daltalia.deltaPoller.running;
		Daltalia.deltaPoller.start();
		try {
			await program.OnMain<bool>(done => Daltalia.deltaPoller.poll(() => done(true)));
			await program.Until(() => Observers.contacts.contact("+14155559201") == null);
		} finally {
			if (!wasRunning) Daltalia.deltaPoller.stop();
		}
	}
}
