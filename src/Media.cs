/*
 * Obtains a photo or video from the device, resizes it into a large stream and an optional small
 * stream, and uploads them to an Amazon S3 bucket. The pick and capture methods store the chosen
 * file in MediaFile0. FileGet then fills MediaStreamLarge and MediaStreamSmall and returns a name
 * that carries the image's width and height. UploadFileAll uploads whichever streams are non-empty
 * under that name. Because these fields are static, the steps must run in this order for one file
 * at a time.
 */
using System;
using System.Net.Http;
using System.IO;

using Xamarin.Forms;
using Lib;
using Plugin.Media;
using Plugin.Media.Abstractions;
using System.Threading.Tasks;
using Amazon.S3.Transfer;
using Amazon.S3;
using Amazon.Runtime;

namespace Local
{
    class Media
    {
        HttpClient Client;

        /// <summary>
        /// FileGet1 takes the extension for its name from this field, so it must be set before
        /// FileGet runs.
        /// </summary>
        public static MediaFile MediaFile0;
        public static Stream MediaStreamLarge;
        public static Stream MediaStreamSmall;

        public Media()
        {
            Client = new HttpClient();
            Client.MaxResponseContentBufferSize = 256000;
        }

        /// <summary>
        /// Needs a seekable stream, since it rewinds it and sizes the buffer from Length. Read may
        /// return fewer bytes than asked, so the loop keeps filling from the current offset.
        /// </summary>
        public static byte[] ToByteArray(Stream stream)
        {
            stream.Position = 0;
            byte[] buffer = new byte[stream.Length];
            int totalBytesCopied = 0;
            while (totalBytesCopied < stream.Length)
                totalBytesCopied += stream.Read(buffer, totalBytesCopied, Convert.ToInt32(stream.Length) - totalBytesCopied);
            return buffer;
        }

        /// <summary>
        /// Retries FileGet1 up to 10 times, until the large stream is non-empty and, when SizeSmall
        /// is non-zero, the small one is too. If every attempt fails, the name from the last
        /// attempt is still returned, so callers must check the streams.
        /// </summary>
        public static string FileGet(MediaFile ImageMediaFile, double SizeLarge, double SizeSmall)
        {
            string Filename = "";

            for (int i = 0; i < 10; i++)
            {
                Filename = FileGet1(ImageMediaFile, SizeLarge, SizeSmall);
                if (MediaStreamLarge != null)
                {
                    if (MediaStreamLarge.Length > 0)
                    {
                        if (SizeSmall == 0 || (MediaStreamSmall != null && MediaStreamSmall.Length > 0))
                        {
                            break;
                        }
                    }
                }
            }

            return Filename;
        }

        /// <summary>
        /// Makes one attempt. A non-zero SizeLarge resizes the rotated image; a zero SizeLarge uses
        /// the rotated stream as is. A SizeSmall resize of the large bytes runs when SizeSmall is
        /// non-zero, and also when SizeLarge is zero, to obtain the dimensions. The small stream is
        /// kept only for a non-zero SizeSmall.
        /// </summary>
        public static string FileGet1(MediaFile ImageMediaFile, double SizeLarge, double SizeSmall)
        {
            double Width = 0;
            double Width1 = 0;
            double Width2 = 0;

            double Height = 0;
            double Height1 = 0;
            double Height2 = 0;

            string Filename;

            byte[] ImageByte0 = null;

            // The words Width and Height are replaced below by the measured numbers. For example,
            // key K, width 800, height 600 and a .jpg file give K_800_600_Large.jpg.
            Filename = MyMiscCrypto.CreateKey1(16) + "_Width_Height_Large" + System.IO.Path.GetExtension(MediaFile0.Path);

            try
            {
                //Large

                if (SizeLarge != 0)
                {
                    Stream ImageStreamMain1 = ImageMediaFile.GetStreamWithImageRotatedForExternalStorage();
                    ImageStreamMain1.Position = 0;
                    // Width1 and Height1 are read back through their ref parameters and name the
                    // file when SizeLarge is non-zero.
                    ImageByte0 = DependencyService.Get<Interfaces.IMedia>().ResizeImage(ref Width1, ref Height1, ImageMediaFile.Path,
                                                                                        ToByteArray(ImageStreamMain1), SizeLarge, 0, "1");
                    ImageStreamMain1.Dispose();

                    MediaStreamLarge = new MemoryStream(ImageByte0);
                }
                else
                {
                    MediaStreamLarge = ImageMediaFile.GetStreamWithImageRotatedForExternalStorage();
                }

                //Small

                if (SizeSmall != 0 || SizeLarge == 0)
                {
                    MediaStreamLarge.Position = 0;
                    // Works from the large bytes, so with both sizes set the small image comes
                    // from the already resized large one.
                    ImageByte0 = DependencyService.Get<Interfaces.IMedia>().ResizeImage(ref Width2,
                                                                                        ref Height2, ImageMediaFile.Path, ToByteArray(MediaStreamLarge),
                                                                                        SizeSmall, 0, "0");
                }

                if (SizeSmall != 0)
                {
                    MediaStreamSmall = new MemoryStream(ImageByte0);
                }
                else
                {
                    MediaStreamSmall = null;
                }


            }
            catch (Exception e)
            {
                // No stream of an earlier image is kept for this one.
                MediaStreamLarge = null;
                MediaStreamSmall = null;
            }

            // After a failed attempt all dimensions stay 0, which gives a name such as
            // K_0_0_Large.
            if (SizeLarge != 0)
            {
                Height = Height1;
                Width = Width1;
            }
            else
            {
                Height = Height2;
                Width = Width2;
            }

            // Invariant culture keeps a dot as the decimal separator, so the name reads back the
            // same on any device locale.
            Filename = Filename.Replace("Width", Width.ToString(System.Globalization.CultureInfo.InvariantCulture));
            Filename = Filename.Replace("Height", Height.ToString(System.Globalization.CultureInfo.InvariantCulture));

            return Filename;
        }

        /// <summary>
        /// Reads back FileGet1's naming, taking the values Lib.Lib.StrGet returns for indexes 0 and
        /// 1 between '_' marks as width and height. It returns true only when both are non-zero, so
        /// a K_0_0 name gives false.
        /// </summary>
        public static bool FileWidthHeight(ref double Width, ref double Height, string Filename)
        {
            Width = 0;
            Height = 0;

            string val = Lib.Lib.StrGet(Filename, "_", "_", 0);
            if (val != null)
            {
                Width = Lib.Lib.ConvertDoubleString(val);
            }

            val = Lib.Lib.StrGet(Filename, "_", "_", 1);
            if (val != null)
            {
                Height = Lib.Lib.ConvertDoubleString(val);
            }

            if (Width != 0 && Height != 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// A failed initialization and a picker error both show the permission alert and return
        /// null, while an unsupported device returns null silently.
        /// </summary>
        public async Task<MediaFile> PickPhoto()
        {
            try
            {
                await CrossMedia.Current.Initialize();
            }
            catch
            {
                await App.MainPage0.DisplayAlert("", "Please allow photo access for Weegy in your phone Settings", "OK");
                return null;
            }

            if (!CrossMedia.Current.IsPickPhotoSupported)
            {
                return null;
            }

            try
            {
                MediaFile0 = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions { PhotoSize = Plugin.Media.Abstractions.PhotoSize.Medium, RotateImage = true });
            }
            catch
            {
                await App.MainPage0.DisplayAlert("", "Please allow photo access for Weegy in your phone Settings", "OK");
                return null;
            }

            if (MediaFile0 == null)
                return null;

            return MediaFile0;
        }

        public async Task<MediaFile> TakePhoto()
        {
            await CrossMedia.Current.Initialize();

            if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
            {
                return null;
            }

            try
            {
                MediaFile0 = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                {
                    Directory = "Weegy",
                    Name = MyMiscCrypto.CreateKey1(16),
                    PhotoSize = Plugin.Media.Abstractions.PhotoSize.Medium, SaveToAlbum = true, RotateImage = true
                });
            }
            catch
            {
                await App.MainPage0.DisplayAlert("", "Please allow camera access for Weegy in your phone Settings", "OK");
                return null;
            }

            if (MediaFile0 == null)
                return null;

            return MediaFile0;
        }

        public async Task<MediaFile> TakeVideo()
        {
            await CrossMedia.Current.Initialize();

            if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakeVideoSupported)
            {
                return null;
            }

            try
            {
                MediaFile0 = await CrossMedia.Current.TakeVideoAsync(new StoreVideoOptions
                {
                    Directory = "Weegy",
                    Name = MyMiscCrypto.CreateKey1(16),
                    PhotoSize = Plugin.Media.Abstractions.PhotoSize.Medium,
                    SaveToAlbum = true,
                    RotateImage = true
                });
            }
            catch
            {
                await App.MainPage0.DisplayAlert("", "Please allow camera access for Weegy in your phone Settings", "OK");
                return null;
            }

            if (MediaFile0 == null)
                return null;

            return MediaFile0;
        }

        /// <summary>
        /// Uploads the small stream first, under the same name with _Large changed to _Small, and
        /// then the large one. A missing or empty stream is skipped and counts as success.
        /// </summary>
        public async Task<bool> UploadFileAll(string Folder, string Filename)
        {
            bool Rt0 = true;
            bool Rt1 = true;

            //Small
            if (MediaStreamSmall != null && MediaStreamSmall.Length > 0)
            {
                MediaStreamSmall.Position = 0;
                Rt0 = await UploadFile(MediaStreamSmall, Folder, Filename.Replace("_Large", "_Small"));
            }

            //Large
            if (MediaStreamLarge != null && MediaStreamLarge.Length > 0)
            {
                MediaStreamLarge.Position = 0;
                Rt1 = await UploadFile(MediaStreamLarge, Folder, Filename);
            }

            return Rt0 && Rt1;
        }

        /// <summary>
        /// Makes up to 10 attempts with no delay between them and stops at the first success.
        /// </summary>
        public async Task<bool> UploadFile(Stream ImageStream0, string Folder, string Filename)
        {
            for (int i = 0; i < 10; i++)
            {
                if (await UploadFile1(ImageStream0, Folder, Filename)) return true;
            }

            return false;
        }

        /// <summary>
        /// Creates a new client on every attempt. ToByteArray rewinds the source, so each retry
        /// sends the whole stream again. Success also requires that the uploaded object is found
        /// over HTTP afterwards, and any exception gives false.
        /// </summary>
        public async Task<bool> UploadFile1(Stream ImageStream0, string Folder, string Filename)
        {
            try
            {
                var credentials = new BasicAWSCredentials(Constants.AwsKey, Constants.AwsPass);
                using var client = new AmazonS3Client(credentials, Amazon.RegionEndpoint.USEast1);
                using var transferUtility = new TransferUtility(client);

                Stream Stream1 = new MemoryStream(Media.ToByteArray(ImageStream0));
                Stream1.Position = 0;

                // The bucket is the text after the last '/' of Constants.UrlAws, so a URL ending
                // in /b gives b. The key Folder/Filename is the same path checked below.
                var uploadRequest = new TransferUtilityUploadRequest
                {
                    BucketName = Constants.UrlAws.Substring(Constants.UrlAws.LastIndexOf('/') + 1),
                    Key = Folder + "/" + Filename,
                    InputStream = Stream1
                };

                await transferUtility.UploadAsync(uploadRequest);

                if (Lib.Lib.HttpExist(Constants.UrlAws + "/" + Folder + "/" + Filename))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        public static Size GetImageSize(string fileName)
        {
            return new Size(0, 0);
        }
    }
}
