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

		await DaltaliaAPI.updateVaultItem(id, "example.com", new VaultEntry(username: "ada", secret: "n3w-secret", origin: "https://example.com"));
		await DaltaliaAPI.setVaultRank(id, 2);
		var (items, unreadable) = await DaltaliaAPI.fetchVault();
		var item = Assert.Single(items);
		Assert.Equal(("n3w-secret", 2, 0), (item.entry.secret, item.rank, unreadable));
	}
}
