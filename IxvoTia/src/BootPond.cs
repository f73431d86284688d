/*
 * Runs app startup as a set of named steps (pebbles), each with a body that reports success or
 * failure through its complete callback and a ready predicate, set at the end of the constructor,
 * that names the earlier outcomes it waits on. The main chain checks the Firebase session, merges
 * user data to decide whether onboarding is done, then either shows onboarding or loads account
 * data, and finally installs the dashboard. Subscription status and the force-upgrade check wait
 * only on start, but both must succeed before the dashboard loads. Shared state lives in the
 * static Daltalia, Observers, Firebase and UserDefaults objects rather than in this class. The
 * generation captured in start lets the UI step refuse to act if Observers.generation has changed
 * since this boot began.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Windows.UI;
using Windows.Foundation;
using Acheron;
using Microsoft.UI.Xaml;

namespace IxvoTia;

/// <summary>
/// Cross-platform boot sequence — initializes data, checks auth, shows onboarding or dashboard.
/// </summary>
public class BootPond : Pond
{
    /// <summary>
    /// Snapshot of Observers.generation taken when start runs; loadUserInterface completes false
    /// instead of building a dashboard if the two no longer match.
    /// </summary>
    private int bootGeneration = 0;

    /// <summary>
    /// Each field is one boot step. The order in which steps run comes only from the ready
    /// predicates assigned at the end of the constructor, not from the order they are declared
    /// here.
    /// </summary>
    public readonly Pebble start;
    public readonly Pebble initPhoneNumberKit;
    public readonly Pebble isLoggedIn;
    public readonly Pebble connectToFirebase;
    public readonly Pebble connectToDaltaliaAndPullData;
    public readonly Pebble requestPermissions;
    public readonly Pebble isOnboardingComplete;
    public readonly Pebble showOnboarding;
    public readonly Pebble loadSubscriptionStatus;
    public readonly Pebble doesntNeedForceUpgrade;
    public readonly Pebble showForceUpgrade;
    public readonly Pebble showLoadFailure;
    public readonly Pebble loadUserInterface;

    public BootPond()
        : base()
    {
        start = base.pebble("Start", (complete) =>
        {
            // Taken first so the generation check in loadUserInterface compares against the value
            // at the start of this boot.
            bootGeneration = Observers.generation;
            Firebase.configure();

            // Firebase Auth state can survive app uninstall. Use a standard
            // defaults key so a reinstall invalidates the previous install's
            // session before any login check runs.
            if (!UserDefaults.standard.@bool("hasLaunchedBefore"))
            {
                // Signs out only when Firebase still holds a session but no userId is stored
                // locally, which is what a session carried over from an earlier install looks
                // like. The flag is then set, so this check runs once per install.
                if (Firebase.isSignedIn && Observers.userDefaults.userId is null)
                {
                    Firebase.signOut();
                }
                UserDefaults.standard.@set(true, "hasLaunchedBefore");
            }

            // Wire up Postman transport status callbacks.
            Postman.onSend = (assistantId) =>
            {
                Daltalia.onSent(assistantId);
            };
            Postman.onFailure = (assistantId) =>
            {
                Daltalia.rootShell?.chatViewController?.showUndeliveredMessage(assistantId);
            };

            // Start completes only once the window is ready, so every later step can assume a
            // window has had the chance to appear.
            Observers.audio.ensureIdleSession();

            // Wait for the window to be ready before loading user interface.
            Daltalia.whenWindowReady(() => complete(true));
        });

        initPhoneNumberKit = base.pebble("Init PhoneNumberKit", (complete) =>
        {
            // Reading the property is enough to create the kit; the value is discarded.
            var _ = Daltalia.phoneNumberKit; // Lazy init
            complete(true);
        });

        isLoggedIn = base.pebble("Is Logged In?", (complete) =>
        {
            Firebase.AuthStateHandle handle = null;
            // The listener removes itself on its first callback, so later auth changes do not call
            // complete again. The null check covers a callback that arrives before
            // addAuthStateListener has returned the handle.
            handle = Firebase.addAuthStateListener((uid) =>
            {
                if (handle != null) Firebase.removeAuthStateListener(handle);
                if (uid != null) Daltalia.userId = uid;
                // A null uid fails this step, which makes showOnboarding ready; a uid is stored
                // first so later steps can compare against Daltalia.userId.
                complete(uid != null);
            });
        });

        connectToFirebase = base.pebble("Connect to Firebase", (complete) =>
        {
            Observers.user.fetchFirebaseUserData(() =>
            {
                // A saved onboarding step in this list means the user is partway through
                // onboarding, so the server's completion flag is not merged in. With no saved step
                // the ?? "" gives an empty string, which is not in the list, so the merge happens.
                // The OR means the merge can only turn completion on, never off.
                var checkpointSteps = new[] { "verify", "code", "email", "contacts", "fullName", "assistant", "addContact", "notifications", "outbound", "callerCode", "heardAbout", "planChoice", "demoVideo", "callAnswering" };
                if (!checkpointSteps.Contains(Observers.userDefaults.currentOnboardingStep ?? ""))
                {
                    Daltalia.isOnboardingComplete = Daltalia.isOnboardingComplete || Observers.user.isOnboardingComplete;
                }

                // The server status call is skipped when onboarding is already complete, when no
                // one is signed in, or when any onboarding step is saved.
                if (Daltalia.isOnboardingComplete || !Firebase.isSignedIn || Observers.userDefaults.currentOnboardingStep is not null)
                {
                    complete(true);
                    return;
                }

                // An existing server account counts as finished onboarding. Both success and error
                // complete true, so a failed request falls through to isOnboardingComplete, which
                // then fails and shows onboarding.
                DaltaliaAPI.fetchUserStatus((status) =>
                {
                    if (status.exists)
                    {
                        Daltalia.isOnboardingComplete = true;
                    }
                    complete(true);
                }, (err) =>
                {
                    complete(true);
                });
            });
        });

        connectToDaltaliaAndPullData = base.pebble("Connect to Daltalia and Pull Data", (complete) =>
        {
            Observers.initialLoad(() =>
            {
                // Success depends on the user object being loaded, not on the callback firing; a
                // false result makes showLoadFailure ready.
                var isLoggedIn = Observers.user.user != null;
                Observers.userDefaults.migrateCallAnsweringModeIfNeeded();
                // The delta poller starts whether or not a user loaded.
                Daltalia.deltaPoller.start();
                if (isLoggedIn)
                {
                    Postman.resumeCardOutbox();
                    Postman.resumeTurnOutbox();
                    // With no assistant chosen yet, the receptionist assistant becomes current;
                    // loadUserInterface treats a null id as a first login.
                    if (Daltalia.currentAssistantId is null)
                    {
                        Daltalia.currentAssistantId = Observers.assistants.receptionistId;
                    }

                    DaltaliaAPI.syncPermissions(null, null);

                    DesktopBrowsingRelay.shared.refresh();
                }

                ContactsObserver.loadContactThumbnailsFromDevice(null);
                complete(isLoggedIn);
            });
        });

        requestPermissions = base.pebble("Request Permissions", (complete) =>
        {
            Observers.location.requestLocation();
            // Runs only after the dashboard is up, per its ready predicate.
            trackPendingRegistrationIfNeeded();

            complete(true);
        });

        isOnboardingComplete = base.pebble("Is Onboarding Complete?", (complete) =>
        {
            // A false value makes showOnboarding ready, so a signed-in user without finished
            // onboarding is sent there.
            complete(Daltalia.isOnboardingComplete);
        });

        showOnboarding = base.pebble("Show Onboarding", (complete) =>
        {
            // complete is passed through: it runs when onboarding finishes, or at once if the
            // saved state shows onboarding is already done on the server. If there is no window it
            // is never called.
            presentOnboarding(complete);
        });

        loadSubscriptionStatus = base.pebble("Load Subscription Status", async () =>
        {
            await Observers.appStore.loadEntitlements();
            // Errors from loadProducts are swallowed, so only loadEntitlements can stop this step
            // from returning true.
            try { await Observers.appStore.loadProducts(); } catch { }
            return true;
        });

        doesntNeedForceUpgrade = base.pebble("Doesn't Need Force Upgrade", async () =>
        {
            bool forceUpgrade;
            // Any error from the upgrade check counts as no upgrade needed, so a failed request
            // does not block boot.
            try { forceUpgrade = await DaltaliaAPI.requiresForceUpgrade(); }
            catch { forceUpgrade = false; }
            return !forceUpgrade;
        });

        showForceUpgrade = base.pebble("Show Force Upgrade", (complete) =>
        {
            // complete is never called here and nothing waits on this step; the upgrade screen
            // simply becomes the root.
            if (Daltalia.window != null)
            {
                Daltalia.window.rootViewController = new ForceUpgradeViewController();
            }
        });

        showLoadFailure = base.pebble("Show Load Failure", (complete) =>
        {
            // complete is never called; the only way forward is the retry action, which restarts
            // the whole boot through Daltalia.restartBoot.
            new Alert(
                "Something Went Wrong".localized,
                "Daltalia couldn't load your account. Please try again.".localized,
                Alert.Style.alert
            ).addAction(
                "Try Again".localized,
                Alert.ActionStyle.@default,
                () => Daltalia.restartBoot()
            ).present();
        });

        loadUserInterface = base.pebble("Load User Interface", (complete) =>
        {
            // Completing false here keeps requestPermissions from running, since it waits on this
            // step succeeding.
            if (Observers.generation != bootGeneration || Daltalia.window is null)
            {
                complete(false);
                return;
            }

            // Capture first-login state before the dashboard loads.
            var isFirstLogin = Daltalia.currentAssistantId is null;

            // The dashboard is stored on Daltalia before becoming the root so other code can reach
            // it through Daltalia.
            var vc = new DashboardViewController();
            Daltalia.dashboardController = vc;
            Daltalia.window.rootViewController = vc;

            if (isFirstLogin)
            {
                var chatVC = vc.chatViewController;
                if (chatVC != null)
                {
                    // The welcome state starts with an empty greeting that is kept invisible until
                    // GenerateWelcomeMessage configures it and fades it in.
                    chatVC.showWelcomeState("");
                    chatVC.welcomeView.greetingLabel.alpha = 0;
                }
            }

            // After onboarding, land the user on chat.
            if (showOnboarding.succeeded)
            {
                // showOnboarding succeeds only when onboarding ran in this boot, so returning
                // users keep their default section.
                Daltalia.rootShell?.activate(ShellSection.chat);
            }

            if (isFirstLogin)
            {
                GenerateWelcomeMessage();
            }

            // Mark the app usable on the next main-queue turn.
            DispatchQueue.main.@async(() =>
            {
                // Deferred to the next main-queue turn so the dashboard installed above is in
                // place before pending shortcuts are handled.
                MitraDelegate.markAppReady();
                MitraDelegate.processPendingShortcut();
            });

            complete(true);
        });

        // Main chain: start → isLoggedIn → connectToFirebase → isOnboardingComplete →
        // connectToDaltaliaAndPullData → loadUserInterface → requestPermissions.
        // initPhoneNumberKit, loadSubscriptionStatus and doesntNeedForceUpgrade wait only on
        // start.
        start.ready = () => true;
        isLoggedIn.ready = () => start.succeeded;
        initPhoneNumberKit.ready = () => start.succeeded;
        loadSubscriptionStatus.ready = () => start.succeeded;
        doesntNeedForceUpgrade.ready = () => start.succeeded;
        // A failed upgrade check, meaning an upgrade is required, shows the upgrade screen and
        // also blocks loadUserInterface.
        showForceUpgrade.ready = () => doesntNeedForceUpgrade.failed;
        connectToFirebase.ready = () => isLoggedIn.succeeded;
        isOnboardingComplete.ready = () => connectToFirebase.succeeded;
        // Onboarding is reached in two ways: no signed-in user, or a signed-in user whose
        // onboarding is not complete.
        showOnboarding.ready = () => isLoggedIn.failed || isOnboardingComplete.failed;
        // Account data is pulled either after onboarding finishes or when it was already complete.
        connectToDaltaliaAndPullData.ready = () => isOnboardingComplete.succeeded || showOnboarding.succeeded;
        showLoadFailure.ready = () => connectToDaltaliaAndPullData.failed;
        // loadSubscriptionStatus must complete before loadUserInterface so
        // ChatViewController's heartbeat sees the real trial/demo status.
        loadUserInterface.ready = () =>
            connectToDaltaliaAndPullData.succeeded
            && loadSubscriptionStatus.succeeded
            && doesntNeedForceUpgrade.succeeded;
        // Request permissions once the user is in — avoids a stall before chat
        // is visible.
        requestPermissions.ready = () => loadUserInterface.succeeded;
    }

    // ──────────────────────────────────────────
    // MARK: - Onboarding
    // ──────────────────────────────────────────

    private void presentOnboarding(Action<bool> complete)
    {
        // Without a window this returns without calling complete, so the showOnboarding step never
        // finishes.
        var window = Daltalia.window;
        if (window is null) return;

        var controller = new OnboardingController();
        // Any previous onboarding controller is torn down before the new one replaces it on
        // Daltalia.
        Daltalia.onboardingController?.teardown();
        Daltalia.onboardingController = controller;
        // On finish the saved step and saved onboarding state are cleared, completion is marked,
        // and a first text is flagged as pending.
        controller.onComplete = () =>
        {
            // Cleanup so a later sign-out starts onboarding from .o1 again.
            controller.teardown();
            Observers.userDefaults.currentOnboardingStep = null;
            OnboardingController.State.clear();

            Daltalia.isOnboardingComplete = true;
            Observers.userDefaults.pendingFirstText = true;

            // A signup time is recorded, and email verification is marked satisfied for this
            // launch, when the user gave an email or signed in through a known provider.
            if (controller.email.Length > 0 || controller.signInProvider != Firebase.SignInProvider.unknown)
            {
                Observers.userDefaults.emailSignupAt = Date.now;
                EmailVerificationSheetViewController.markSatisfiedThisLaunch();
            }

            complete(true);
        };

        // Determine which VCs to push (resume from saved UserDefaults state).
        var navControllers = new List<AEViewController> { controller.o1VC };
        var state = OnboardingController.State.load();
        var accountExists = Observers.user.user != null;

        // Saved onboarding values win; the server user's name, and voip number when an account
        // exists, fill in only when the saved value is empty.
        var resolvedFullName = state.fullName.Length == 0 ? Observers.user.name : state.fullName;
        var resolvedDaltaliaVoipNumber = state.daltaliaVoipNumber.Length == 0 && accountExists
            ? Observers.user.voip_number : state.daltaliaVoipNumber;

        controller.fullName = resolvedFullName;
        controller.phoneNumber = state.phoneNumber;
        controller.daltaliaVoipNumber = resolvedDaltaliaVoipNumber;
        // A user counts as new only when no server account exists and the saved state also says
        // new.
        controller.isNewUser = !accountExists && state.isNewUser;
        controller.referralCode = state.referralCode ?? "";
        // A phone number from the signed-in Firebase user replaces the saved one and is copied to
        // Daltalia.
        if (Firebase.isSignedIn)
        {
            var firebasePhone = Firebase.phoneNumber;
            if (firebasePhone is not null && firebasePhone.Length > 0)
            {
                controller.phoneNumber = firebasePhone;
                Daltalia.phoneNumber = controller.phoneNumber;
            }
        }
        // A missing or unrecognised provider string gives the enum's default value.
        controller.signInProvider = FirebaseSignInProviderExtensions.from(state.signInProvider ?? "").GetValueOrDefault();
        controller.email = state.email ?? "";
        controller.emailSource = state.emailSource ?? "";
        controller.restoreAssistant(state);
        controller.callerCode = state.callerCode;
        controller.accountExists = accountExists;

        // If the user stopped at one of the last two steps but the server already marks onboarding
        // complete, onboarding is skipped and the step finishes at once.
        if (state.step == "demoVideo" || state.step == "callAnswering")
        {
            if (Observers.user.isOnboardingComplete)
            {
                Observers.userDefaults.currentOnboardingStep = null;
                OnboardingController.State.clear();
                Daltalia.isOnboardingComplete = true;
                complete(true);
                return;
            }
        }

        // In flow version 2 a saved heardAbout step resumes directly on that screen, pushed right
        // after the first one.
        if (state.step == "heardAbout" && state.flowVersion == 2)
        {
            navControllers.Add(controller.o3VCHeardAbout);
        }
        else if (state.step != null)
        {
            // Returning: don't replay a step the user already cleared.
            var isDaltaliaAccount = controller.signInProvider == Firebase.SignInProvider.unknown
                            && controller.email.Length == 0;
            // Maps the saved step to the screen to resume on. For example, "code" with no email
            // and an unknown provider goes to "email", "callAnswering" with a voip number goes to
            // "addContact", and any step not listed resumes as itself.
            var stepToDirect = state.step switch
            {
                "heardAbout" or "planChoice" when state.flowVersion != 2 => "notifications",
                "addContact" when state.flowVersion != 2 => "assistant",
                "verify" or "code" => isDaltaliaAccount ? "email" : "notifications",
                "callAnswering" or "demoVideo" => resolvedDaltaliaVoipNumber.Length > 0 ? "addContact" : isDaltaliaAccount ? "email" : "assistant",
                "referralCode" => "fullName",
                "callerCode" when state.callerCode == null => "outbound",
                "contacts" => "fullName",
                _ => state.step!
            };
            // The notifications screen is replaced by outbound when the controller does not ask
            // for notifications.
            var effectiveStep = stepToDirect == "notifications" && !controller.asksForNotifications
                ? "outbound"
                : stepToDirect;

            var steps = OnboardingController.stepOrder;
            // If the step is not found (-1) or is the first entry (0), nothing is pushed past the
            // first screen. Otherwise every step from 1 up to and including the target is pushed,
            // so a target at index 3 pushes steps 1, 2 and 3 and Back walks through them.
            var index = steps.ToList().IndexOf(effectiveStep);
            if (index > 0)
            {
                for (int i = 1; i <= index; i++)
                {
                    var vc = controller.viewController(steps[i]);
                    if (vc != null)
                    {
                        switch (steps[i])
                        {
                            // Screens being restored get their saved input back, and their Next
                            // button is enabled when that input is not empty.
                            case "phoneNumber":
                                controller.o2VCPhoneNumber.phoneNumberField.text = state.phoneNumber;
                                if (state.phoneNumber.Length > 0)
                                {
                                    controller.o2VCPhoneNumber.nextButton.isEnabled = true;
                                    controller.o2VCPhoneNumber.nextButton.alpha = 1.0;
                                }
                                break;
                            case "fullName":
                                controller.o2VCFullName.fullNameField.text = resolvedFullName;
                                if (resolvedFullName.Length > 0)
                                {
                                    controller.o2VCFullName.nextButton.isEnabled = true;
                                    controller.o2VCFullName.nextButton.alpha = 1.0;
                                }
                                break;
                            case "addContact":
                                // The save-number screen is set up with the resolved voip number.
                                controller.configureSaveNumberStep(resolvedDaltaliaVoipNumber);
                                break;
                        }
                        navControllers.Add(vc);
                    }
                }
            }
        }
        else if (Firebase.isSignedIn)
        {
            if (resolvedFullName.Length > 0)
            {
                controller.o2VCFullName.fullNameField.text = resolvedFullName;
                controller.o2VCFullName.nextButton.isEnabled = true;
                controller.o2VCFullName.nextButton.alpha = 1.0;
            }
            navControllers.Add(controller.o2VCFullName);
        }

        // Flying-icon transition from the splash head on cold start; fallback
        // to a plain fade when booting straight into onboarding.
        var splashVC = window.rootViewController as SplashViewController;
        // The navigation bar is hidden and the stack is set without animation; only the transition
        // below is animated.
        var navController = new AENavigationController(null);
        navController.setNavigationBarHidden(true, animated: false);
        navController.setViewControllers(navControllers, animated: false);

        // The icon flies to the brand view of the top screen; screens that are not O2 or O3
        // controllers have none, which falls back to the fade.
        ImageView? targetDaltaliaView = navControllers.LastOrDefault() switch
        {
            O3ViewController o3 => o3.daltaliaView,
            O2ViewController o2 => o2.daltaliaView,
            _ => null
        };

        if (splashVC is not null && targetDaltaliaView is not null)
        {
            var splashBG = new ColorView(Theme.backMain);
            var flyingIcon = new ImageView(Daltalia.brandLogoImage)
            {
                contentMode = ImageView.ContentMode.scaleAspectFit,
                tintColor = Theme.textMonochrome
            };

            // The splash icon's bounds are turned into window coordinates, which is where the
            // flying icon starts.
            var srcRect = splashVC.imageView.TransformToVisual(window).TransformBounds(
                new Rect(0, 0, splashVC.imageView.width, splashVC.imageView.height));

            // The real brand view is hidden while the overlay copy moves, so only one icon is ever
            // visible.
            window.rootViewController = navController;
            targetDaltaliaView.isHidden = true;
            window.addSubview(splashBG);
            window.addSubview(flyingIcon);

            splashBG.topLeft(0, 0, window.width, window.height);
            flyingIcon.topLeft(srcRect.X, srcRect.Y, srcRect.Width, srcRect.Height);

            // Layout is forced so that the target's position read next reflects the newly
            // installed screens.
            window.UpdateLayout();

            var target = targetDaltaliaView.TransformToVisual(window).TransformBounds(
                new Rect(0, 0, targetDaltaliaView.width, targetDaltaliaView.height));

            // Over 0.6 seconds the icon moves onto the target while the splash background fades;
            // the completion removes the overlays and shows the real icon.
            ViewAnimation.animate(0.6,
                () =>
                {
                    flyingIcon.topLeft(target.X, target.Y, target.Width, target.Height);
                    splashBG.alpha = 0;
                },
                () =>
                {
                    flyingIcon.removeFromSuperview();
                    splashBG.removeFromSuperview();
                    targetDaltaliaView.isHidden = false;
                },
                0,
                true);
        }
        else
        {
            // The new stack starts transparent and fades in over 0.4 seconds.
            navController.view.alpha = 0;
            window.rootViewController = navController;
            ViewAnimation.animate(0.4, () => navController.view.alpha = 1);
        }
    }

    // Fire the deferred registration events once the pending user is signed in.
    private void trackPendingRegistrationIfNeeded()
    {
        // The events fire only when the pending id matches the signed-in user; the id is cleared
        // first so they fire at most once.
        var pending = Daltalia.pendingRegistrationTrackingUserId;
        if (pending is null || pending != Daltalia.userId) return;

        Daltalia.pendingRegistrationTrackingUserId = null;
        Facebook.triggerRegistration("Phone");
        AppsFlyer.triggerRegistration();
    }

    private async void GenerateWelcomeMessage()
    {
        string message;
        // Any failure falls back to a localized default greeting.
        try { message = await DaltaliaAPI.generateWelcomeMessage(); }
        catch { message = "How can I help?".localized; }

        var chatVC = Daltalia.rootShell?.chatViewController;
        // The greeting is shown only while the chat space has no current assistant; otherwise the
        // message is dropped.
        if (chatVC is not null && chatVC.chatSpace.currentAssistantId is null)
        {
            chatVC.welcomeView.configure(message);
            ViewAnimation.animate(0.3, () => chatVC.welcomeView.greetingLabel.alpha = 1);
        }
    }
}
