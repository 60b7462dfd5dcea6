/*
 * Creates an account and then signs the new user in. SignupButtonClicked checks that username,
 * password and email are filled, disables the button, sends the account fields under a new id from
 * CreateKey1(16) to the server's settings call, and on success logs in through the login page's
 * Login and shows the carousel on the main page. Any failure is written to MessageLabel, and
 * EntryFocused clears it and enables the button again.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials; // DeviceInfo

namespace Local
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SignupPage : ContentPage
    {
        public SignupPage()
        {
            InitializeComponent();
            // Null for the app frame, so only the logo and the sign-up button take the app's
            // colour.
            App.PageBeg(this, LanberixImage, null, SignupButton);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The safe-area top inset is read only on iOS 11 or later; on other devices 0 is
            // passed as the top.
            App.PageOnAppearing(this, Device.RuntimePlatform == "iOS" && Lib.Lib.ConvertDoubleString(DeviceInfo.VersionString) >= 11 ? On<iOS>().SafeAreaInsets().Top : 0);
        }

        void EntryFocused(object sender, EventArgs e)
        {
            MessageLabel.Text = "";
            AppLib.ButtonEnable(SignupButton);
        }

        void LoginButtonClicked(object sender, EventArgs e)
        {
            App.Menu0.Detail = App.LoginPage0;
            App.Menu0.Detail.Focus();
        }

        async void SignupButtonClicked(object sender, EventArgs e)
        {
            string User0 = UsernameEntry.Text, Password = PasswordEntry.Text, Email = EmailEntry.Text;
            if (string.IsNullOrWhiteSpace(User0) || string.IsNullOrWhiteSpace(Password) || string.IsNullOrWhiteSpace(Email))
            {
                MessageLabel.Text = "Please fill in username, password and email";
                return;
            }

            // The button stays disabled after a request; focusing a field enables it again.
            AppLib.ButtonDisable(SignupButton);

            // The account is created by the same call SettingsPage.SettingsSet makes, for a new id
            // and only the account fields.
            string UserId = Lib.MyMiscCrypto.CreateKey1(16);
            RestService.RestService Rest0 = new RestService.RestService(Constants.UrlRest);
            // Data holds name|type|value triples and is escaped as a single parameter, so its bars
            // stay inside it.
            List<string> ReturnA = await Rest0.Get("AppServiceSettingsSet",
                "Key=" + App.KeyMethod +
                "&UserId=" + UserId +
                "&User0=" + Uri.EscapeDataString(User0) +
                "&Password=" + Uri.EscapeDataString(Password) +
                "&Email=" + Uri.EscapeDataString(Email) +
                "&Table=Users&Query=User_Id='" + UserId + "'" +
                "&Data=" + Uri.EscapeDataString("User0|string|" + User0 + "|Password|string|" + Password + "|Email|string|" + Email)
            );
            if (ReturnA == null || ReturnA.Count == 0 || ReturnA[0] != "True")
            {
                // The server's second entry says why (e.g. a name already taken).
                MessageLabel.Text = ReturnA != null && ReturnA.Count > 1 ? ReturnA[1] : "Sign up failed";
                return;
            }

            // The name and password read before the request are used here; the password entry is
            // cleared whether the login succeeds or not.
            bool LoggedIn = await App.LoginPage0.Login(User0, Password);
            PasswordEntry.Text = string.Empty;
            if (LoggedIn)
            {
                // The same switch LoginStored makes after a stored login succeeds.
                App.Menu0.Detail = App.MainCarousel0;
                App.MainCarousel0.CurrentPage = App.MainPage0;
            }
            else
            {
                MessageLabel.Text = "Login failed";
            }
        }
    }
}
