using System.Net;
using System.Net.Http.Headers;
using System.Reflection;
using Acheron;
using Xunit;

namespace IxvoTia.Tests;

/// <summary>Settings of the signed-in account: sign out, data controls, the account profile and linked devices.</summary>
[Collection("Program")]
public class AccountSettingsTests(ProgramFixture program)
{
	/// <summary>An onboarded account signed in on this device with its data loaded, as the boot leaves it.</summary>
	async Task<string> signedIn(string phone, string name)
	{
		await program.RunAsync(() => Observers.reset());
		var uid = await program.SignIn(phone);
		await program.OnMain<string>(done => DaltaliaAPI.onboardUser(phone, name, "en", done, error => throw new Exception(error.ToString())));
		await program.OnMain<bool>(done => {
			Daltalia.userId = uid;
			Daltalia.isOnboardingComplete = true;
			Observers.initialLoad(() => done(true));
		});
		return uid;
	}

	/// <summary>What the accounts service answers a data call made with an ID token.</summary>
	async Task<HttpStatusCode> statusWith(string idToken, string path)
	{
		using var http = new HttpClient();
		using var request = new HttpRequestMessage(HttpMethod.Post, $"{program.accountsURL}/{path}") { Content = new StringContent("{}") };
		request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", idToken);
		return (await http.SendAsync(request)).StatusCode;
	}

	[Fact]
	public async Task SignOutEndsTheServerSessionAndLeavesNoSignedInUser()
	{
		await signedIn("+14155550151", "Sam Signout");
		var token = await Firebase.idToken();
		Assert.Equal(HttpStatusCode.OK, await statusWith(token, "device/user/rows"));

		await program.RunAsync(() => new SettingsController().onSignOutTapped());
		await program.Choose("Sign Out");
		await program.Until(() => !Firebase.isSignedIn);

		await program.RunAsync(() => {
			Assert.Null(Daltalia.userId);
			Assert.False(Daltalia.isOnboardingComplete);
			Assert.Null(Observers.user.user);
		});
		Assert.Equal(HttpStatusCode.Unauthorized, await statusWith(token, "device/user/rows"));
	}
}
