/*
 * Sends photos from this phone and checks where they end up. A discarded pick is not sent, and a
 * photo without text goes as [Photo]. Small and large copies land in the S3 bucket for the other
 * user, and an unreadable file sends no earlier photo. A chat ended while its photo is in flight
 * leaves nothing in the next chat, and an empty entry still lets a photo go.
 */
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using LocalDevice;
using SkiaSharp;
using Xamarin.Forms;
using Xunit;

namespace Local.Tests
{
    public class MediaTests : UserHarness
    {
        /// <summary>A photo of Width x Height pixels for the device's gallery or camera.</summary>
        static string Photo(int Width, int Height)
        {
            // A single-colour PNG written to photo.png under Folder(); only its size matters to
            // the tests.
            string Path0 = Path.Combine(Folder(), "photo.png");
            using (var Bitmap = new SKBitmap(Width, Height))
            {
                Bitmap.Erase(SKColors.Teal);
                using (var Stream0 = File.OpenWrite(Path0))
                    Bitmap.Encode(Stream0, SKEncodedImageFormat.Png, 100);
            }
            return Path0;
        }

        static SKBitmap FromS3(string Url, string Name) =>
            SKBitmap.Decode(new HttpClient().GetByteArrayAsync(Url + "/app-bucket1/file/" + Name).Result);

        [Fact]
        public void PhotosGoThroughS3ToTheOtherUser()
        {
            Known("ann");
            using OtherPhone Bob = OtherPhone.SignedUp(Url, "bob", ChatTests.BobLat, ChatTests.BobLon);

            // A picked photo that is discarded is not sent.
            Phone.Do("photo " + Photo(1200, 800));
            Do("tap", "photo2_black");
            Do("tap", "close_black");
            Assert.Contains("| text only", Chat.Send("text only"));
            // A camera photo with no text goes as "[Photo]".
            Phone.Do("photo " + Photo(600, 900));
            Do("tap", "camera2_black");
            Assert.Contains("(image) | [Photo]", Do("tap", "send_black"));
            Assert.DoesNotContain("(image) | text only", Phone.Screen());

            Chat.WaitFor(Bob, "[push] ann: [Photo]");
            string B = Bob.Do("tap", "[push] ann: [Photo]");
            Assert.Contains("| text only", B);
            // The small copy keeps the 600 x 900 shape at a scale of 0.64, so it is 384 x 576, and
            // both sizes appear in its name.
            string Small = Regex.Match(B, @"\[tap\] (\w{16}_384_576_Small\.png)").Groups[1].Value;
            Assert.Equal((384, 576), (FromS3(Url, Small).Width, FromS3(Url, Small).Height));
            string Large = Small.Replace("_Small", "_Large");
            // The large copy keeps the camera's 600 x 900.
            Assert.Equal((600, 900), (FromS3(Url, Large).Width, FromS3(Url, Large).Height));
            // Tapping the small image shows the large one.
            Assert.Contains("[tap] " + Large, Bob.Do("tap", Small));
        }

        [Fact]
        public void AnUnreadablePhotoSendsNoEarlierOne()
        {
            Known("ann");
            Phone.Do("photo " + Photo(600, 400));
            Do("tap", "photo2_black");
            Do("tap", "send_black");
            string Broken = Path.Combine(Folder(), "broken.png");
            File.WriteAllText(Broken, "not a picture");
            Phone.Do("photo " + Broken);
            Do("tap", "photo2_black");
            Do("tap", "send_black");

            string Name = Chat.Rows(Url, "select Image_File from Chat_Message order by Id desc limit 1")[0];
            // The last message's file carries 0_0 and has no small copy, so the earlier 600 x 400
            // photo was not sent again.
            Assert.Matches(@"^\w{16}_0_0_Large\.png$", Name);
            Assert.False(new HttpClient().GetAsync(Url + "/app-bucket1/file/" + Name.Replace("_Large", "_Small")).Result.IsSuccessStatusCode);
        }

        [Fact]
        public void PhotoOfAChatEndedBeforeItsReplyIsReleased()
        {
            Known("ann");
            Phone.Do("photo " + Photo(600, 400));
            Do("tap", "photo2_black");
            // Send, then New before the server's reply comes back (both in one turn of the UI thread).
            Phone.Run(() => { App.MainPage0.SendButtonClicked(null, null); App.MainPage0.StartTapped(null, null); });

            // The next chat must show no image, so the reply for the ended chat left nothing
            // behind.
            string S = Chat.Send("next chat");
            Assert.Contains("| next chat", S);
            Assert.DoesNotContain("(image)", S);
        }

        [Fact]
        public void SendStaysOnForAPhotoWithAnEmptyEntry()
        {
            Known("ann");
            Phone.Do("photo " + Photo(600, 400));
            Do("tap", "photo2_black");
            Do("tap", "[editor]");
            // The user leaves the entry empty (the keyboard goes away).
            Phone.Run(() => Entry(App.MainPage0).Unfocus());

            // Send still goes with the photo and shows [Photo] for the empty text.
            Assert.Contains("(image) | [Photo]", Do("tap", "send_black"));
        }

        /// <summary>
        /// Depth-first search of the logical children for the first Editor; null when the tree
        /// holds none.
        /// </summary>
        static Editor Entry(Element Element0) => Element0 as Editor
            ?? ((IElementController)Element0).LogicalChildren.Select(Entry).FirstOrDefault(x => x != null);
    }
}
