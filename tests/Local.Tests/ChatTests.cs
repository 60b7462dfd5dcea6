using LocalDevice;
using Xunit;

namespace Local.Tests
{
    public class ChatTests : Harness
    {
        [Fact]
        public void PublicMessageReachesUserInRange()
        {
            Start();
            SignUp("ann");
            using OtherPhone Bob = OtherPhone.SignedUp(Url, "bob", "40.7130", "-74.0055");

            Do("type", "Tap to send", "hello nearby");
            string S = Do("tap", "send_black");
            System.Console.WriteLine(S);
            string B = Bob.Do("show");
            for (int i = 0; i < 20 && !B.Contains("[push]"); i++) { System.Threading.Thread.Sleep(500); B = Bob.Do("show"); }
            System.Console.WriteLine(B);
            B = Bob.Do("tap", "[push]");
            System.Console.WriteLine(B);
            Assert.Contains("hello nearby", B);
        }
    }
}
