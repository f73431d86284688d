using Acheron;
using IxvoTia;
using Xunit;

namespace IxvoTia.Tests;

[Collection("Program")]
public class VaultTests(ProgramFixture program)
{
	static async Task<Dictionary<string, object>> vaultRow(string id) =>
		(await Accounts.All("vault")).Cast<Dictionary<string, object>>().Single(row => (string)row["id"] == id);

	[Fact]
	public async Task LoginSavedInTheVaultIsSealedOnTheServerAndOpensEditedAndRanked()
	{
		await program.SignUp("+14155553001", "Vault Owner");
		VaultCrypto.accountId = () => Firebase.userId; // as MitraDelegate.launched sets it
		var id = await DaltaliaAPI.createVaultItem("example.com", new VaultEntry(username: "ada", secret: "s3cret-tea", origin: "https://example.com"));

		// Sealed on this device (the enclave path is off while VaultEnclaveService.isConfigured is false).
		var stored = (string)(await vaultRow(id))["cyphertext"];
		Assert.DoesNotContain("s3cret-tea", stored);
		Assert.False(stored.StartsWith("cs1."));
		// The key lives in the OS credential store (here the 0600 file, with no Secret Service running).
		var file = Path.Combine(Acheron.AcheronApp.directory, "credentials.json");
		Assert.Equal(UnixFileMode.UserRead | UnixFileMode.UserWrite, File.GetUnixFileMode(file));
		Assert.Contains(Convert.ToBase64String(VaultCrypto.key()), System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file))!.Values);
		Assert.Equal("s3cret-tea", VaultCrypto.open(stored, VaultCrypto.key()).secret);

		// Ranking keeps the entry's site; editing keeps its rank.
		await DaltaliaAPI.setVaultRank(id, 2);
		Assert.Equal("https://example.com", ((Dictionary<string, object>)(await vaultRow(id))["body"])["origin"]);
		await DaltaliaAPI.updateVaultItem(id, "example.com", new VaultEntry(username: "ada", secret: "n3w-secret", origin: "https://example.com"));
		var (items, unreadable) = await DaltaliaAPI.fetchVault();
		var item = Assert.Single(items);
		Assert.Equal(("n3w-secret", 2, 0), (item.entry.secret, item.rank, unreadable));
	}

	[Fact]
	public async Task EntryOpenedAsTheRootOfAPresentedStackClosesOnceDeleted()
	{
		await program.SignUp("+14155553003", "Vault Deleter");
		VaultCrypto.accountId = () => Firebase.userId;
		await DaltaliaAPI.createVaultItem("example.org", new VaultEntry(username: "ada", secret: "gone-soon", origin: "https://example.org"));
		var item = Assert.Single((await DaltaliaAPI.fetchVault()).Item1);

		// Opened from a chat with no navigation stack of its own, as the vault card opens it.
		var editor = new VaultEntryViewController(item);
		var stack = new AENavigationController(editor);
		await program.RunAsync(() => {
			var host = new AEViewController();
			program.window.rootViewController = host;
			host.present(stack, false);
		});
		await program.RunAsync(() => editor.didSelectRow(editor.tableView, new IndexPath(editor.numberOfSections(editor.tableView) - 1, 0)));
		await program.Choose("Delete");

		await program.Until(() => stack.presentingViewController == null);
		Assert.Empty((await DaltaliaAPI.fetchVault()).Item1);
	}

	[Fact]
	public async Task AccountKeyFromAnotherDeviceIsAdoptedOnlyFromABoxSealedToThisDevice()
	{
		var uid = await program.SignUp("+14155553002", "Two Devices");
		VaultCrypto.accountId = () => Firebase.userId;
		await program.RunAsync(() => DaltaliaAPI.syncPermissions()); // this device reports its vault public key
		await program.RunAsync(() => Observers.user.refreshUser());
		await program.Until(() => Observers.user.user.raw.devices.Any(d => d.id == DaltaliaAPI.deviceId && d.vaultPublicKey != null));

		// The other device, which holds the account key: it claims the key, keeps a login under it and seals the key to a device.
		var accountKey = System.Security.Cryptography.RandomNumberGenerator.GetBytes(32);
		var keyId = VaultKeyShare.keyId(accountKey);
		await DaltaliaAPI.claimVaultKey(keyId);
		await Accounts.Insert("vault", new() { ["name"] = "bank", ["user_id"] = uid, ["cyphertext"] = VaultCrypto.seal(new VaultEntry(username: "ada", secret: "pin-1234", origin: "https://bank.example"), accountKey) });
		var thisDevice = Convert.FromBase64String(VaultKeyring.publicKey);
		async Task grantAndSync(string boundTo) {
			await DaltaliaAPI.grantVaultKey(DaltaliaAPI.deviceId, keyId, VaultKeyShare.seal(accountKey, thisDevice, uid, boundTo));
			await program.RunAsync(() => Observers.user.refreshUser());
			await program.RunAsync(() => MitraDelegate.markAppReady()); // runs VaultKeyring.refresh
			await Task.Delay(1500);
		}

		await grantAndSync("some-other-device");
		Assert.Null(VaultCrypto.sharedKey);
		Assert.Equal(1, (await DaltaliaAPI.fetchVault()).Item2); // unreadable here

		await grantAndSync(DaltaliaAPI.deviceId);
		Assert.Equal(accountKey, VaultCrypto.sharedKey);
		var (items, unreadable) = await DaltaliaAPI.fetchVault();
		Assert.Equal(("pin-1234", 0), (Assert.Single(items).entry.secret, unreadable));
	}
}
