/*
 * Drives the app's account pages as a user would, typing into entries and tapping, then checks the
 * page in front, the app's login state and the stored user row through the service's generic read.
 * A second Start inside a test begins the app again over the same server data, which the
 * taken-name and login tests rely on. MenuPick and LogOut are shared with other test classes.
 */
using Local.Helpers;
using LocalDevice;
using Xunit;

namespace Local.Tests
{
    public class AccountTests : Harness
    {
        [Fact]
        public void SignUpMakesAUserAndRefusesAnEmptyFieldOrATakenName()
        {
            Start();
            Do("tap", "Sign Up");
            Do("type", "(Username)", "ann");
            // Only the username is filled in, so the refusal message is expected.
            Assert.Contains("Please fill in username, password and email", Do("tap", "Sign Up"));

            Do("type", "(Password)", "p&w+1");
            Do("type", "(Email)", "ann@example.com");
            Do("tap", "Sign Up");
            Assert.Same(App.MainPage0, Phone.Run(() => App.MainCarousel0.CurrentPage));
            // The password holds & and +, which change meaning in a form-encoded request, so the
            // stored row shows they arrived as typed. The reply is True, then each row with [c]
            // after every column and [r] after the row.
            Assert.Equal(new[] { "True", "p&w+1[c]ann@example.com[c][r]" }, Call("AppServiceGet_A", "Key", App.KeyMethod,
                "Query", "select Password,Email from Users where User0='ann'", "Data", "Password|string|Email|string", "F", ""));

            Start();
            // ANN differs from the taken ann only in case and is still refused.
            SignUp("ANN", "pw2");
            Assert.Contains("User name ANN is already taken", Phone.Screen());
            Assert.False(Phone.Run(() => App.LoginF));
        }

        [Fact]
        public void LoginLoadsTheSettingsAndRefusesAWrongPasswordOrEmptyFields()
        {
            Start();
            SignUp("ann", "p&w+1");
            Start();

            Assert.Contains("Login failed", Do("tap", "[button] Login"));
            Do("type", "(Username)", "ann");
            Do("type", "(Password)", "wrong");
            Assert.Contains("Login failed", Do("tap", "[button] Login"));
            Assert.False(Phone.Run(() => App.LoginF));

            Do("tap", "[entry] ann");
            Do("type", "(Password)", "p&w+1");
            Do("tap", "[button] Login");
            Assert.Same(App.MainPage0, Phone.Run(() => App.MainCarousel0.CurrentPage));
            // Logging in fills SettingsA, whose [5,3] cell is expected to hold the e-mail given at
            // sign-up.
            Assert.Equal("ann@example.com", Phone.Run(() => (string)App.SettingsA[5, 3]));
            Assert.Equal("ann", Phone.Run(() => App.UserName));
        }

        [Fact]
        public void ForgotGivesTheServersMessageOrItsRefusal()
        {
            Start();
            SignUp("ann");
            LogOut();

            Do("tap", "Forgot");
            Do("type", "(Email)", "ann@example.com");
            Assert.Contains("Your password has been sent to ann@example.com.", Do("tap", "[button] Forgot"));

            Do("tap", "[button] Login");
            Do("tap", "Forgot");
            Do("type", "ann@example.com", "bob@example.com");
            // An address no account uses yields the server's refusal text instead of the sent
            // message.
            Assert.Contains("No account uses the e-mail address bob@example.com.", Do("tap", "[button] Forgot"));
        }

        [Fact]
        public void LogOutShowsTheLoginPageAndAMenuPickThenToo()
        {
            Start();
            SignUp("ann");
            LogOut();
            Assert.Same(App.LoginPage0, Phone.Run(() => App.Menu0.Detail));
            // Concatenating the three checks them all at once; C# turns a null string into "" in a
            // concatenation, so null values pass as well.
            Assert.Equal("", Phone.Run(() => Settings.UserId + Settings.Password + App.UserId));

            Phone.Do("menu");
            // A menu pick while logged out still shows the login page and closes the menu; the
            // second pick shows this still holds after the first.
            Assert.Contains("== LoginPage", Do("row", "[row] Review Notes"));
            Assert.False(Phone.Run(() => App.Menu0.IsPresented));
            Phone.Do("menu");
            Assert.Contains("== LoginPage", Do("row", "[row] Review Notes"));
        }

        /// <summary>Picks a row of the side menu as the user does.</summary>
        public static string MenuPick(string Title)
        {
            // Sends menu only when the menu is closed, since reading the screen is enough when it
            // is open.
            string Text = App.Menu0.IsPresented ? Phone.Screen() : Phone.Do("menu");
            if (!Text.Contains("[row] " + Title))
                Text = Phone.Do("scroll " + Screen.Num(Text, "[list]"));
            return Phone.Do("row " + Screen.Num(Text, "[row] " + Title));
        }

        public static void LogOut() => MenuPick("Log Out");
    }
}
