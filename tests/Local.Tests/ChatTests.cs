/*
 * Drives chats between this process's phone and other phones started for other users, checking
 * what each screen shows and the rows the server keeps. Chat holds the shared steps: sending,
 * polling a screen for text, picking a range step, finding a line number under a row and reading
 * query rows. UserHarness registers a user straight on the service and stores its login before
 * starting the phone, so each test begins logged in. The tests rely on Bob's fixed position to be
 * inside or outside the chosen range.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using LocalDevice;
using Xunit;

namespace Local.Tests
{
    /// <summary>Steps the chat tests share: sending, waiting for what another phone shows, the server's rows.</summary>
    public static class Chat
    {
        /// <summary>Types Text into the entry of this process's phone and taps send.</summary>
        public static string Send(string Text)
        {
            Harness.Do("type", "[editor]", Text);
            return Harness.Do("tap", "send_black");
        }

        public static string Send(OtherPhone Phone0, string Text)
        {
            Phone0.Do("type", "[editor]", Text);
            return Phone0.Do("tap", "send_black");
        }

        /// <summary>The other phone's screen once it shows Text (else the last screen).</summary>
        public static string WaitFor(OtherPhone Phone0, string Text)
        {
            string S = Phone0.Do("show");
            // At most 40 waits of 250 ms, about 10 s; on timeout the last screen comes back, so
            // the caller's assertion is what fails.
            for (int i = 0; i < 40 && !S.Contains(Text); i++) { Thread.Sleep(250); S = Phone0.Do("show"); }
            return S;
        }

        /// <summary>This process's screen once it shows Text (else the last screen).</summary>
        public static string WaitFor(string Text)
        {
            string S = Phone.Screen();
            for (int i = 0; i < 40 && !S.Contains(Text); i++) { Thread.Sleep(250); S = Phone.Screen(); }
            return S;
        }

        /// <summary>Taps the step Index (0 = 50 ft ... 7 = 100 mi) of the range bar.</summary>
        public static string Range(int Index) => Phone.Do("tap " + (Screen.Num(Phone.Screen(), "[tap] Range") + 1 + Index));

        /// <summary>The number of the first line ending in Label from the line holding Row on.</summary>
        public static int After(string Screen0, string Row, string Label)
        {
            // Only text after the last "\n== " page header is searched, so lines of an earlier
            // page are skipped; with no header LastIndexOf gives -1 and the +1 makes it 0, the
            // whole text.
            string[] Lines = Screen0.Substring(Screen0.LastIndexOf("\n== ", StringComparison.Ordinal) + 1).Split('\n');
            int i = Array.FindIndex(Lines, x => x.Contains(Row));
            while (!Lines[i].TrimEnd().EndsWith(Label, StringComparison.Ordinal)) i++;
            // The line's first word is its number: a line "16 [tap] more_black_96.png" gives 16.
            return int.Parse(Lines[i].Trim().Split(' ')[0]);
        }

        /// <summary>The rows of a query on the server stand-in (its generic read), columns joined with "|".</summary>
        public static List<string> Rows(string Url, string Query)
        {
            List<string> A = new RestService.RestService(Url + "/italkservice.asmx").Get("AppServiceGet_A",
                "Key=" + App.KeyMethod + "&Query=" + System.Net.WebUtility.UrlEncode(Query) + "&Data=&F=e").Result;
            // An answer "True", "ann[c]l[c][r]" becomes "ann|l": [r] splits rows, [c] becomes |
            // and the trailing | is trimmed, which also drops empty last columns. Any answer but
            // True gives an empty list, so a failed query looks like no rows.
            return A.Count > 1 && A[0] == "True" ? A[1].Split("[r]", StringSplitOptions.RemoveEmptyEntries).Select(x => x.Replace("[c]", "|").TrimEnd('|')).ToList() : new List<string>();
        }
    }

    /// <summary>The harness with a user already signed up whose login this phone has stored.</summary>
    public abstract class UserHarness : Harness
    {
        /// <summary>Signs Name up (the call SignupPage makes) and starts this phone, which logs in by itself.</summary>
        protected string Known(string Name, string Latitude = "40.7128", string Longitude = "-74.0060")
        {
            // Sixteen upper-case hex digits from a new GUID serve as the user id.
            string Id = Guid.NewGuid().ToString("N").Substring(0, 16).ToUpperInvariant();
            new RestService.RestService(Url + "/italkservice.asmx").Get("AppServiceSettingsSet", "Key=" + App.KeyMethod + "&UserId=" + Id + "&User0=" + Name
                + "&Password=pw&Email=" + Name + "@example.com&Table=Users&Query=User_Id='" + Id + "'&Data=User0|string|" + Name).Wait();
            string Data = Folder();
            Environment.SetEnvironmentVariable("LOCAL_DATA", Data);
            // The stored name and password must be set before Start, so the app finds a login when
            // it starts.
            Helpers.Settings.User0 = Name;
            Helpers.Settings.Password = "pw";
            // Null coordinates are passed on as they are, which the no-position test uses.
            return Start(Data, Latitude, Longitude);
        }
    }

    public class ChatTests : UserHarness
    {
        public const string BobLat = "40.7130", BobLon = "-74.0055"; // 156 ft from this phone

        [Fact]
        public void PublicMessageInRangeThenRepliesAndLeave()
        {
            Known("ann");
            using OtherPhone Bob = OtherPhone.SignedUp(Url, "bob", BobLat, BobLon);

            // The range arrows wrap: back from 50 ft is 100 mi, on from 100 mi is 50 ft.
            Chat.Range(0);
            Assert.Contains("[tap] 100 mi", Do("tap", "[tap] Range"));
            Assert.Contains("[tap] 50 ft", Do("tap", "[tap] 100 mi"));
            // Bob is beyond 50 ft, so the message reaches no one.
            Assert.Contains("noone is near you", Chat.Send("anyone within fifty feet"));
            Do("tap", "[tap] New");
            // New starts another chat, and step 4, 1 mile, takes Bob in.
            Chat.Range(4);
            Chat.Send("hello within a mile");

            string B = Chat.WaitFor(Bob, "[push] ann: hello within a mile");
            // The fifty-foot message never reached Bob, so his screen holds none of it.
            Assert.DoesNotContain("fifty feet", B);
            B = Bob.Do("tap", "[push] ann: hello within a mile");
            Assert.Contains("[label] hello within a mile", B);
            Assert.Contains("Public message to everyone within 1 mile", B);

            // A reply reaches the open chat; a follow-up goes to the same chat.
            Chat.Send(Bob, "reply while open");
            Assert.Contains("[label] reply while open", Chat.WaitFor("[label] reply while open"));
            Chat.Send("follow-up");
            Assert.Contains("[label] follow-up", Chat.WaitFor(Bob, "[label] follow-up"));

            // A reply's push opened from another page opens the chat.
            Do("tap", "message_black");
            Chat.Send(Bob, "reply while away");
            Chat.WaitFor("[push] bob: reply while away");
            string S = Do("tap", "[push] bob: reply while away");
            Assert.Contains("[label] reply while away", S);
            Assert.Contains("[label] follow-up", S);

            Assert.Contains("== NotePage", Do("tap", "[tap] Leave"));
            // Only ann's chat membership is marked with l, and the main page's status goes back to
            // Inactive.
            Assert.Equal(new[] { "ann|l" }, Chat.Rows(Url, "select u.User0, c.LeaveF from Chat_User c join Users u on u.User_Id=c.User_Id where c.LeaveF<>''"));
            Assert.Equal("Inactive", Phone.Run(() => App.MainPage0.CustomerStatusAction));
        }

        [Fact]
        public void MessageToASelectedPlaceReachesUsersInItsBox()
        {
            Known("ann");
            using OtherPhone Bob = OtherPhone.SignedUp(Url, "bob", BobLat, BobLon);

            // A place saved before: the 500 ft box around this phone.
            Phone.Run(() =>
            {
                App.PlacePage0.PlaceListF = "1";
                // Bob at 40.7130, -74.0055 lies inside this box: 40.7114 to 40.7142 in latitude
                // and -74.0078 to -74.0042 in longitude.
                App.PlacePage0.PlaceList = new ObservableCollection<Place> { new Place { ViewcellF = "p", Name = "Park", Text = "Within 500 feet",
                    RangeLatitudeMin = 40.7114, RangeLatitudeMax = 40.7142, RangeLongitudeMin = -74.0078, RangeLongitudeMax = -74.0042 } };
            });
            Do("tap", "search_black");
            Do("tap", "[tap] Places");
            Phone.Do("tap " + Chat.After(Phone.Screen(), "| Park |", "_36.png"));
            string S = Do("tap", "[tap] Message");
            Assert.Contains("[label] Public message to Park", S);
            Assert.Contains("back_black", S);
            Chat.Send("meet at the park");

            Chat.WaitFor(Bob, "[push] ann: meet at the park");
            Assert.Contains("[label] Public message to Park", Bob.Do("tap", "[push] ann: meet at the park"));
            // Leaving a chat begun from a place returns to the places page, not to the notes page
            // as in the first test.
            Assert.Contains("== PlacePage", Do("tap", "[tap] Leave"));
        }

        [Fact]
        public void NewSwitchAndIntro()
        {
            Known("ann");
            // Send with an empty entry adds no row.
            Assert.DoesNotContain("[row]", Do("tap", "send_black"));

            Chat.Send("hello");
            Assert.Contains("[list] 0 rows", Do("tap", "[tap] New"));

            string S = Do("tap", "[tap] Local");
            Assert.Matches(@"\[label\] Welcome to \w+ QA", S);
            Assert.DoesNotContain("Welcome", Do("tap", "close_black"));
            // Closing hides the welcome text, and add_black brings it back.
            Assert.Matches(@"\[label\] Welcome to \w+ QA", Do("tap", "add_black"));

            Assert.Contains("[label] What is a heart", Chat.Send("What is a heart"));
            // Waits until the question has a conversation id, so the New below ends a started
            // conversation.
            Until(() => Phone.Run(() => App.MainPage0.SessionConversationId), x => x != "");
            Assert.Contains("[list] 0 rows", Do("tap", "[tap] New"));
            // New moves that conversation from Conversations to Archive_Conversations: one
            // archived row, none left.
            Assert.Single(Until(() => Chat.Rows(Url, "select Conversation_Id from Archive_Conversations"), x => x.Count > 0));
            Assert.Empty(Chat.Rows(Url, "select Conversation_Id from Conversations"));
            Assert.Matches(@"\[label\] Welcome to \w+ Local", Do("tap", "[tap] QA"));
        }

        [Fact]
        public void FirstMessageWithoutPositionEndsTheChatAndTellsTheUser()
        {
            // Both coordinates are null, so this phone has no position.
            Known("ann", null, null);
            Chat.Send("no position");
            Chat.WaitFor("[alert] Please enable location");
            Phone.Do("answer OK");

            // After OK the send fails and the chat ends, leaving the status Inactive.
            Assert.Contains("[alert] Unable to send message", Chat.WaitFor("[alert] Unable to send message"));
            Assert.Equal("Inactive", Phone.Run(() => App.MainPage0.CustomerStatusAction));
        }

        [Fact]
        public void MessageMenuActionsAndPrivateMessageFromTheProfile()
        {
            Known("ann");
            using OtherPhone Bob = OtherPhone.SignedUp(Url, "bob", BobLat, BobLon);
            Chat.Send("anyone");
            Chat.WaitFor(Bob, "[push] ann: anyone");
            Bob.Do("tap", "[push] ann: anyone");
            Chat.Send(Bob, "bob here");
            string S = Chat.WaitFor("[label] bob here");
            // The line number of the more button under Bob's message, reused for every menu below.
            int More = Chat.After(S, "| bob here", "more_black_96.png");

            // Each choice taps that button and answers the prompt with Choice.
            string Menu(string Choice) { Phone.Do("tap " + More); return Phone.Do("answer " + Choice); }
            // The shared link carries the conversation id as eight word characters.
            Assert.Matches(@"\[share\] https://share\.example\?ConversationId=\w{8}", Menu("Share"));
            Assert.Contains("[clipboard] https://share.example?ConversationId=", Menu("Copy Link"));
            Assert.Contains("[clipboard] bob here", Menu("Copy Text"));
            Menu("Add to Contacts");
            // After Add to Contacts the same menu offers Remove, and after removing it offers Add
            // again.
            Assert.Contains("Remove from Contacts", Phone.Do("tap " + More));
            Phone.Do("answer Remove from Contacts");
            Assert.Contains("Add to Contacts", Phone.Do("tap " + More));
            Phone.Do("answer Cancel");
            Assert.Contains("[email] to report@support.example", Menu("Report"));
            Assert.Matches(@"\[alert\] \w+ is not installed", Menu("Video Chat with bob"));
            Assert.Contains("[open] " + App.UrlLiveGoogle, Phone.Do("answer OK"));

            // Tapping Bob's name under his message opens his profile, and Message there starts a
            // private chat.
            S = Phone.Do("tap " + Chat.After(Phone.Screen(), "| bob here", "[tap] bob"));
            Assert.Contains("== ProfilePage", S);
            S = Do("tap", "[tap] Message");
            Assert.Contains("[label] bob", S);
            Chat.Send("just for you");
            Chat.WaitFor(Bob, "[push] ann: just for you");
            Assert.Contains("Private message to bob", Bob.Do("tap", "[push] ann: just for you"));
        }

        [Fact]
        public void DeletedMessageShowsToOthersAndBlockedUserStaysOut()
        {
            Known("ann");
            using OtherPhone Bob = OtherPhone.SignedUp(Url, "bob", BobLat, BobLon);
            string S = Chat.Send("oops");
            Phone.Do("tap " + Chat.After(S, "| oops", "more_black_96.png"));
            Assert.Contains("[alert] Delete message?", Phone.Do("answer Delete Message"));
            // Deleting needs a Yes to the confirmation, after which the text shows as [Deleted].
            Assert.Contains("[label] [Deleted]", Phone.Do("answer Yes"));

            Chat.WaitFor(Bob, "[push] ann: oops");
            // The push still quotes oops, but the chat Bob opens shows [Deleted].
            Assert.Contains("[label] [Deleted]", Bob.Do("tap", "[push] ann: oops"));

            Chat.Send(Bob, "what was that");
            S = Chat.WaitFor("[label] what was that");
            Phone.Do("tap " + Chat.After(S, "| what was that", "more_black_96.png"));
            // Blocking Bob removes his message from ann's chat.
            Assert.DoesNotContain("[label] what was that", Phone.Do("answer Block"));
            Chat.Send(Bob, "still there?");
            // The push of Bob's later message still arrives, yet the message is kept out of the
            // chat.
            Assert.DoesNotContain("[label] still there?", Chat.WaitFor("[push] bob: still there?"));
        }
    }
}
