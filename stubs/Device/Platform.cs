// Stands in for Xamarin.Forms' platform part on an Android phone (what Forms.Init sets up).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace LocalDevice
{
    /// <summary>
    /// Xamarin.Forms' platform services, as a phone's Forms.Init sets them (an Android phone):
    /// the main thread is the UiLoop, timers post to it, animations run on a virtual clock.
    /// </summary>
    class PlatformServices : IPlatformServices
    {
        readonly UiLoop Loop;
        readonly HashSet<Timer> Timers = new HashSet<Timer>();

        public PlatformServices(UiLoop Loop)
        {
            this.Loop = Loop;
        }

        public bool IsInvokeRequired => !Loop.IsLoopThread;

        /// <summary>
        /// This is always Light, whereas an Android phone reports Dark when the system's night mode
        /// is on.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        // The work of a phone switched off (a timer its app left running) stays with that phone, as it
        // would end with its process.
        public void BeginInvokeOnMainThread(Action Action0) => (UiLoop.Owner.Value ?? Loop).Post(_ => Action0(), null);

        public Ticker CreateTicker() => new VirtualTicker(Loop);

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string Input) => GetMD5Hash(Input);

        public string GetMD5Hash(string Input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(Input))).ToLowerInvariant();

        public double GetNamedSize(NamedSize Size, Type TargetElementType, bool UseOldSizes)
        {
            switch (Size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 12;
                case NamedSize.Medium: return 16;
                case NamedSize.Large: return 20;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 18;
                case NamedSize.Caption: return 12;
                case NamedSize.Header: return 28;
                default: return 14;
            }
        }

        public Color GetNamedColor(string Name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri Uri0, CancellationToken Token)
        {
            using (var Client = new HttpClient())
                return new MemoryStream(await Client.GetByteArrayAsync(Uri0, Token));
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => new Store();

        /// <summary>
        /// Only prints the address, whereas Android starts an activity that opens it in another
        /// app.
        /// </summary>
        public void OpenUriAction(Uri Uri0) => Phone.Print("[open] " + Uri0);

        public void StartTimer(TimeSpan Interval, Func<bool> Callback)
        {
            Timer Timer0 = null;
            Timer0 = new Timer(_ => Loop.Post(__ =>
            {
                if (Callback())
                    Timer0.Change(Interval, Timeout.InfiniteTimeSpan);
                else
                {
                    lock (Timers)
                        Timers.Remove(Timer0);
                    Timer0.Dispose();
                }
            }, null));
            lock (Timers)
                Timers.Add(Timer0);
            Timer0.Change(Interval, Timeout.InfiniteTimeSpan);
        }

        public void QuitApplication() => Phone.Print("[quit] the app asked to quit");

        /// <summary>
        /// Every view measures 100 by 20 whatever its content and constraints, whereas a phone
        /// measures the native control.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement View, double WidthConstraint, double HeightConstraint) =>
            new SizeRequest(new Size(100, 20));
    }

    /// <summary>The app's isolated storage (UriImageSource's cache): a folder in the device's data folder.</summary>
    class Store : IIsolatedStorageFile
    {
        static string Full(string Path0) => Path.Combine(Environment.GetEnvironmentVariable("LOCAL_DATA") ?? Path.Combine(Path.GetTempPath(), "local-device"), "store", Path0);

        public Task CreateDirectoryAsync(string Path0) => Task.FromResult(Directory.CreateDirectory(Full(Path0)));

        public Task<bool> GetDirectoryExistsAsync(string Path0) => Task.FromResult(Directory.Exists(Full(Path0)));

        public Task<bool> GetFileExistsAsync(string Path0) => Task.FromResult(File.Exists(Full(Path0)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string Path0) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(Path0))));

        public Task<Stream> OpenFileAsync(string Path0, FileMode Mode, FileAccess Access) => Task.FromResult<Stream>(File.Open(Full(Path0), Mode, Access));

        public Task<Stream> OpenFileAsync(string Path0, FileMode Mode, FileAccess Access, FileShare Share) => Task.FromResult<Stream>(File.Open(Full(Path0), Mode, Access, Share));
    }

    /// <summary>A phone's screen: 360 x 640, portrait.</summary>
    class PhoneInfo : Xamarin.Forms.Internals.DeviceInfo
    {
        public PhoneInfo()
        {
            CurrentOrientation = DeviceOrientation.Portrait;
        }

        /// <summary>
        /// The screen is a fixed 1080 x 1920 at scale 3, whereas a phone reads the metrics of its
        /// own display.
        /// </summary>
        public override Size PixelScreenSize => new Size(1080, 1920);
        public override Size ScaledScreenSize => new Size(360, 640);
        public override double ScalingFactor => 3;
    }

    /// <summary>Animation frames posted back to back on the loop, 16 ms of virtual time each.</summary>
    class VirtualTicker : Ticker
    {
        readonly UiLoop Loop;
        bool OnF, PostedF;

        public VirtualTicker(UiLoop Loop)
        {
            this.Loop = Loop;
        }

        protected override void EnableTimer()
        {
            OnF = true;
            if (!PostedF)
            {
                PostedF = true;
                Loop.Post(Frame, null);
            }
        }

        protected override void DisableTimer() => OnF = false;

        /// <summary>
        /// Each frame advances animations by 16 ms as soon as the loop runs it, not at the
        /// display's rate, so animations finish in loop time rather than wall time.
        /// </summary>
        void Frame(object State)
        {
            PostedF = false;
            if (!OnF)
                return;
            SendSignals(16);
            if (OnF && !PostedF)
            {
                PostedF = true;
                Loop.Post(Frame, null);
            }
        }
    }

    class SystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>Application.Properties, kept for the run.</summary>
    class Properties : IDeserializer
    {
        IDictionary<string, object> Saved = new Dictionary<string, object>();

        public Task<IDictionary<string, object>> DeserializePropertiesAsync() =>
            Task.FromResult<IDictionary<string, object>>(new Dictionary<string, object>(Saved));

        public Task SerializePropertiesAsync(IDictionary<string, object> Properties0)
        {
            Saved = new Dictionary<string, object>(Properties0);
            return Task.CompletedTask;
        }
    }
}
