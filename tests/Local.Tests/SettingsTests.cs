/*
 * Exercises the settings page. It checks that edits are saved on Back and on Close, that a taken
 * user name is refused, and that the values come back after a fresh login. It checks photo uploads
 * to the storage bucket, clearing them, an unreachable store, and heart purchases and redeeming.
 * Screen text is checked together with Users rows from Web.Select. App constants are swapped
 * inside try/finally so a failure still restores them.
 */
using System.IO;
using System.Linq;
using System.Net.Http;
using LocalDevice;
using SkiaSharp;
using Xunit;

namespace Local.Tests
{
    public class SettingsTests : Jobs
    {
        /// <summary>The button of Element0 (or inside it) showing Text.</summary>
        static Xamarin.Forms.Button Button(Xamarin.Forms.Element Element0, string Text) => Element0 is Xamarin.Forms.Button B && B.Text == Text ? B
            : ((Xamarin.Forms.IElementController)Element0).LogicalChildren.Select(x => Button(x, Text)).FirstOrDefault(x => x != null);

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
            // TypeUnder types into the entry below the label; the ampersand checks that the value
            // survives the server round trip.
            TypeUnder("First name", "Ann & Al");
            TypeUnder("Company", "Acme");
            Act("pick", "[picker] Nearby range", "2");
            // Back saves, so the profile shows the new company straight away.
            S = On("tap", "[tap] back_black_96.png");
            Assert.Contains("== ProfilePage", S);
            Assert.Contains("[label] Acme", S);

            On("tap", "[tap] Settings");
            TypeUnder("Username", "bob");
            // Close checks the user name against the server; bob's name is taken, so an alert
            // shows and the page stays open.
            Assert.Contains("User name bob is already taken", On("tap", "[tap] close_black_96.png"));
            Act("answer OK");
            TypeUnder("Username", "annie");
            Assert.Contains("== MainPage", On("tap", "[tap] close_black_96.png"));

            // After a fresh start and a login with the new name, the saved values show, and the
            // Nearby range picker's "2" reads 500 feet.
            Start();
            Act("type", "(Username)", "annie");
            Act("type", "(Password)", "pw");
            Act("tap", "Login");
            Act("tap", "profile_black");
            S = On("tap", "[tap] Settings");
            Assert.Contains("[entry] annie", S);
            Assert.Contains("[entry] Ann & Al", S);
            Assert.Contains("[entry] Acme", S);
            Assert.Contains("[picker] Nearby range: 500 feet", S);
        }

        [Fact]
        public void PhotosUploadedAndClearedAndHeartsBoughtAndRedeemed()
        {
            string Data = StartAs("ann");
            string Photo = Path.Combine(Data, "photo.png");
            // A 300 by 200 orange PNG is written into the phone's data directory for the photo
            // command to pick.
            using (var Bitmap0 = new SKBitmap(300, 200))
            {
                using (var Canvas = new SKCanvas(Bitmap0))
                    Canvas.Clear(SKColors.Orange);
                File.WriteAllBytes(Photo, SKImage.FromBitmap(Bitmap0).Encode(SKEncodedImageFormat.Png, 90).ToArray());
            }

            Act("tap", "profile_black");
            On("tap", "[tap] Settings");
            Act("photo " + Photo);
            // The first photo fills the cover slot, which then shows a clear image; the second
            // photo goes to the add slot.
            Assert.Contains("[tap] (image) | clear_black_96.png", On("tap", "[tap] Pick a photo | add_black_96.png"));
            Act("photo " + Photo);
            On("tap", "[tap] add_black_96.png");
            // The file names stored in Settings_Image_0 and Settings_Image_1 must both be
            // fetchable from the bucket.
            string Cover = Web.Select(Url, "select Settings_Image_0 from Users where User0='ann'", "Settings_Image_0")[0];
            string User1 = Web.Select(Url, "select Settings_Image_1 from Users where User0='ann'", "Settings_Image_1")[0];
            using (var Client = new HttpClient())
                foreach (string Name in new[] { Cover, User1 })
                    Assert.True(Client.GetAsync(Url + "/app-bucket1/settings/" + Name).Result.IsSuccessStatusCode, Name);

            On("tap", "[tap] back_black_96.png");
            // The profile loads both images from UrlAwsSettings plus the stored name; the Source's
            // text is "Uri: " followed by that address.
            Assert.Equal("Uri: " + Constants.UrlAwsSettings + "/" + Cover, Phone.Run(() => App.ProfilePage0.ProfileImage0.Source?.ToString()));
            Assert.Equal("Uri: " + Constants.UrlAwsSettings + "/" + User1, Phone.Run(() => App.ProfilePage0.ProfileImage1.Source?.ToString()));

            string S = On("tap", "[tap] Settings");
            // Clearing the cover empties Settings_Image_0 on the server.
            Tap("| clear_black_96.png");
            Assert.Equal("", Web.Select(Url, "select Settings_Image_0 from Users where User0='ann'", "Settings_Image_0")[0]);

            // The storage out of reach: the upload is not taken for done.
            try
            {
                // Port 1 on the loopback address refuses the upload, so the app must alert and
                // leave Settings_Image_0 empty; the finally restores the bucket address.
                Phone.Run(() => Constants.UrlAws = "http://127.0.0.1:1/app-bucket1");
                Act("photo " + Photo);
                Assert.Contains("[alert] Could not upload image.", Tap("add_black_96.png"));
                Act("answer OK");
            }
            finally
            {
                Phone.Run(() => Constants.UrlAws = Url + "/app-bucket1");
            }
            Assert.Equal("", Web.Select(Url, "select Settings_Image_0 from Users where User0='ann'", "Settings_Image_0")[0]);

            // OK tapped twice before the quantity page has closed: it closes once.
            Act("tap", "Buy Hearts");
            Act("pick", "Select the quantity", "2");
            // Button searches depth-first, the element before its LogicalChildren, for the modal
            // page's OK. Both clicks run in one Phone.Run, so the second arrives before the page
            // closes, and the app must land on SettingsPage without an error.
            Phone.Run(() =>
            {
                Xamarin.Forms.Button Ok = Button(Xamarin.Forms.Application.Current.MainPage.Navigation.ModalStack.Last(), "OK");
                Ok.SendClicked();
                Ok.SendClicked();
            });
            S = Act("show");
            Assert.DoesNotContain("[error]", S);
            Assert.Contains("== SettingsPage", S);

            // The store answers unpaid: nothing bought, and under 200 hearts no redeeming.
            Assert.Contains("at least 200 hearts", Act("tap", "Tap to Redeem"));
            // Redeeming needs at least 200 hearts. While the store leaves purchases unpaid, buying
            // shows Bought but the count never reaches 300.
            Act("answer OK");
            Act("tap", "Buy Hearts");
            Act("pick", "Select the quantity", "2");
            S = Act("tap", "OK");
            Assert.Contains("[label] Bought\n", S);
            Assert.DoesNotContain("[label] 300", S);
            try
            {
                // PayF makes the store pay, and the same purchase then shows 300 hearts; PayF is
                // reset in finally for the tests that follow.
                Plugin.InAppBilling.CrossInAppBilling.PayF = true;
                Act("tap", "Buy Hearts");
                Act("pick", "Select the quantity", "2");
                Assert.Contains("[label] 300", Act("tap", "OK"));
            }
            finally
            {
                Plugin.InAppBilling.CrossInAppBilling.PayF = false;
            }
            // At 300 hearts redeeming is accepted, the button reads Redeem On, and the server
            // holds Count_Heart_Buy 300.
            Assert.Contains("Your hearts will be redeemed", Act("tap", "Tap to Redeem"));
            Assert.Contains("[tap] Redeem On", Act("answer OK"));
            Assert.Equal("300", Web.Select(Url, "select Count_Heart_Buy from Users where User0='ann'", "Count_Heart_Buy")[0]);
        }
    }
}
