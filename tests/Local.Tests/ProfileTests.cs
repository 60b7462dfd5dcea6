/*
 * Checks the profile screens. On ann's own profile it checks names, counts and events built from
 * server activity. On another user's profile it checks the menu and buttons. It also checks
 * blocking, which must hide the blocked users' notes and messages and be kept on the server.
 * Server state is seeded through Web before a screen is opened, and Phone.Run reads app state such
 * as the current conversation id.
 */
using System.Linq;
using System.Text.RegularExpressions;
using LocalDevice;
using Xunit;

namespace Local.Tests
{
    public class ProfileTests : Jobs
    {
        const double Lat = 40.7128, Lon = -74.0060;

        /// <summary>The number shown above a profile count's name ("hearts", "views"...).</summary>
        static string Count(string S, string Name) => Regex.Match(S, @"\[label\] (\S+)\n\s*\d+ \[label\] " + Name + "\n").Groups[1].Value;

        [Fact]
        public void OwnProfileShowsNamesCountsAndEventsOfHeartsAndMessages()
        {
            StartAs("ann");
            string Ann = UserId, Bob = Web.User(Url, "bob", 40.7130, -74.0055);
            // The settings Data string is a run of name|type|value triples, which make the profile
            // show "Ann Lee" and "Acme".
            Web.Get(Url, "AppServiceSettingsSet", "Key", App.KeyMethod, "UserId", Ann, "User0", "ann", "Data", "First_Name|string|Ann|Last_Name|string|Lee|Company|string|Acme");
            Web.Photo(Url, "PHOTO1_384_256_Large.png");
            // A photo message from ann to bob ('c' marks a contact message); its id ties bob's
            // reply and heart to it.
            string ChatId = Web.Chat(Url, Ann, "ann", "my photo", Lat, Lon, "c", Bob, Image: "PHOTO1_384_256_Large.png");
            Web.Get(Url, "AppServiceLocalCustomerWait_B", "ChatId", ChatId, "UserId", Bob);
            Web.Reply(Url, ChatId, Bob, "bob", "nice photo");
            // bob buys hearts first and then sends one to ann on this message.
            Web.Get(Url, "AppServiceLocalHeartBuy", "Key", App.KeyMethod, "UserId", Bob, "UserName", "bob", "ProductF", "0", "Count", "10", "AmountTotal", "1");
            Web.Get(Url, "AppServiceLocalHeartAdd", "AppF", "l", "ProfileId", Ann, "ProfileUserName", "ann", "ChatId", ChatId, "UserId", Bob, "UserName", "bob", "UserPhoto", "", "Comment", "my photo", "MessageId", "M1");

            string S = Act("tap", "profile_black");
            Assert.Contains("[label] Ann Lee", S);
            Assert.Contains("[label] Acme", S);
            // Count reads the label line just above each name. For "[label] 1" followed by "  12
            // [label] hearts" it returns "1", and it returns "" when nothing matches.
            Assert.Equal(new[] { "1", "1", "1", "1" }, new[] { "hearts", "views", "messages", "photos" }.Select(x => Count(S, x)));

            S = On("tap", "[tap] Events");
            Assert.Contains("| bob | Sent a heart | my photo |", S);
            Assert.Contains("| bob | New message | nice photo |", S);

            // Opening the reply event switches to MainPage showing the reply, and Back returns to
            // the profile.
            S = Tap("New message | nice photo");
            Assert.Contains("== MainPage", S);
            Assert.Contains("[label] nice photo", S);
            Assert.Contains("== ProfilePage", On("tap", "[tap] back_black_96.png"));
        }

        [Fact]
        public void EventOpensItsChatInAModalAndLeavesTheHomeChat()
        {
            StartAs("ann");
            string Bob = Web.User(Url, "bob", 40.7130, -74.0055);
            On("tap", "[tap] Local");
            Act("type", "Tap to ask", "Where can I park");
            Act("tap", "send_black");
            // SessionConversationId is read on the app's side; a non-empty value means the
            // question started a conversation.
            string Question = Phone.Run(() => App.MainPage0.SessionConversationId);
            Assert.NotEqual("", Question);
            // bob's reply creates the New message event opened below.
            Web.Reply(Url, Question, Bob, "bob", "Behind the mall");

            Act("tap", "profile_black");
            On("tap", "[tap] Events");
            string S = Tap("New message | Behind the mall");
            Assert.Contains("== MainPage", S);
            // The event opens the QA chat, and the session conversation id must still be the
            // question's afterwards.
            Assert.Contains("[label] QA", S);
            Assert.Contains("[label] Behind the mall", S);
            Assert.Equal(Question, Phone.Run(() => App.MainPage0.SessionConversationId));
        }

        [Fact]
        public void AnotherUsersProfileAndItsButtons()
        {
            StartAs("ann");
            string Bob = Web.User(Url, "bob", 40.7130, -74.0055);
            Web.Chat(Url, Bob, "bob", "bob says hi", 40.7130, -74.0055);

            Act("tap", "message_black");
            On("tap", "[tap] Nearby");
            string S = On("tap", "[tap] bob");
            Assert.Contains("== ProfilePage", S);
            Assert.Contains("[label] bob", S);
            // Events shows on ann's own profile but not on bob's.
            Assert.DoesNotContain("[tap] Events", S);

            // The menu's choices come back in braces, with Cancel last.
            Assert.Contains("{Share | Copy Link | Block | Report | Cancel}", On("tap", "[tap] more_black_96.png"));
            Assert.Contains("[share] https://share.example", Act("answer Share"));
            On("tap", "[tap] more_black_96.png");
            Assert.Contains("[clipboard] https://share.example", Act("answer Copy Link"));
            On("tap", "[tap] more_black_96.png");
            Assert.Contains("[email] to report@support.example", Act("answer Report"));

            // + Contact turns into - Contact, and the phone stores the contact under bob's id with
            // his name.
            Assert.Contains("[tap] - Contact", On("tap", "[tap] + Contact"));
            Assert.Equal("bob", Phone.Run(() => LocalLib.ContactGet(Bob)?.Name));
            Assert.Contains(" is not installed", On("tap", "[tap] Video"));
            Act("answer OK");

            // Message opens a chat with bob on MainPage.
            S = On("tap", "[tap] Message");
            Assert.Contains("== MainPage", S);
            Assert.Contains("[label] bob", S);
        }

        [Fact]
        public void BlockedUsersStayOutOfChatNotesAndEventsAndComeBackAfterLogin()
        {
            StartAs("ann");
            string Ann = UserId, Bob = Web.User(Url, "bob", 40.7130, -74.0055), Carl = Web.User(Url, "carl", 40.7135, -74.0050);
            Web.Chat(Url, Bob, "bob", "bob says hi", 40.7130, -74.0055);
            Web.Chat(Url, Carl, "carl", "carl says hi", 40.7135, -74.0050);
            Web.Chat(Url, Bob, "bob", "bob to ann", 40.7130, -74.0055, "c", Ann);

            Act("tap", "message_black");
            On("tap", "[tap] Nearby");
            // Blocking from the note's action list hides the note at once.
            On("tap", "[label] bob says hi");
            Assert.DoesNotContain("bob says hi", On("tap", "[action] Block"));

            Act("tap", "message_black");
            On("tap", "[tap] Nearby");
            // carl is blocked through his profile menu, the second route.
            On("tap", "[tap] carl");
            On("tap", "[tap] more_black_96.png");
            Act("answer Block");
            On("tap", "[tap] back_black_96.png");

            // With both users blocked, neither note is listed, and bob's message to ann is left
            // out of her events.
            string S = On("tap", "[tap] Nearby");
            Assert.DoesNotContain("says hi", S);
            Act("tap", "profile_black");
            Assert.DoesNotContain("bob to ann", On("tap", "[tap] Events"));

            Act("menu");
            Act("scroll", "[list]");
            // In the menu's block list the first clear image is bob's row, so only bob is
            // unblocked.
            S = On("row", "[row] Block");
            Assert.Contains("| bob | Blocked", S);
            Assert.Contains("| carl | Blocked", S);
            S = On("tap", "[tap] clear_black_96.png");
            Assert.DoesNotContain("| bob | Blocked", S);

            // A fresh login reads the block list from the server: bob's unblock was saved and carl
            // stays blocked.
            Start();
            Act("type", "(Username)", "ann");
            Act("type", "(Password)", "pw");
            Act("tap", "Login");
            Act("menu");
            Act("scroll", "[list]");
            S = On("row", "[row] Block");
            Assert.DoesNotContain("| bob | Blocked", S);
            Assert.Contains("| carl | Blocked", S);
        }
    }
}
