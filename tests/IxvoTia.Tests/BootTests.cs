using Acheron;
using Xunit;

namespace IxvoTia.Tests;

/// <summary>The program's boot (BootPond): the routes from launch to the dashboard, onboarding or the load failure.</summary>
[Collection("Program")]
public class BootTests(ProgramFixture program)
{
	/// <summary>Starts the boot as Daltalia.launch does, in the test's window.</summary>
	async Task<BootPond> boot()
	{
		BootPond pond = null;
		await program.RunAsync(() => {
			Daltalia.createWindowIfNeeded(program.window);
			pond = new BootPond();
			pond.start();
		});
		return pond;
	}

	[Fact]
	public async Task BootOfAnOnboardedUserLoadsTheAccountAndShowsTheDashboard()
	{
		const string phone = "+14155550111";
		var uid = await program.SignUp(phone, "Boot Tester");
		await program.RunAsync(() => Daltalia.userId = uid); // as the sign-in step stores it

		// The program's start: MitraDelegate.launched runs launch, then hands the window over.
		DashboardViewController earlier = null;
		await program.RunAsync(() => {
			earlier = Daltalia.dashboardController;
			Daltalia.launch();
			Daltalia.createWindowIfNeeded(program.window);
		});
		await program.Until(() => Daltalia.dashboardController is { } dashboard && dashboard != earlier && program.window.rootViewController == dashboard);

		await program.RunAsync(() => {
			Assert.Equal(uid, Daltalia.userId);
			Assert.True(Daltalia.isOnboardingComplete);
			Assert.Equal("Boot Tester", Observers.user.user.raw.name);
			// The receptionist the account was made with became the open assistant.
			Assert.NotNull(Daltalia.currentAssistantId);
			Assert.Equal(Observers.assistants.receptionistId, Daltalia.currentAssistantId);
		});
	}

	[Fact]
	public async Task BootSignsOutALeftoverSessionAndRetriesAMissingAccountUntilItLoads()
	{
		// First launch of an install that finds a Firebase session but no stored user: the session goes, onboarding shows.
		await program.FreshSession();
		await program.RunAsync(() => UserDefaults.standard.removeObject("hasLaunchedBefore"));
		await program.SignIn("+14155550112");
		var first = await boot();
		await program.Until(() => first.showOnboarding.state == Pebble.State.running);
		Assert.True(first.isLoggedIn.failed);
		Assert.False(Firebase.isSignedIn);

		// A user marked onboarded here whose account the service doesn't have: the load fails and offers to try again,
		// which boots anew and gets to the dashboard once the account is there.
		const string phone = "+14155550113";
		var uid = await program.SignIn(phone);
		await program.RunAsync(() => {
			Daltalia.userId = uid;
			Daltalia.isOnboardingComplete = true;
		});
		var second = await boot();
		await program.Until(() => second.showLoadFailure.state == Pebble.State.running);
		Assert.True(second.connectToDaltaliaAndPullData.failed);
		Assert.True(second.loadUserInterface.skipped);
		await program.OnMain<string>(done => DaltaliaAPI.onboardUser(phone, "Late Loader", "en", done, error => throw new Exception(error.ToString())));
		await program.Choose("Try Again");
		await program.Until(() => program.window.rootViewController is DashboardViewController && Observers.user.user?.raw.name == "Late Loader");
	}

	[Fact]
	public async Task BootResumesAHalfwayOnboardingAtTheStepStillToDo()
	{
		const string phone = "+14155550114";
		var uid = await program.SignUp(phone, "Rita Resume");
		// The program was quit on the caller-ID step before any code was given out.
		await program.RunAsync(() => {
			UserDefaults.standard.@set(true, "hasLaunchedBefore");
			Daltalia.userId = uid;
			Observers.userDefaults.currentOnboardingStep = "callerCode";
			new OnboardingController.State { step = "callerCode", flowVersion = 2, phoneNumber = phone, fullName = "Rita Resume" }.save();
		});
		var pond = await boot();
		await program.Until(() => program.window.rootViewController is AENavigationController shown
			&& shown.viewControllers.FirstOrDefault() == Daltalia.onboardingController?.o1VC);

		await program.RunAsync(() => {
			var onboarding = Daltalia.onboardingController;
			var stack = ((AENavigationController)program.window.rootViewController).viewControllers;
			// Without a code the step to redo is the one that asks for it; the steps before it are there to go back to.
			Assert.Same(onboarding.o3VCOutbound, stack.Last());
			Assert.Same(onboarding.o1VC, stack.First());
			Assert.Contains(onboarding.o3VCAssistant, stack);
			Assert.Equal("Rita Resume", onboarding.fullName);
			Assert.False(Daltalia.isOnboardingComplete);
		});
	}

	[Fact]
	public void WithoutARuntimeFolderTheInstanceSocketGoesOnlyIntoAnOwnerOnlyFolder()
	{
		// XDG_RUNTIME_DIR unset: the single-instance socket goes into a per-user folder in the temp folder.
		var runtime = Environment.GetEnvironmentVariable("XDG_RUNTIME_DIR");
		var temp = Environment.GetEnvironmentVariable("TMPDIR");
		var dir = Directory.CreateTempSubdirectory("tmp-").FullName;
		var folder = Path.Combine(dir, "mitra-" + Environment.UserName);
		// The program's own AppInstance, whose name Uno also uses.
		var register = typeof(Daltalia).Assembly.GetType("Microsoft.Windows.AppLifecycle.AppInstance")!.GetMethod("FindOrRegisterForKey")!;
		Environment.SetEnvironmentVariable("XDG_RUNTIME_DIR", null);
		Environment.SetEnvironmentVariable("TMPDIR", dir);
		try
		{
			// A folder already there that others can write to is not used.
			Directory.CreateDirectory(folder, (UnixFileMode)0b111_111_111);
			File.SetUnixFileMode(folder, (UnixFileMode)0b111_111_111);
			register.Invoke(null, ["BootTests"]);
			Assert.Empty(Directory.GetFileSystemEntries(folder));
			// One the start makes itself is its owner's only.
			Directory.Delete(folder);
			register.Invoke(null, ["BootTests"]);
			Assert.Equal((UnixFileMode)0b111_000_000, File.GetUnixFileMode(folder));
		}
		finally
		{
			Environment.SetEnvironmentVariable("XDG_RUNTIME_DIR", runtime);
			Environment.SetEnvironmentVariable("TMPDIR", temp);
		}
	}
}
