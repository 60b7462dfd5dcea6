/*
 * Runs a password-reset screen: clicking the forgot button disables it, sends the entered email to
 * the REST service and shows the returned text in the message label. Focusing the email field
 * clears that message and re-enables the button, and the login button switches the menu's detail
 * back to the login page.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials; // DeviceInfo

using Lib;

namespace Local
{    
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ForgotPage : ContentPage
    {
        public ForgotPage()
        {
            InitializeComponent();
            App.PageBeg(this, LanberixImage, null, ForgotButton);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Passes the top safe-area inset only on iOS 11 or later; otherwise the offset is 0.
            App.PageOnAppearing(this, Device.RuntimePlatform == "iOS" && Lib.Lib.ConvertDoubleString(DeviceInfo.VersionString) >= 11  ? On<iOS>().SafeAreaInsets().Top : 0);
        }

        void EmailFocused(object sender, System.EventArgs e)
        {
            MessageLabel.Text = "";
            AppLib.ButtonEnable(ForgotButton);
        }

        void LoginButtonClicked(object sender, System.EventArgs e)
        {
            App.Menu0.Detail = App.LoginPage0;
            App.Menu0.Detail.Focus();
        }
        
        async void ForgotButtonClicked(object sender, System.EventArgs e)
        {
            AppLib.ButtonDisable(ForgotButton);
            // The button stays disabled after the reply until the email field is focused again.
            MessageLabel.Text = await Forgot(EmailEntry.Text);
        }

        async Task<String> Forgot(string Email)
        {
            RestService.RestService rs = new RestService.RestService(Constants.UrlRest);
            // A null email is sent as an empty, URI-escaped parameter.
            List<String> resultForgot = await rs.Get("AppServiceForgot", "Email=" + Uri.EscapeDataString(Email ?? ""));
            // Index 1 is read, so two or more elements are required; a one-element reply gets the
            // failure text.
            if (resultForgot != null && resultForgot.Count > 1)
            {

                return resultForgot[1] ;
            }
            return "Send password failed" ;
        }


    }
}
