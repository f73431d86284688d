using Xunit;

namespace IxvoTia.Tests;

[Collection("Program")]
public class SignInTests(ProgramFixture program)
{
	[Fact]
	public async Task PhoneSignInGivesTheFirebaseUser()
	{
		var uid = await program.SignIn("+14155550101");
		Assert.False(string.IsNullOrEmpty(uid));
		// Firebase's current user must be the uid the sign-in completion gave.
		Assert.Equal(uid, Firebase.userId);
		Assert.False(string.IsNullOrEmpty(await Firebase.idToken()));
	}
}
