/*
 * Checks that menu rows, tab bar icons and back buttons each put the expected page in front, and
 * that the About page's answered-questions counter runs from the server's figures. Front reduces
 * the visible state to one string: the page type, the list flag that page shows, and whether the
 * menu is open. Each check is then one comparison.
 */
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using LocalDevice;
using Xamarin.Forms;
using Xunit;

namespace Local.Tests
{
    public class NavigationTests : Harness
    {
        /// <summary>The page in front (a modal, else the menu's detail or the carousel's page) and the list it shows.</summary>
        static string Front() => Phone.Run(() =>
        {
            // A modal page covers everything below it, so the top of the modal stack wins over the
            // menu's detail.
            Page Page0 = App.Menu0.Navigation.ModalStack.LastOrDefault() ?? App.Menu0.Detail;
            if (Page0 == App.MainCarousel0)
                Page0 = App.MainCarousel0.CurrentPage;
            // Only MainPage, NotePage and PlacePage add a flag; other pages end in a bare space,
            // as in "ProfilePage ", and an open menu adds " +menu", giving "AboutPage  +menu" with
            // two spaces.
            return Page0.GetType().Name + " " + (Page0 == App.MainPage0 ? App.AppF : Page0 == App.NotePage0 ? App.NotePage0.ListF
                : Page0 == App.PlacePage0 ? App.PlacePage0.ContactPlaceF : "") + (App.Menu0.IsPresented ? " +menu" : "");
        });

        [Fact]
        public void EveryMenuRowShowsItsPageWithItsList()
        {
            Start();
            SignUp("ann");

            foreach (var (Title, Page0) in new[] { ("Purpose", "MainPage q"), ("Home", "MainPage l"), ("Top", "NotePage n"),
                ("My Notes", "NotePage l"), ("Saved Notes", "NotePage p"), ("Review Notes", "NotePage q"), ("Liked Notes", "NotePage h"),
                ("Liked Places", "PlacePage h"), ("Weekly Places", "PlacePage p"), ("Timeline Places", "PlacePage c"),
                ("Local Places", "PlacePage i"), ("Block", "BlockPage "), ("About", "AboutPage "), ("Settings", "SettingsPage ") })
            {
                AccountTests.MenuPick(Title);
                // The title is put on both sides so a failure names the row that went wrong.
                Assert.Equal(Title + ": " + Page0, Title + ": " + Front());
            }
        }

        [Fact]
        public void TabBarAndHeaderButtonsGoWhereTheySay()
        {
            Start();
            SignUp("ann");
            Do("type", "Tap to send", "hello nearby");
            // The sent message becomes the note tapped near the end to reach its chat.
            Do("tap", "send_black");

            Do("tap", "search_black");
            Assert.StartsWith("PlacePage", Front());
            Do("tap", "profile_black");
            Assert.Equal("ProfilePage ", Front());
            Do("tap", "message_black");
            Assert.StartsWith("NotePage", Front());
            Do("tap", "home_black");
            Assert.Equal("MainPage l", Front());
            Do("tap", "menu_black");
            Assert.Equal("MainPage l +menu", Front());

            // Back after each BackF a page sets: "m" (About), "a" (own profile's settings), "o" (a profile over the notes), "n" (a note's chat).
            AccountTests.MenuPick("About");
            Do("tap", "back_black");
            // Back from About opens the menu rather than leaving the page.
            Assert.Equal("AboutPage  +menu", Front());
            Phone.Do("menu");
            Do("tap", "close_black");
            Assert.Equal("MainPage l", Front());

            Do("tap", "profile_black");
            Do("tap", "[tap] Settings");
            Assert.Equal("SettingsPage ", Front());
            Do("tap", "back_black");
            Assert.Equal("ProfilePage ", Front());

            Do("tap", "message_black");
            Do("tap", "[tap] ann");
            Assert.Equal("ProfilePage ", Front());
            Do("tap", "back_black");
            // Back from a profile opened from the notes returns to the notes.
            Assert.Equal("NotePage n", Front());

            Do("tap", "hello nearby");
            Assert.Equal("MainPage l", Front());
            // Back from a note's chat returns to the notes.
            Do("tap", "back_black");
            Assert.Equal("NotePage n", Front());
        }

        // About

        /// <summary>The "questions answered" counter on the screen.</summary>
        static int Count()
        {
            // The number sits on the line before the one holding "questions answered"; separators
            // are stripped, so 5,012 reads as 5012.
            Match M = Regex.Match(Phone.Screen(), @"\[label\] ([\d,.]+)\s*\n.*questions answered");
            Assert.True(M.Success, Phone.Screen());
            return int.Parse(Regex.Replace(M.Groups[1].Value, @"\D", ""));
        }

        [Fact]
        public void AboutShowsVersionBuildAndATickingCounter()
        {
            Start();
            SignUp("ann");
            Call("AppServiceSet", "Key", App.KeyMethod, "Table", "Status", "Query", "", "Data", "Cnt_Total|int32|5000|Cnt_Rate|double|10");

            string Screen0 = AccountTests.MenuPick("About");
            Assert.Matches(@"\[label\] \w+ 2\.0", Screen0);
            Assert.Contains(App.Build, Screen0);
            int Count0 = Count();
            // From a total of 5000 at a rate of 10, the first reading is expected between 5010 and
            // 5030, and 1.5 s later it must have grown.
            Assert.InRange(Count0, 5010, 5030);
            Thread.Sleep(1500);
            Assert.True(Count() > Count0);
        }

        [Fact]
        public void AboutCounterStartsAfreshOnEachVisit()
        {
            Start();
            SignUp("ann");
            Call("AppServiceSet", "Key", App.KeyMethod, "Table", "Status", "Query", "", "Data", "Cnt_Total|int32|0|Cnt_Rate|double|1000");

            AccountTests.MenuPick("About");
            Thread.Sleep(2500);
            Do("tap", "close_black");
            AccountTests.MenuPick("About");
            // With a rate of 1000, a counter that kept running through the 2.5 s away would be
            // past 2000; the range shows it started again from the total on the second visit.
            Assert.InRange(Count(), 1000, 2000);
        }
    }
}
