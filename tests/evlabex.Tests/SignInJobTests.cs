/*
 * Drives the app's sign-in flows end to end through an AppSession, whose Tap, Type, Answer, Run
 * and StartApp calls each return the screen that follows as text. Each test opens its own session
 * with await using, so the session is disposed when the test ends. A fresh session starts on the
 * terms screen, so most tests tap "I Accept" first. Assertions match text markers: "== " before a
 * page name, "** " before an alert title, and "(disabled)" after a button that cannot be pressed.
 * StartApp restarts the app, which lets a test check what is kept between starts.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using evlabex._Logic;
using Xunit;

namespace evlabex.Tests
{
    /// <summary>
    /// The start-up and sign-in jobs (J1-J7) as a user runs them on the Android host against the gateway stand-in,
    /// on the seed users (driver 1001/1234 Maria Lopez, email maria.lopez@example.com).
    /// </summary>
    public class SignInJobTests
    {
        /// <summary>
        /// Upper bound for waiting on the phone-account sign-in alert, which arrives asynchronously
        /// rather than in the screen a tap returns; WaitFor returning false fails the assert.
        /// </summary>
        static readonly TimeSpan MsalTimeout = TimeSpan.FromSeconds(60);

        [Fact]
        public async Task J1_AcceptAgreement_IsNotAskedAgainOnTheNextStart()
        {
            // Accepting once must be remembered: after the restart the login page comes straight
            // up, not the terms.
            await using var app = await AppSession.StartAsync();
            Assert.Contains("== TermsAndConditionsScreen", app.Screen);

            Assert.Contains("== SDPLoginPage", app.Tap("I Accept"));
            Assert.Contains("== SDPLoginPage", app.StartApp());
        }

        [Fact]
        public async Task J2_DriverLogIn_ChecksTheFields_RefusesAWrongPin_OpensTheTabs_AndRemembersTheNumber()
        {
            await using var app = await AppSession.StartAsync();
            app.Tap("I Accept");

            // With only the number filled, Login stays disabled. The PIN "12" has two digits, so
            // tapping Login shows the four-digit alert rather than checking the PIN.
            Assert.Contains("Login  (disabled)", app.Type("Driver/Helper Number", "1001"));
            app.Type("\"PIN\"", "12");
            Assert.Contains("Security PIN must be four numbers long", app.Tap("Login"));
            app.Answer("OK");

            // "9999" is four digits but not the seed PIN, so it is refused. Answering the alert
            // empties the PIN entry, and Login is disabled again.
            app.Type("\"PIN\"", "9999");
            Assert.Contains("** Invalid PIN or Driver Number", app.Tap("Login"));
            var screen = app.Answer("OK");
            Assert.Contains("entry \"PIN\": " + Environment.NewLine, screen);
            Assert.Contains("Login  (disabled)", screen);

            app.Type("\"PIN\"", "1234");
            screen = app.Tap("Login");
            Assert.Contains("== SDPTabbedView", screen);
            foreach (var tab in new[] { "| Routes", "| Locations", "| Inbox", "| Files", "| Settings" })
                Assert.Contains(tab, screen);

            // After a successful login, a restart prefills the number field with 1001.
            Assert.Contains("entry \"Driver/Helper Number\": 1001", app.StartApp());
        }

        [Fact]
        public async Task J3_NonDriverLogIn_WithThePhonesMicrosoftAccount_AgainOnTheNextStart_UntilLogout()
        {
            await using var app = await AppSession.StartAsync();
            app.Tap("I Accept");

            // No Microsoft account on the phone: the sign-in cannot finish.
            app.Tap("Not a Driver/Helper?");
            // No account is on the phone, so "Unable to Sign In" must appear within MsalTimeout,
            // and OK returns to the login page.
            Assert.True(app.Host.WaitFor("Unable to Sign In", MsalTimeout));
            Assert.Contains("== SDPLoginPage", app.Answer("OK"));

            // CurrentUser is read from the static App.CredentialManager once the staff sign-in has
            // finished, and it must hold a non-driver profile.
            Assert.Contains("== SDPTabbedView", app.StaffSignIn());
            var user = App.CredentialManager.CurrentUser;
            Assert.False(user.IsDriver);
            Assert.Equal("Dana Reed", user.FullName);
            Assert.Equal("30001", user.ID);
            Assert.Equal("40001", user.NotificationID);
            Assert.Equal("22", user.DefaultCenter);

            // The returning non-driver skips the form and is signed in with the phone's account.
            Assert.Contains("== SDPTabbedView", app.StartApp());
            Assert.Equal("Dana Reed", App.CredentialManager.CurrentUser.FullName);

            // With the account gone from the phone, that automatic sign-in fails: its alert, then the form.
            File.Delete(Path.Combine(app.DataFolder, "account.txt"));
            // With account.txt deleted from the data folder, the automatic sign-in on restart
            // fails and falls back to the form.
            app.StartApp();
            Assert.True(app.Host.WaitFor("Unable to Sign In", MsalTimeout));
            Assert.Contains("Driver/Helper Number", app.Answer("OK"));
            Assert.Contains("== SDPTabbedView", app.StaffSignIn());

            // After logging out, the next start shows the form.
            app.TapTab("Settings");
            // Logout needs the OK answer, and the restart then shows the form, so the remembered
            // non-driver is cleared.
            app.Tap("Logout");
            Assert.Contains("Driver/Helper Number", app.Answer("OK"));
            Assert.Contains("Driver/Helper Number", app.StartApp());
        }

        [Fact]
        public async Task J4_RegisterDriver_ChecksTheFields_ThenLogsInWithTheNewNumber()
        {
            await using var app = await AppSession.StartAsync();
            app.Tap("I Accept");
            app.Tap("New Driver/Helper?");

            // The checks are hit one at a time: an email without "@", then confirm "1112" against
            // "1111", then the non-digit PIN "11a1", each giving its own alert.
            Assert.Contains("Register  (disabled)", app.Type("Last Name", "Nguyen"));
            app.Type("Email Address", "tom.example.com");
            app.Type("Driver/Helper Number", "1010");
            app.Type("Security PIN", "1111");
            app.Type("Confirm PIN", "1111");
            Assert.Contains("Email is in an invalid format", app.Tap("Register"));
            app.Answer("OK");
            app.Type("Email Address", "tom@example.com");
            app.Type("Confirm PIN", "1112");
            Assert.Contains("Security PINs must match", app.Tap("Register"));
            app.Answer("OK");
            app.Type("Security PIN", "11a1");
            app.Type("Confirm PIN", "11a1");
            Assert.Contains("** Invalid Fields", app.Tap("Register"));
            app.Answer("OK");

            app.Type("Security PIN", "1111");
            app.Type("Confirm PIN", "1111");
            // Valid fields lead back to the login page, and logging in with 1010/1111 proves that
            // the new driver was stored.
            Assert.Contains("Please log in", app.Tap("Register"));
            Assert.Contains("== SDPLoginPage", app.Answer("OK"));

            Assert.Contains("== SDPTabbedView", app.LogIn("1010", "1111"));
        }

        [Fact]
        public async Task J5_RecoverPin_OnlyWhenNumberLastNameAndEmailMatch()
        {
            await using var app = await AppSession.StartAsync();
            app.Tap("I Accept");

            app.Tap("Forgot PIN?");
            app.Type("Last Name", "Lopez");
            app.Type("Email Address", "maria.lopez@example.com");
            app.Type("Driver/Helper Number", "1002");
            // Name and email fit driver 1001 but the number is 1002, so recovery is refused.
            Assert.Contains("** Unable to Recover PIN", app.Tap("Retrieve PIN"));
            Assert.Contains("== SDPLoginPage", app.Answer("OK"));

            app.Tap("Forgot PIN?");
            // The case differs from the seed values, yet recovery succeeds, so last name and email
            // are matched without regard to case.
            app.Type("Last Name", "lopez");
            app.Type("Email Address", "Maria.Lopez@example.com");
            app.Type("Driver/Helper Number", "1001");
            Assert.Contains("An email has been sent", app.Tap("Retrieve PIN"));
            Assert.Contains("== SDPLoginPage", app.Answer("OK"));
        }

        [Fact]
        public async Task J6_LogOutFromSettings_AfterConfirming_ClearsTheUser()
        {
            await using var app = await AppSession.StartAsync();
            app.LogIn();
            app.Tap("| Settings");

            // Cancel keeps the tabs and the user. Only the second Logout, answered OK, clears
            // CurrentUser.
            app.Tap("Logout");
            Assert.Contains("== SDPTabbedView", app.Answer("Cancel"));
            Assert.NotNull(App.CredentialManager.CurrentUser);

            Assert.Contains("** Logging Out", app.Tap("Logout"));
            Assert.Contains("== SDPLoginPage", app.Answer("OK"));
            Assert.Null(App.CredentialManager.CurrentUser);
        }

        [Fact]
        public async Task J7_BackKey_AsksToCloseOnLoginAndTabs_GoesBackOnPushedPages_AndClosesPopupsFirst()
        {
            await using var app = await AppSession.StartAsync();
            app.Tap("I Accept");

            // On the login page, back asks before closing, and "No" keeps the login page.
            var screen = app.Run("back");
            Assert.Contains("** Close TALMEMEX Driver?", screen);
            Assert.Contains("== SDPLoginPage", screen);
            Assert.Contains("== SDPLoginPage", app.Answer("No"));

            app.Tap("Forgot PIN?");
            // Back from the pushed Forgot PIN page returns to login without the close prompt.
            Assert.Contains("== SDPLoginPage", app.Run("back"));

            app.LogIn();
            app.Tap("| Settings");
            // With the switch toggled, tapping Routes shows a popup. Back closes that popup first
            // and does not ask to close.
            app.Run("toggle " + app.Number("switch on"));
            Assert.Contains("(popup over SDPTabbedView)", app.Tap("| Routes"));
            screen = app.Run("back");
            Assert.DoesNotContain("popup", screen);
            Assert.DoesNotContain("Close TALMEMEX Driver?", screen);

            // The next back on the tabs asks to close, and the host stays open until "Yes".
            Assert.Contains("** Close TALMEMEX Driver?", app.Run("back"));
            Assert.False(app.Host.Closed);
            app.Answer("Yes");
            Assert.True(app.Host.Closed);
        }
    }
}
