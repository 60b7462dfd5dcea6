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

            Assert.Same(App.LoginPage0, Phone.Run(() => App.Menu0.Detail));
            Assert.Contains("Login", Phone.Screen());
        }
    }
}
