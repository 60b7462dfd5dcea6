/*
 * Handles the login screen: the constructor and appearing handler pass layout work to App helpers,
 * and the side buttons swap App.Menu0's Detail to other pages. Pressing login disables the button,
 * sends the credentials to the REST "AppServiceLogin" call, then loads that user's settings. Only
 * when both steps succeed does it record the user in App and Settings, reset cached list flags and
 * show the main carousel. A failure shows a message, and the button stays disabled until an entry
 * regains focus.
 */
using Local.Helpers;
using Plugin.FirebasePushNotification;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace Local
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        public LoginPage()
        {
            InitializeComponent();

            App.PageBeg(this, LanberixImage, null, LoginButton);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The iOS safe-area top inset is used only when running on iOS with a parsed OS
            // version of 11 or more; otherwise the offset is 0.
            double SafeTop = (Device.RuntimePlatform == "iOS" && Lib.Lib.ConvertDoubleString(Xamarin.Essentials.DeviceInfo.VersionString) >= 11)
                ? On<Xamarin.Forms.PlatformConfiguration.iOS>().SafeAreaInsets().Top
                : 0;
            App.PageOnAppearing(this, SafeTop, null, null, null, null);
        }

        private void UsernameFocused(object sender, EventArgs e)
        {
            MessageLabel.Text = "";
            AppLib.ButtonEnable(LoginButton);
        }

        private void PasswordFocused(object sender, EventArgs e)
        {
            MessageLabel.Text = "";
            AppLib.ButtonEnable(LoginButton);
        }

        private void ForgotButtonClicked(object sender, EventArgs e)
        {
            App.Menu0.Detail = App.ForgotPage0;
            App.Menu0.Detail.Focus();
        }

        private void SignupButtonClicked(object sender, EventArgs e)
        {
            App.Menu0.Detail = App.SignupPage0;
            App.Menu0.Detail.Focus();
        }

        private async void LoginButtonClicked(object sender, EventArgs e)
        {
            AppLib.ButtonDisable(LoginButton);
            bool LoggedIn = await Login(UsernameEntry.Text, PasswordEntry.Text);
            // The password is cleared whether or not the login succeeded.
            PasswordEntry.Text = string.Empty;
            if (LoggedIn)
            {
                App.Menu0.Detail = App.MainCarousel0;
                App.MainCarousel0.CurrentPage = App.MainPage0;
            }
            else
            {
                MessageLabel.Text = "Login failed";
            }
        }

        public async Task<bool> Login(string User0,string Password)
        {
            bool Return = false;
            // Resetting the flag first means a failed attempt leaves the app logged out, even
            // after an earlier successful login.
            App.LoginF = false;
            if (!string.IsNullOrEmpty(User0) && !string.IsNullOrEmpty(Password)) {
                RestService.RestService Rest0 = new RestService.RestService(Constants.UrlRest);
                List<string> ReturnA = await Rest0.Get("AppServiceLogin", "User0=" + Uri.EscapeDataString(User0) + "&Password=" + Uri.EscapeDataString(Password));
                // The first returned element must be exactly "True", and the second element is
                // taken as the user id.
                bool Next= (ReturnA!=null && ReturnA.Count!=0 && ReturnA[0]== "True");
                if(Next){
                    Next =await SettingsGet(ReturnA[1]);
                }
                if (Next)
                {
                    App.LoginF = true;
                    App.UserName = User0;
                    App.UserId = ReturnA[1];
                    // Reads cell [19,3] of App.SettingsA, which SettingsGet has just filled.
                    App.UserPhoto = (string)App.SettingsA[19, 3];
                    Settings.User0 = User0;
                    Settings.Password = Password;
                    Settings.UserId = ReturnA[1];
                    App.ProfilePage0.ProfileLib0.ListF = null;
                    App.BlockPage0.BlockListF = "0";
                    App.PlacePage0.ContactListF = "0";
                    App.PlacePage0.PlaceListF = "0";
                    Return = true;
                }
            }
            return Return;
        }

        public async Task<bool> SettingsGet(string UserId) {
            // Single quotes are doubled so the id fits inside the quoted filter, and a null id
            // becomes an empty string.
            return (await AppLib.Get(App.SettingsA, "Users", "User_Id='" + (UserId ?? "").Replace("'", "''") + "'"));
        }
    }
}
