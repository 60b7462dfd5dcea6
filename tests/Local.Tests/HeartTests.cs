/*
 * Checks giving a heart on another user's message. With none owned, the prompt buys hearts only
 * when the billing plugin reports payment; a later tap spends one, moving counts from giver to
 * receiver on the server and leaving the heart pink after the chat is read again.
 */
using System;
using System.Linq;
using LocalDevice;
using Xunit;

namespace Local.Tests
{
    public class HeartTests : UserHarness
    {
        /// <summary>The heart line of the message row holding Row.</summary>
        static string Heart(string Screen0, string Row)
        {
            // Lines from the one holding Row on; First throws if no heart line follows.
            var Lines = Screen0.Split('\n').SkipWhile(x => !x.Contains(Row)).ToList();
            return Lines.First(x => x.Contains("like_"));
        }

        [Fact]
        public void HeartGivenAfterHeartsAreBoughtAndKept()
        {
            Known("ann");
            using OtherPhone Bob = OtherPhone.SignedUp(Url, "bob", ChatTests.BobLat, ChatTests.BobLon);
            Chat.Send("who knows?");
            Chat.WaitFor(Bob, "[push] ann: who knows?");
            Bob.Do("tap", "[push] ann: who knows?");
            Chat.Send(Bob, "good answer");
            // N is the heart line's first word, the number that is tapped to give a heart.
            string N = Heart(Chat.WaitFor("[label] good answer"), "| good answer").Trim().Split(' ')[0];
            string Counts() => string.Join(",", Chat.Rows(Url, "select User0, Count_Heart_Net, Count_Heart_Buy, Count_Heart_Send, Count_Heart_Receive from Users order by User0"));

            // No hearts to give: the purchase prompt; the store answers unpaid, so nothing is bought.
            Assert.Contains("[alert] You have no hearts to give", Phone.Do("tap " + N));
            Phone.Do("answer Purchase");
            // Quantity choice 0 buys 10 hearts, as the counts after payment show.
            Do("pick", "Select the quantity", "0");
            Assert.Contains("like_gray", Heart(Do("tap", "[button] OK"), "| good answer"));
            Assert.Equal("ann|0|0|0|0,bob|0|0|0|0", Counts());

            // PayF is static, so the finally clears it even if a step fails, keeping later tests
            // unpaid.
            Plugin.InAppBilling.CrossInAppBilling.PayF = true;
            try
            {
                Phone.Do("tap " + N);
                Phone.Do("answer Purchase");
                Do("pick", "Select the quantity", "0");
                Do("tap", "[button] OK");
            }
            finally
            {
                Plugin.InAppBilling.CrossInAppBilling.PayF = false;
            }
            Assert.Equal("ann|10|10|0|0,bob|0|0|0|0", Counts());

            Assert.Contains("like_pink", Heart(Phone.Do("tap " + N), "| good answer"));
            // One heart given: ann's net falls from 10 to 9 and her sent count becomes 1, while
            // bob's net and received counts rise to 1.
            Assert.Equal("ann|9|10|1|0,bob|1|0|0|1", Counts());
            Assert.Equal(new[] { "ann|h", "bob|l" }, Chat.Rows(Url, "select u.User0, e.EventF from Event e join Users u on u.User_Id=e.Profile_Id where e.EventF in ('h','l') order by u.User0"));

            // The chat read again shows the message still hearted.
            Do("tap", "[tap] New");
            Chat.Send(Bob, "thanks");
            Chat.WaitFor("[push] bob: thanks");
            Assert.Contains("like_pink", Heart(Do("tap", "[push] bob: thanks"), "| good answer"));
        }
    }
}
