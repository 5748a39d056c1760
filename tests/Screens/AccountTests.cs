// The start and the account screens, driven through the host's scene loading and the stand-in
// engine against the server stand-in (issue 5).
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Tests.Screens
{
    /// <summary>
    /// Tests that need an existing account sign it up with a first App and dispose that App before
    /// the App under test starts. The second App then reaches the account only through the server.
    /// </summary>
    public class AccountTests
    {
        /// <summary>
        /// These are the labels of the text fields exactly as the screens show them. A change of
        /// wording on a screen has to be made here too.
        /// </summary>
        const string NameField = "Username (4-16 characters)";
        const string EmailField = "Email Address";
        const string PasswordField = "Password (8-16 characters)";
        const string LoginField = "Username or Email Address";

        // Top → Settings → My Account, as a new user gets there.
        static void OpenAccount(App app)
        {
            // From Top, two steps right and Return open Settings, as the next wait checks.
            app.Do("key RightArrow", "key RightArrow", "key Return");
            app.WaitForScene("Settings");
            app.Click("My Account");
            WaitForAccount(app);
        }

        // Account signs out on entry, which its screen does not show, and the screens under it sign
        // in on entry: a test goes on once the sign-out's answer is in.
        static void WaitForAccount(App app)
        {
            app.WaitForScene("Account");
            // This polls until the client reports signed out. The second argument is the message
            // shown if it never does.
            app.Until(() => !(bool)app.Inside(typeof(AccountTests), nameof(SignedIn)), "still signed in");
        }

        static bool SignedIn()
        {
            return Core.Client.IsSignedIn;
        }

        static void Login(App app, string nameOrEmail, string password)
        {
            // The Account screen's Login opens ChangeAccount, whose own submit button carries the
            // same text.
            app.Click("Login");
            app.WaitForScene("ChangeAccount");
            app.Fill(LoginField, nameOrEmail);
            app.Fill(PasswordField, password);
            app.Click("Login");
        }

        [Fact]
        public void Start_SplashGoesToTop_BackAsksAndQuits()
        {
            using (App app = new App())
            {
                // After 2.5 the splash still shows; Top comes only after it.
                app.Do("wait 2.5");
                Assert.Equal("Splash", app.Scene);
                app.WaitForScene("Top");
                // Top draws three buttons of 360x160, counted by the size at the end of each
                // screen line.
                Assert.Equal(3, app.Screen.Split('\n').Count(l => l.EndsWith(" 360x160")));

                // On Top the pad's A is taken as back and asks before quitting.
                app.Do("pad A");
                Assert.Contains("Are you sure you want to exit?", app.Screen);
                // The first A moves the focus to the dialog's close button, the second closes it.
                app.Do("pad A", "pad A");
                Assert.DoesNotContain("Are you sure you want to exit?", app.Screen);

                // Escape asks the same question. OK then quits, leaving the host in the Escape
                // scene.
                app.Do("key Escape");
                app.Click("OK");
                Assert.True(app.HasQuit);
                Assert.Equal("Escape", app.Scene);
            }
        }

        [Fact]
        public void CreateAccount_SignsUpSavesAndOpensProfile()
        {
            string name = App.NewName();
            using (App app = new App("Top"))
            {
                OpenAccount(app);
                app.Click("Create Account");
                app.WaitForScene("CreateAccount");
                app.Fill(NameField, name);
                // The name check answers after the typing. The quotes make this match the whole
                // label, not a longer text that ends in it.
                Assert.True(app.WaitFor("\"Available.\""), app.Screen);
                app.Fill(EmailField, name + "@example.com");
                app.Fill(PasswordField, "password1");
                app.Click("OK");

                app.WaitForScene("Profile");
                Assert.True(app.WaitFor("\"" + name + "\""), app.Screen);
                // A successful sign-up stores the name, email and password in the prefs.
                Assert.Equal(new[] { name, name + "@example.com", "password1" }, new[] { app.Pref("Account"), app.Pref("Email"), app.Pref("Password") });
            }
        }

        [Fact]
        public void CreateAccount_TakenNameShowsServerError_InvalidEmailKeepsOkDisabled()
        {
            string name = App.NewName();
            using (App first = new App("Top"))
            {
                first.SignUp(name, "password1");
            }
            using (App app = new App("CreateAccount"))
            {
                app.Fill(NameField, name);
                // An address without a dotted domain is the invalid email here.
                app.Fill(EmailField, "someone@nowhere");
                app.Fill(PasswordField, "password2");
                // The name taken by the first App is reported by the check. OK stays disabled
                // because of the email.
                Assert.True(app.WaitFor("\"Not available.\""));
                Assert.False(app.Enabled("OK"));

                app.Fill(EmailField, "someone@example.com");
                app.Click("OK");
                // With a valid email the request reaches the server, which refuses the name.
                // Nothing is saved.
                Assert.True(app.WaitFor("Username is already registered."), app.Screen);
                Assert.Equal("", app.Pref("Account"));
            }
        }

        [Fact]
        public void Login_WithEmail_SignsInSynchronisesAndReturnsToTop()
        {
            string name = App.NewName();
            using (App other = new App("Top"))
            {
                other.SignUp(name, "password1");
                // The value is set in the first install, and the test waits until the server holds
                // it along with LastUpdated. Only then can the second install's sign-in bring it
                // back.
                other.Inside(typeof(AccountTests), nameof(SetSearchUserName), "bob");
                other.Until(() => (string)other.Inside(typeof(AccountTests), nameof(RemoteSearchUserName)) == "bob", "not on the server");
            }
            using (App app = new App("Top"))
            {
                OpenAccount(app);
                Login(app, name + "@example.com", "password1");
                app.WaitForScene("Top");
                Assert.Equal(name, app.Pref("Account"));
                // Signing in copied the server's value into the new install.
                Assert.Equal("bob", app.Inside(typeof(AccountTests), nameof(SearchUserName)));
            }
        }

        static void SetSearchUserName(string value)
        {
            Core.SearchUserName = value;
        }

        static string SearchUserName()
        {
            return Core.SearchUserName;
        }

        // The server's SearchUserName, once it also holds the stamp that the next sign-in compares.
        static string RemoteSearchUserName()
        {
            // Steps.Wait blocks on the callback-style request and hands back its content.
            Dictionary<string, string> remote = Tests.Friends.Steps.Wait<Dictionary<string, string>>(r => Core.Client.GetKeyValues(null, r)).Content;
            string name;
            // This returns null until both keys are on the server, so the caller's Until keeps
            // polling.
            return remote.ContainsKey("LastUpdated") && remote.TryGetValue("SearchUserName", out name) ? name : null;
        }

        [Fact]
        public void Login_WrongPassword_ShowsError()
        {
            string name = App.NewName();
            using (App first = new App("Top"))
            {
                first.SignUp(name, "password1");
            }
            using (App app = new App("Top"))
            {
                OpenAccount(app);
                Login(app, name, "password2");
                Assert.True(app.WaitFor("Failed to login. Please try again."), app.Screen);
                // A failed login stays on ChangeAccount and saves no account.
                Assert.Equal("ChangeAccount", app.Scene);
                Assert.Equal("", app.Pref("Account"));
            }
        }

        [Fact]
        public void ForgotPassword_SendsInstructions()
        {
            string name = App.NewName();
            using (App first = new App("Top"))
            {
                first.SignUp(name, "password1");
            }
            using (App app = new App("Top"))
            {
                OpenAccount(app);
                app.Click("Forgot Password?");
                app.WaitForScene("ForgotPassword");
                app.Fill(EmailField, name + "@example.com");
                app.Click("Request");
                Assert.True(app.WaitFor("Instructions has been sent to your email address."), app.Screen);
            }
        }

        [Fact]
        public void ChangeEmailAndPassword_SavedAndUsedForTheNextLogin()
        {
            string name = App.NewName();
            using (App app = new App("Top"))
            {
                app.SignUp(name, "password1");
                OpenAccount(app);
                app.Click("Change Email Address");
                app.WaitForScene("ChangeEmail");
                app.Fill(EmailField, "new." + name + "@example.com");
                app.Click("Save");
                Assert.True(app.WaitFor("Your email address has been changed."), app.Screen);
                app.Click("OK");
                // A leaves ChangeEmail for Account. Account signs out again on entry, so the test
                // waits for that once more.
                app.Do("pad A");
                WaitForAccount(app);

                app.Click("Change Password");
                app.WaitForScene("ChangePassword");
                // Clear empties the password only: the hidden account name stays for Save.
                app.Click("Clear");
                app.Fill(PasswordField, "password2");
                app.Click("Save");
                Assert.True(app.WaitFor("Your password has been changed."), app.Screen);
                // The passwords went in the request's body, not in its logged address.
                Assert.DoesNotContain("password2", app.Log);
                // Both changes are written to the prefs as soon as the server accepts them.
                Assert.Equal(new[] { "new." + name + "@example.com", "password2" }, new[] { app.Pref("Email"), app.Pref("Password") });
            }
            using (App app = new App("Top"))
            {
                OpenAccount(app);
                // A fresh install signs in with the new address and the new password, which proves
                // the server kept both.
                Login(app, "new." + name + "@example.com", "password2");
                app.WaitForScene("Top");
                Assert.Equal(name, app.Pref("Account"));
            }
        }

        [Fact]
        public void SignOut_ClearsAccountKeepsServer()
        {
            using (App app = new App("Top"))
            {
                app.SignUp(App.NewName(), "password1");
                OpenAccount(app);
                app.Click("Logout");
                Assert.True(app.WaitFor("You have successfully logged out."), app.Screen);
                // Logout empties the three account prefs but keeps the chosen server.
                Assert.Equal(new[] { "", "", "", App.Server }, new[] { app.Pref("Account"), app.Pref("Email"), app.Pref("Password"), app.Pref("Server") });
                app.Click("OK");
                // With no account, Create Account is offered again.
                Assert.True(app.Enabled("Create Account"));
            }
        }

        [Fact]
        public void Settings_AboutAndDevScreensOpenAndGoBack_ServerSelectorStoresChoice()
        {
            // A debug build, because the [Dev] and [dev/admin] entries below are used.
            using (App app = new App("Top", debugBuild: true))
            {
                app.Do("key RightArrow", "key RightArrow", "key Return");
                app.WaitForScene("Settings");
                app.Click("About Frenbee GroupTalk");
                app.WaitForScene("AboutApp");
                app.Do("pad A");
                app.WaitForScene("Settings");
                app.Click("[Dev] Open URL Scene");
                app.WaitForScene("WebScript");
                app.Do("key Escape");
                app.WaitForScene("Settings");

                // Clicking a server address stores it as the Server pref.
                app.Click("https://imdev.example/");
                Assert.Equal("https://imdev.example/", app.Pref("Server"));
                Assert.True(app.Enabled("[dev/admin] Test Timeout"));
                app.Do("pad A");
                app.WaitForScene("Top");
            }
        }

        [Fact]
        public void Ping_LongerThanTheTimeout_ShowsNetworkTimeout()
        {
            using (App app = new App("Settings"))
            {
                app.Inside(typeof(AccountTests), nameof(PingLongerThanTimeout));
                // The limit of 5 is well past the two-second sleep, so only a missing dialog fails
                // this.
                Assert.True(app.WaitFor(TextResource.network_timeout, 5), app.Screen);
            }
        }

        // What "Test Timeout" does once signed in, with a one-second timeout and a two-second sleep.
        static void PingLongerThanTimeout()
        {
            Core.InitializeServerSettings();
            Core.Client.DownloadRequestTimeoutMilliseconds = 1000;
            // The sleep of 2 seconds outlasts the 1000 ms timeout, so the ping fails by timeout.
            // The answer is then handled as Test Timeout handles it.
            Core.Client.Ping(null, null, null, sleep: 2, react: (ok, ex) =>
            {
                Core.TestResult(ok, ex);
                Core.ShowOkDialog(ok, ex);
            });
        }
    }
}
