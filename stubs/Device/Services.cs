// Stands in for the app's platform project classes (Interface0, Interfaces.IMedia) on the phone.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Local;
using SkiaSharp;

namespace LocalDevice
{
    /// <summary>
    /// The app's Interface0 on this phone: the permissions the device keeps (all granted until
    /// `revoke NAME`; the refused ones are kept in LOCAL_DATA/revoked across starts, as a phone keeps
    /// them; `grant NAME`), haptics and notification alerts printed, no other app installed.
    /// </summary>
    public class PhoneServices : Interface0
    {
        /// <summary>In PermissionChk's order: camera, microphone, notification, location, contact.</summary>
        public static readonly string[] Names = { "camera", "microphone", "notification", "location", "contact" };

        readonly Dictionary<string, bool> Granted = Names.ToDictionary(x => x, x => true);

        public bool IsGranted(string Name) => Granted[Name];

        static string RevokedFile => Path.Combine(Environment.GetEnvironmentVariable("LOCAL_DATA") is string F && F != "" ? F : Path.Combine(Path.GetTempPath(), "local-device"), "revoked");

        public PhoneServices()
        {
            if (File.Exists(RevokedFile))
                foreach (string Name in File.ReadAllLines(RevokedFile).Where(Granted.ContainsKey))
                    Set(Name, false);
        }

        public void Set(string Name, bool GrantedF)
        {
            Granted[Name] = GrantedF;
            if (Name == "contact")
                Plugin.Contacts.CrossContacts.GrantedF = GrantedF;
            Directory.CreateDirectory(Path.GetDirectoryName(RevokedFile));
            File.WriteAllLines(RevokedFile, Names.Where(x => !Granted[x]));
        }

        void Asked(string Name) => Phone.Print("[permission] the app asks for " + Name + " (" + (Granted[Name] ? "granted" : "revoked") + ")");

        public bool ActionMode() => false;

        public void GoSettings() => Phone.Print("[settings] the app opens the phone's settings");

        public void Haptic(string Type, string Strength) => Phone.Print("[haptic] " + Type + " " + Strength);

        public bool MiscChkApp(string App0) => false;

        public void NotificationAlert(string OnOffF) => Phone.Print("[notification alert] " + (OnOffF == "1" ? "on" : "off"));

        public void NotificationInit() => Phone.Print("[notification] registered");

        public bool PermissionCameraChk() => Granted["camera"];

        public void PermissionCameraReq() => Asked("camera");

        public bool PermissionChk(byte[] ModeF)
        {
            for (int i = 0; i < Names.Length && i < ModeF.Length; i++)
                if (ModeF[i] == '1' && !Granted[Names[i]])
                    return false;
            return true;
        }

        public bool PermissionContactChk() => Granted["contact"];

        public void PermissionContactReq() => Asked("contact");

        public string PermissionLocation() =>
            Granted["location"] && Plugin.Geolocator.CrossGeolocator.Current.IsGeolocationAvailable ? "a" : "x";

        public bool PermissionLocationChk() => Granted["location"];

        public void PermissionLocationReq() => Asked("location");

        public bool PermissionMicrophoneChk() => Granted["microphone"];

        public void PermissionMicrophoneReq() => Asked("microphone");

        public bool PermissionNotificationChk() => Granted["notification"];

        public void PermissionNotificationReq() => Asked("notification");
    }

    /// <summary>The app's Interfaces.IMedia: image resizing with SkiaSharp.</summary>
    public class PhoneMedia : Interfaces.IMedia
    {
        /// <summary>
        /// Scales the image to Size pixels wide keeping its aspect (Size 0: its own size) and encodes
        /// it in the format the path's extension names; Width and Height get the new size.
        /// </summary>
        public byte[] ResizeImage(ref double Width, ref double Height, string Path, byte[] ImageData, double Size, int Quality, string LargeF)
        {
            using (var Bitmap0 = SKBitmap.Decode(ImageData))
            {
                if (Bitmap0 == null)
                    throw new ArgumentException("Not an image: " + Path);

                int Width1 = Size > 0 ? (int)Math.Round(Size) : Bitmap0.Width;
                int Height1 = Math.Max(1, (int)Math.Round((double)Bitmap0.Height * Width1 / Bitmap0.Width));

                using (var Bitmap1 = Bitmap0.Resize(new SKImageInfo(Width1, Height1), new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear)))
                using (var Image0 = SKImage.FromBitmap(Bitmap1))
                using (var Data0 = Image0.Encode(Format(Path), Quality > 0 ? Quality : 90))
                {
                    Width = Width1;
                    Height = Height1;
                    return Data0.ToArray();
                }
            }
        }

        static SKEncodedImageFormat Format(string Path)
        {
            switch (System.IO.Path.GetExtension(Path ?? "").ToLowerInvariant())
            {
                case ".png": return SKEncodedImageFormat.Png;
                case ".webp": return SKEncodedImageFormat.Webp;
                default: return SKEncodedImageFormat.Jpeg;
            }
        }
    }
}
