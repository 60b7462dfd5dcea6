/*
 * Covers the app's start: the login page when nothing is stored, automatic login from the same
 * data directory, the permission page, and when the position is reported to the server. Start
 * returns the data directory, and Start(Data) restarts on it. Position reads ann's row through a
 * server service. Age moves the app's location timestamps back instead of waiting.
 */
using System;
using System.Linq;
using System.Reflection;
using LocalDevice;
using Xunit;

namespace Local.Tests
{
    public class StartTests : Harness
    {
        [Fact]
        public void NoStoredLoginShowsTheLoginPage()
        {
            Start();

            // Menu0.Detail is read on the app's side; with no stored login it is the login page.
            Assert.Same(App.LoginPage0, Phone.Run(() => App.Menu0.Detail));
            Assert.Contains("Login", Phone.Screen());
        }

        [Fact]
        public void SecondStartLogsInByItself()
        {
            string Data = Start();
            SignUp("ann");
            // Restarting on the same data directory logs ann in with no input and opens the main
            // carousel.
            Start(Data);

            Assert.Same(App.MainCarousel0, Phone.Run(() => App.Menu0.Detail));
            Assert.Equal("ann", Phone.Run(() => App.LoginF ? App.UserName : ""));
            Assert.Contains("== MainPage", Phone.Screen());
        }

        // Permissions

        /// <summary>Signs ann up, refuses Name on the phone and starts the app again.</summary>
        string StartRefused(string Name)
        {
            string Data = Start();
            SignUp("ann");
            // The revoke comes between sign-up and restart, so the restarted app meets the refusal
            // at start.
            Phone.Do("revoke " + Name);
            Start(Data);
            return Data;
        }

        [Fact]
        public void PermissionPageAtStartClosesWhenAllAreGrantedAndStartsTheLocation()
        {
            StartRefused("location");
            Assert.Contains("== PermissionPage", Phone.Screen());
            // Next stays disabled until the refused permission has been asked for.
            Assert.Contains("Next (disabled)", Phone.Screen());

            Assert.Contains("[permission] the app asks for location", Do("tap", "Location"));
            Phone.Do("grant location");
            // Nothing has been reported before Next, so Latitude is empty. Once the page closes
            // the location starts and 40.7128 is reported.
            Assert.Equal("", Position()[1]);
            Do("tap", "Next");

            Assert.Contains("== MainPage", Phone.Screen());
            Assert.True(Phone.Run(() => App.PermissionF && App.Location0.Enabled));
            Assert.Equal("40.7128", Position()[1]);
        }

        [Fact]
        public void NextWithAPermissionRefusedSaysSo()
        {
            StartRefused("location");
            Do("tap", "Location");

            // Next with location still refused shows an alert, and OK opens the phone's settings,
            // leaving the permission page open and PermissionF false.
            Assert.Contains("[alert] Please enable all permissions.", Do("tap", "Next"));
            Assert.Contains("[settings]", Phone.Do("answer OK"));
            Assert.Contains("== PermissionPage", Phone.Screen());
            Assert.False(Phone.Run(() => App.PermissionF));

            // Granted in the phone's settings, as asked: Next checks again.
            Phone.Do("grant location");
            Assert.Contains("== MainPage", Do("tap", "Next"));
        }

        // Location

        /// <summary>ann's last reported position on the server: Location_Date, Latitude.</summary>
        string[] Position()
        {
            // The query's columns come back in Reply[1] separated by [c], typed by Data, so [0] is
            // Location_Date and [1] is Latitude.
            var Reply = Call("AppServiceGet_A", "Key", App.KeyMethod, "Query", "select Location_Date,Latitude from Users where User0='ann'",
                "Data", "Location_Date|string|Latitude|double", "F", "");
            return Reply[1].Split("[c]");
        }

        /// <summary>Lets Seconds pass for the app's location (its last fix and last report are that much older).</summary>
        static void Age(int Seconds) => Phone.Run(() =>
        {
            // Only DateTime fields already set are moved back: default ones stay unset, and
            // AddSeconds with a negative value on DateTime.MinValue would throw.
            foreach (FieldInfo Field in typeof(Location).GetFields(BindingFlags.NonPublic | BindingFlags.Instance).Where(x => x.FieldType == typeof(DateTime)))
                if ((DateTime)Field.GetValue(App.Location0) != default)
                    Field.SetValue(App.Location0, ((DateTime)Field.GetValue(App.Location0)).AddSeconds(-Seconds));
        });

        [Fact]
        public void PositionIsReportedAtStartAndAfterAMove()
        {
            string Data = Start();
            SignUp("ann");
            Assert.Equal("", Position()[1]);
            Start(Data);
            // 40.7128 is reported at start. After 31 s and a move to 40.7200, the stored value
            // prints as 40.72.
            Assert.Equal("40.7128", Position()[1]);

            Age(31);
            Phone.Do("move 40.7200 -74.0100");
            Assert.Equal("40.72", Position()[1]);
        }

        [Fact]
        public void StillUserIsReportedAgainOnceIntervalMaxHasPassed()
        {
            string Data = Start();
            SignUp("ann");
            Start(Data);
            string Date = Position()[0];

            // After 31 s at the same point there is no new report and the date stays. After 61 s
            // more the same point is reported again, which may lag, hence Until.
            Age(31);
            Phone.Do("move 40.7128 -74.0060");
            Assert.Equal(Date, Position()[0]);

            Age(61);
            Phone.Do("move 40.7128 -74.0060");
            Assert.NotEqual(Date, Until(() => Position()[0], x => x != Date));
        }

        [Fact]
        public void LoggedOutPhoneReportsNoPosition()
        {
            Start();
            SignUp("ann");
            // After logout the date stays, even once 61 s have passed and the phone has moved.
            AccountTests.LogOut();
            string Date = Position()[0];

            Age(61);
            Phone.Do("move 40.7200 -74.0100");
            Assert.Equal(Date, Position()[0]);
        }
    }
}
