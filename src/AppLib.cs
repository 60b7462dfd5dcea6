using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Essentials;

namespace Local
{
    /// <summary>
    /// Helpers the pages share: reading a row of fields from the server, haptics, buttons, the
    /// header blur, the wait image and what the app asks of the phone.
    /// </summary>
    public static class AppLib
    {
        static List<Image> WaitImageList = new List<Image>();

        /// <summary>
        /// Reads the fields flagged for reading (column 4) of one row of Table into column 3 of A;
        /// true when the server found the row.
        /// </summary>
        public static async Task<bool> Get(object[,] A, string Table, string Query)
        {
            try
            {
                RestService.RestService RestService0 = new RestService.RestService(Constants.UrlRest);
                List<string> ReturnA = await RestService0.Get("AppServiceGet_A", "Key=" + App.KeyMethod + "&Query=select " + Lib.Lib.StrListCol(A) + " from " + Table + " where " + Query + "&Data=" + Lib.Lib.StrListColTyp(A) + "&F=");

                if (ReturnA != null && ReturnA.Count > 1 && ReturnA[0] == "True")
                {
                    Lib.Lib.StrListVal(ref A, ReturnA[1]);
                    return true;
                }
            }
            catch { }

            return false;
        }

        public static void HapticLight()
        {
            DependencyService.Get<Interface0>().Haptic("i", "l");
        }

        public static void HapticHeavy()
        {
            DependencyService.Get<Interface0>().Haptic("i", "h");
        }

        public static void ButtonEnable(Button Button0)
        {
            Button0.IsEnabled = true;
            Button0.Opacity = 1;
        }

        public static void ButtonDisable(Button Button0)
        {
            Button0.IsEnabled = false;
            Button0.Opacity = 0.5;
        }

        /// <summary>
        /// Puts the header's backdrop of Height into BlurStackLayout0, in the header style picked
        /// in the settings: "0" light, "1" extra light, "2" dark.
        /// </summary>
        public static void BlurStackLayoutAdd(StackLayout BlurStackLayout0, int Height, string HeaderStyle)
        {
            BlurStackLayout0.Children.Clear();
            BlurStackLayout0.Children.Add(new BlurStackLayout { HeightRequest = Height, Opacity = HeaderStyle == "1" ? 0.7 : 0.9, BackgroundColor = HeaderStyle == "2" ? Color.Black : Color.White });
        }

        public static string StrLabel(string Text)
        {
            return Text;
        }

        public static async Task ClipboardSet(string Text, string Tag)
        {
            await Clipboard.SetTextAsync(Tag + Text);
        }

        public static void OpenUri(string Uri0)
        {
            Device.OpenUri(new Uri(Uri0));
        }

        /// <summary>
        /// Shows the image full screen; a tap closes it.
        /// </summary>
        public static void ImageView(string ImageUrl)
        {
            Image Image0 = new Image { Source = ImageUrl, Aspect = Aspect.AspectFit };
            TapGestureRecognizer Tap = new TapGestureRecognizer();
            Tap.Tapped += (s, e) => App.Menu0.Detail.Navigation.PopModalAsync();
            Image0.GestureRecognizers.Add(Tap);

            App.Menu0.Detail.Navigation.PushModalAsync(new ContentPage { BackgroundColor = Color.Black, Content = Image0 });
        }

        public static void PushWait(Image WaitImage, string ModeF)
        {
            WaitImage.IsVisible = true;
            WaitImageList.Add(WaitImage);
        }

        public static void PopWaitAll()
        {
            foreach (Image WaitImage in WaitImageList)
                WaitImage.IsVisible = false;

            WaitImageList.Clear();
        }
    }
}
