// Stands in for Xam.Plugin.Geolocator (Plugin.Geolocator): the phone's position. It is the
// device's LOCAL_LATITUDE/LOCAL_LONGITUDE (read at first use); the device's `move` calls
// CrossGeolocator.Move, which raises PositionChanged while listening, as does every MinimumTime
// of listening (a fix arrives even when the phone has not moved). No position = unavailable.
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;

namespace Plugin.Geolocator.Abstractions
{
    public class Position
    {
        public Position()
        {
        }

        public Position(double Latitude, double Longitude)
        {
            this.Latitude = Latitude;
            this.Longitude = Longitude;
        }

        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public DateTimeOffset Timestamp { get; set; }
    }

    public class PositionEventArgs : EventArgs
    {
        public PositionEventArgs(Position Position)
        {
            this.Position = Position;
        }

        public Position Position { get; }
    }

    public enum ActivityType { Other, AutomotiveNavigation, Fitness, OtherNavigation }

    public class ListenerSettings
    {
    }

    public interface IGeolocator
    {
        double DesiredAccuracy { get; set; }
        bool IsGeolocationAvailable { get; }
        bool IsGeolocationEnabled { get; }
        bool IsListening { get; }
        Task<Position> GetPositionAsync(TimeSpan? Timeout = null, CancellationToken? Token = null, bool IncludeHeading = false);
        Task<bool> StartListeningAsync(TimeSpan MinimumTime, double MinimumDistance, bool IncludeHeading = false, ListenerSettings ListenerSettings = null);
        event EventHandler<PositionEventArgs> PositionChanged;
    }
}

namespace Plugin.Geolocator
{
    public static class CrossGeolocator
    {
        public static IGeolocator Current => Geolocator0;

        static DeviceGeolocator Geolocator0 = new DeviceGeolocator();

        /// <summary>The device moved: the new position, raised as PositionChanged while listening.</summary>
        public static void Move(double Latitude, double Longitude) => Geolocator0.Move(Latitude, Longitude);

        /// <summary>A fresh start of the device: no listener, the position read again from the environment.</summary>
        public static void Reset()
        {
            Geolocator0.Timer0?.Dispose();
            Geolocator0 = new DeviceGeolocator();
        }
    }

    class DeviceGeolocator : IGeolocator
    {
        Position Position0;
        bool ReadF;
        internal Timer Timer0;
        SynchronizationContext Context0;

        public double DesiredAccuracy { get; set; } = 100;
        /// <summary>
        /// Both report only whether the device has a position, where the plugin reports the
        /// location hardware and whether location is turned on.
        /// </summary>
        public bool IsGeolocationAvailable => Get() != null;
        public bool IsGeolocationEnabled => Get() != null;
        public bool IsListening { get; private set; }
        public event EventHandler<PositionEventArgs> PositionChanged;

        Position Get()
        {
            if (!ReadF)
            {
                ReadF = true;
                if (double.TryParse(Environment.GetEnvironmentVariable("LOCAL_LATITUDE"), NumberStyles.Float, CultureInfo.InvariantCulture, out double Latitude)
                    && double.TryParse(Environment.GetEnvironmentVariable("LOCAL_LONGITUDE"), NumberStyles.Float, CultureInfo.InvariantCulture, out double Longitude))
                    Position0 = new Position(Latitude, Longitude);
            }
            return Position0 == null ? null : new Position(Position0.Latitude, Position0.Longitude) { Timestamp = DateTimeOffset.Now };
        }

        /// <summary>
        /// Timeout, Token and IncludeHeading are ignored and the answer comes at once, where the
        /// plugin waits for a fix and honours the timeout and cancellation.
        /// </summary>
        public Task<Position> GetPositionAsync(TimeSpan? Timeout = null, CancellationToken? Token = null, bool IncludeHeading = false) =>
            Task.FromResult(Get());

        /// <summary>
        /// MinimumDistance, IncludeHeading and ListenerSettings are ignored here, where the plugin
        /// filters updates by the distance moved.
        /// </summary>
        public Task<bool> StartListeningAsync(TimeSpan MinimumTime, double MinimumDistance, bool IncludeHeading = false, ListenerSettings ListenerSettings = null)
        {
            IsListening = true;
            Context0 = SynchronizationContext.Current;
            Timer0 = new Timer(x => Context0?.Post(y => Fix(), null), null, MinimumTime, MinimumTime);
            return Task.FromResult(true);
        }

        public void Move(double Latitude, double Longitude)
        {
            ReadF = true;
            Position0 = new Position(Latitude, Longitude);
            Fix();
        }

        void Fix()
        {
            if (IsListening && Get() != null)
                PositionChanged?.Invoke(this, new PositionEventArgs(Get()));
        }
    }
}
