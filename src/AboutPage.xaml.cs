/*
 * Shows build details and a running counter that estimates a live total from one REST snapshot. On
 * appearing, the page fetches a total and a per-second rate, then a one-second timer adds elapsed
 * seconds times the rate to that total. The static count fields are shared between the fetch and
 * the timer callback, and the timer stops when the page disappears.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using Lib;

namespace Local
{
    // Implements AboutPage

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AboutPage : ContentPage
    {
        // Variables

        public static double CntRate;
        public static double CntSec;
        /// <summary>
        /// Static, so a new page instance starts with the last fetched values until its own fetch
        /// returns.
        /// </summary>
        public static double CntTotal;

        // Constructor

        public AboutPage()
        {
            InitializeComponent();

            VersionLabel.Text = "Weegy 2.0";
            BuildLabel.Text = App.Build;
            CopyrightLabel.Text = "© " + DateTime.Now.Year + " Contoso Ltd";
        }

        // Handle when the page is shown

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The top inset is read only on iOS 11 or later; elsewhere the offset is 0.
            double safeTopOffset = Device.RuntimePlatform == "iOS" && Lib.Lib.ConvertDoubleString (Xamarin.Essentials.DeviceInfo.VersionString) >= 11 ? this.On<Xamarin.Forms.PlatformConfiguration.iOS>().SafeAreaInsets().Top : 0.0;
            App.PageOnAppearing(this, safeTopOffset);

            // Get data

            CountGet();

            // CountGet is not awaited, so ticks can arrive before its data and show the previous
            // or zero count.
            Lib.Lib.TimerStart(CountSet, 1000);
        }

        // Handle when the page is hidden

        protected override void OnDisappearing()
        {
            // Reset

            Lib.Lib.TimerStop();
        }

        // Handle when the user clicks on the Close button

        private void CloseButtonClicked(object sender, EventArgs e)
        {
            App.Menu0.Detail = App.MainCarousel0;
            App.MainCarousel0.CurrentPage = App.MainPage0;
        }

        // Handle when the user clicks on the Back button

        private void BackButtonClicked(object sender, EventArgs e)
        {
            // Reset

            App.BackF = "m";
            Menu.GoBack();
        }

        // Get the count

        private async void CountGet()
        {
            // Get the data

            RestService.RestService restService = new RestService.RestService(Constants.UrlRest);

            List<string> ReturnA = await restService.Get("AppServiceGet_A", 
                "Key=" + App.KeyMethod + 
                "&Query=select Cnt_Total,Cnt_Rate from Status&Data=Cnt_Total|int32|Cnt_Rate|double&F=");

            // On success, ReturnA[1] holds the row, with columns in the order of the select:
            // total, then rate.
            if (ReturnA != null && ReturnA.Count > 0 && ReturnA[0] == "True")
            {
                // Convert

                string[] Cols = ReturnA[1].Split(new[] { "[c]" }, StringSplitOptions.None);

                // Set

                CntTotal = Lib.Lib.ConvertIntString(Cols[0]);
                CntRate = Lib.Lib.ConvertDoubleString(Cols[1]);
                // Restarting the seconds makes the estimate grow again from the fresh total.
                CntSec = 0;

                // Show

                CountSet1();
            }
        }

        // Handle when the timer elapses

        public void CountSet(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Show

            CountSet1();
        }

        // Show the count

        public void CountSet1()
        {
            // Inc

            CntSec++;

            // Show

            Device.BeginInvokeOnMainThread(() =>
            {
                // For example, total 1000, rate 2.5 and 3 seconds give 1007.5, which the cast
                // truncates to 1007. The timer fires off the UI thread, so the label is set on the
                // main thread.
                CountLabel.Text = Lib.Lib.StrComma((int)(CntTotal + CntSec * CntRate));
            });
        }
    }
}
