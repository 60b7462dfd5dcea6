using System.IO;
using System.Net.Http;
using LocalDevice;
using SkiaSharp;
using Xunit;

namespace Local.Tests
{
    public class SettingsTests : Jobs
    {
        /// <summary>Types into the entry under a settings label.</summary>
        static string TypeUnder(string Label, string Text) => Act("type " + Below("[label] " + Label) + " " + Text);

        [Fact]
        public void SettingsSavedOnBackAndCloseAndSeenAfterLogin()
        {
            StartAs("ann");
            Web.User(Url, "bob", 40.7130, -74.0055);

            Act("tap", "profile_black");
            string S = On("tap", "[tap] Settings");
            Assert.Contains("[entry] ann@example.com", S);
            TypeUnder("First name", "Ann");
            TypeUnder("Company", "Acme");
            Act("pick", "[picker] Nearby range", "2");
            S = On("tap", "[tap] back_black_96.png");
            Assert.Contains("== ProfilePage", S);
            Assert.Contains("[label] Acme", S);

            On("tap", "[tap] Settings");
            TypeUnder("Username", "bob");
            Assert.Contains("User name bob is already taken", On("tap", "[tap] close_black_96.png"));
            Act("answer OK");
            TypeUnder("Username", "annie");
            Assert.Contains("== MainPage", On("tap", "[tap] close_black_96.png"));

            Start();
            Act("type", "(Username)", "annie");
            Act("type", "(Password)", "pw");
            Act("tap", "Login");
            Act("tap", "profile_black");
            S = On("tap", "[tap] Settings");
            Assert.Contains("[entry] annie", S);
            Assert.Contains("[entry] Ann", S);
            Assert.Contains("[entry] Acme", S);
            Assert.Contains("[picker] Nearby range: 500 feet", S);
        }

        [Fact]
        public void PhotosUploadedAndClearedAndHeartsBoughtAndRedeemed()
        {
            string Data = StartAs("ann");
            string Photo = Path.Combine(Data, "photo.png");
            using (var Bitmap0 = new SKBitmap(300, 200))
            {
                using (var Canvas = new SKCanvas(Bitmap0))
                    Canvas.Clear(SKColors.Orange);
                File.WriteAllBytes(Photo, SKImage.FromBitmap(Bitmap0).Encode(SKEncodedImageFormat.Png, 90).ToArray());
            }

            Act("tap", "profile_black");
            On("tap", "[tap] Settings");
            Act("photo " + Photo);
            Assert.Contains("[tap] (image) | clear_black_96.png", On("tap", "[tap] Pick a photo | add_black_96.png"));
            Act("photo " + Photo);
            On("tap", "[tap] add_black_96.png");
            string Cover = Web.Select(Url, "select Settings_Image_0 from Users where User0='ann'", "Settings_Image_0")[0];
            string User1 = Web.Select(Url, "select Settings_Image_1 from Users where User0='ann'", "Settings_Image_1")[0];
            using (var Client = new HttpClient())
                foreach (string Name in new[] { Cover, User1 })
                    Assert.True(Client.GetAsync(Url + "/app-bucket1/settings/" + Name).Result.IsSuccessStatusCode, Name);

            On("tap", "[tap] back_black_96.png");
            Assert.Equal("Uri: " + Constants.UrlAwsSettings + "/" + Cover, Phone.Run(() => App.ProfilePage0.ProfileImage0.Source?.ToString()));
            Assert.Equal("Uri: " + Constants.UrlAwsSettings + "/" + User1, Phone.Run(() => App.ProfilePage0.ProfileImage1.Source?.ToString()));

            On("tap", "[tap] Settings");
            Tap("| clear_black_96.png");
            Assert.Equal("", Web.Select(Url, "select Settings_Image_0 from Users where User0='ann'", "Settings_Image_0")[0]);

            // The store answers unpaid: nothing bought, and under 200 hearts no redeeming.
            Assert.Contains("at least 200 hearts", Act("tap", "Tap to Redeem"));
            Act("answer OK");
            Act("tap", "Buy Hearts");
            Act("pick", "Select the quantity", "2");
            string S = Act("tap", "OK");
            Assert.Contains("[label] Bought\n", S);
            Assert.DoesNotContain("[label] 300", S);
            try
            {
                Plugin.InAppBilling.CrossInAppBilling.PayF = true;
                Act("tap", "Buy Hearts");
                Act("pick", "Select the quantity", "2");
                Assert.Contains("[label] 300", Act("tap", "OK"));
            }
            finally
            {
                Plugin.InAppBilling.CrossInAppBilling.PayF = false;
            }
            Assert.Contains("Your hearts will be redeemed", Act("tap", "Tap to Redeem"));
            Assert.Contains("[tap] Redeem On", Act("answer OK"));
            Assert.Equal("300", Web.Select(Url, "select Count_Heart_Buy from Users where User0='ann'", "Count_Heart_Buy")[0]);
        }
    }
}
