/*
 * Covers the question-and-answer chat on the Local tab. It checks a new question pushed to a
 * nearby expert on a second phone, a stored answer reused for a repeated question, the expert
 * timeout, a question sent without a location, and a question the server refuses. Chat sends
 * messages, waits for screen text and reads server rows. Reflection and Phone.Run change app state
 * to shorten a timer or swap the service key.
 */
using System.Reflection;
using LocalDevice;
using Xunit;

namespace Local.Tests
{
    public class QaTests : UserHarness
    {
        [Fact]
        public void QuestionAnsweredByAnExpertThenAFollowUp()
        {
            // ann is signed in, and bob runs on a second phone near her that is disposed at the
            // end of the test.
            Known("ann");
            using OtherPhone Bob = OtherPhone.SignedUp(Url, "bob", ChatTests.BobLat, ChatTests.BobLon);
            Do("tap", "[tap] Local");
            // A new question gets the expert-help reply, and bob's phone receives it as a push.
            Assert.Contains("I need help from an expert", Chat.Send("Where is the best pizza?"));

            Chat.WaitFor(Bob, "[push] ann: Where is the best pizza?");
            // Tapping the push opens the question on bob's phone, and ann is told an expert
            // accepted it.
            Assert.Contains("[label] Where is the best pizza?", Bob.Do("tap", "[push] ann: Where is the best pizza?"));
            Assert.Contains("An expert has accepted your question", Chat.WaitFor("An expert has accepted"));
            Chat.Send(Bob, "Joe's on Main Street");
            Assert.Contains("[label] Joe's on Main Street", Chat.WaitFor("[label] Joe's on Main Street"));

            // A follow-up after the answer reaches bob's screen.
            Chat.Send("Is it open on Sunday?");
            Assert.Contains("[label] Is it open on Sunday?", Chat.WaitFor(Bob, "[label] Is it open on Sunday?"));
        }

        [Fact]
        public void LiveExpertAskedForThenTheExpertTimeout()
        {
            // bob answered carl's question as an expert; ann asks it again and gets his answer at once.
            string Bob = Web.User(Url, "bob", 40.7130, -74.0055), Carl = Web.User(Url, "carl", 40.7130, -74.0055);
            // carl's question, answered by bob, is the stored answer that ann's question should
            // match.
            Web.Reply(Url, Web.Question(Url, Carl, "carl", "Anyone awake?"), Bob, "bob", "Yes, right here.");
            // Draining bob's queued pushes now means any later push comes from ann.
            Push(Bob);
            Known("ann");
            Do("tap", "[tap] Local");
            // Extra spaces and different letter case still match carl's question, so the answer
            // comes at once and no expert is asked for.
            Chat.Send(" anyone AWAKE? ");
            string S = Chat.WaitFor("[label] Yes, right here.");
            Assert.Contains("[label] Yes, right here.", S);
            Assert.DoesNotContain("I need help from an expert", S);

            // Asking for a live expert anyway pushes the question to bob, polled through Push, and
            // the conversation's Rating reads -1.
            Assert.Contains("Please hold on while I contact an expert.", Do("tap", "Click here for a live expert."));
            Assert.Contains("anyone AWAKE?", Until(() => Push(Bob), x => x.Contains("anyone AWAKE?")));
            Assert.Equal(new[] { "-1" }, Chat.Rows(Url, "select Rating from Conversations where Customer_Name='ann'"));

            // The expert timer (100 s) runs out now.
            var Clock = typeof(App).Assembly.GetType("Lib.Lib").GetField("Clock", BindingFlags.NonPublic | BindingFlags.Static);
            // Clock is the app's private static timer in Lib.Lib. A 100 ms interval makes it fire
            // at once. Within 5000 ms the status must be Inactive and the conversation must be in
            // Archive_Conversations.
            Phone.Run(() => ((System.Timers.Timer)Clock.GetValue(null)).Interval = 100);
            Assert.True(Phone.WaitFor(() => App.MainPage0.CustomerStatusAction == "Inactive", 5000));
            Assert.Single(Chat.Rows(Url, "select Conversation_Id from Archive_Conversations"));
        }

        /// <summary>Takes the pushes queued for a user made by Web.User.</summary>
        string Push(string UserId) => new System.Net.Http.HttpClient().GetStringAsync(Url + "/push/token-" + UserId).Result;

        [Fact]
        public void QuestionTypedWithoutLocationIsSent()
        {
            // Although the phone gives no location, the question goes out: the alert is dismissed,
            // the question shows, and it is stored exactly once.
            Known("ann", null, null);
            Do("tap", "[tap] Local");
            Chat.Send("Can I ask without a location?");
            Chat.WaitFor("[alert] Please enable location");
            Phone.Do("answer OK");

            Assert.Contains("[label] Can I ask without a location?", Chat.WaitFor("[label] Can I ask without a location?"));
            Assert.Single(Chat.Rows(Url, "select Conversation_Id from Conversations where Conversation_Text='Can I ask without a location?'"));
        }

        [Fact]
        public void QuestionRefusedByTheServerEndsTheChatAndTellsTheUser()
        {
            Known("ann");
            Do("tap", "[tap] Local");
            Phone.Run(() => Constants.KeyService = "wrong"); // the server answers "Error"
            // The finally puts the key back, so a failing assertion cannot leave the wrong key for
            // later tests.
            try
            {
                Assert.Contains("[alert] Unable to send message", Chat.Send("Refused?"));
            }
            finally
            {
                Phone.Run(() => Constants.KeyService = Constants.KeyService1 + Constants.KeyService2);
            }
            // The refused send also ends the chat, leaving the status Inactive.
            Assert.Equal("Inactive", Phone.Run(() => App.MainPage0.CustomerStatusAction));
        }
    }
}
