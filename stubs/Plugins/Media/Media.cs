// Stands in for Xam.Plugin.Media (Plugin.Media): the phone's gallery and camera. Both give the
// image file the device was handed (`photo PATH` sets CrossMedia.NextPhoto), copied into the
// device's data folder as the real plug-in copies a picked file; with none they return null,
// as when the user cancels.
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media.Abstractions
{
    public enum PhotoSize { Small, Medium, Large, Full }

    public class PickMediaOptions
    {
        public PhotoSize PhotoSize { get; set; }
        public bool RotateImage { get; set; }
    }

    public class StoreCameraMediaOptions
    {
        public string Directory { get; set; }
        public string Name { get; set; }
        public PhotoSize PhotoSize { get; set; }
        public bool SaveToAlbum { get; set; }
        public bool RotateImage { get; set; }
    }

    public class StoreVideoOptions : StoreCameraMediaOptions
    {
    }

    public class MediaFile
    {
        public MediaFile(string Path)
        {
            this.Path = Path;
        }

        public string Path { get; }

        public Stream GetStream() => new MemoryStream(File.ReadAllBytes(Path));

        // The photos handed to the device are upright already.
        public Stream GetStreamWithImageRotatedForExternalStorage() => GetStream();
    }

    public interface IMedia
    {
        Task<bool> Initialize();
        bool IsCameraAvailable { get; }
        bool IsPickPhotoSupported { get; }
        bool IsTakePhotoSupported { get; }
        bool IsTakeVideoSupported { get; }
        Task<MediaFile> PickPhotoAsync(PickMediaOptions Options = null);
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions Options);
        Task<MediaFile> TakeVideoAsync(StoreVideoOptions Options);
    }
}

namespace Plugin.Media
{
    public static class CrossMedia
    {
        /// <summary>The file the next pick or camera shot gives (set by the device); consumed by it.</summary>
        public static string NextPhoto;

        public static IMedia Current { get; } = new DeviceMedia();
    }

    class DeviceMedia : IMedia
    {
        public Task<bool> Initialize() => Task.FromResult(true);
        public bool IsCameraAvailable => true;
        public bool IsPickPhotoSupported => true;
        public bool IsTakePhotoSupported => true;
        public bool IsTakeVideoSupported => true;

        public Task<MediaFile> PickPhotoAsync(PickMediaOptions Options = null) => Task.FromResult(Next(null));

        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions Options) => Task.FromResult(Next(Options?.Name));

        public Task<MediaFile> TakeVideoAsync(StoreVideoOptions Options) => Task.FromResult(Next(Options?.Name));

        static MediaFile Next(string Name)
        {
            string Source = CrossMedia.NextPhoto;
            CrossMedia.NextPhoto = null;
            if (string.IsNullOrEmpty(Source))
                return null;

            string Folder = Path.Combine(Plugins.DataFolder.Get(), "photos");
            Directory.CreateDirectory(Folder);
            string Target = Path.Combine(Folder, string.IsNullOrEmpty(Name) ? Path.GetFileName(Source) : Name + Path.GetExtension(Source));
            if (Path.GetFullPath(Source) != Path.GetFullPath(Target))
                File.Copy(Source, Target, true);
            return new MediaFile(Target);
        }
    }
}
