// Stands in for Plugin.FirebasePushNotification: the device's push token (LOCAL_DATA/fcm_token,
// made once at random) and the received/opened events. The device polls the server stand-in's
// push queue for that token and raises the events through Receive and Open.
using System;
using System.Collections.Generic;
using System.IO;

namespace Plugin.FirebasePushNotification
{
    public class FirebasePushNotificationDataEventArgs : EventArgs
    {
        public FirebasePushNotificationDataEventArgs(IDictionary<string, object> Data)
        {
            this.Data = Data;
        }

        public IDictionary<string, object> Data { get; }
    }

    public class FirebasePushNotificationResponseEventArgs : EventArgs
    {
        public FirebasePushNotificationResponseEventArgs(IDictionary<string, object> Data)
        {
            this.Data = Data;
        }

        public IDictionary<string, object> Data { get; }
    }

    public delegate void FirebasePushNotificationDataEventHandler(object Source, FirebasePushNotificationDataEventArgs E);

    public delegate void FirebasePushNotificationResponseEventHandler(object Source, FirebasePushNotificationResponseEventArgs E);

    public interface IFirebasePushNotification
    {
        string Token { get; }
        event FirebasePushNotificationDataEventHandler OnNotificationReceived;
        event FirebasePushNotificationResponseEventHandler OnNotificationOpened;
    }

    public static class CrossFirebasePushNotification
    {
        static DevicePush Push0 = new DevicePush();

        public static IFirebasePushNotification Current => Push0;

        /// <summary>A notification arrived while the app is in front.</summary>
        public static void Receive(IDictionary<string, object> Data) => Push0.Receive(Data);

        /// <summary>The user tapped a notification.</summary>
        public static void Open(IDictionary<string, object> Data) => Push0.Open(Data);

        /// <summary>A fresh start of the device: nothing subscribed.</summary>
        public static void Reset() => Push0 = new DevicePush();
    }

    class DevicePush : IFirebasePushNotification
    {
        static readonly object Lock0 = new object();

        public event FirebasePushNotificationDataEventHandler OnNotificationReceived;
        public event FirebasePushNotificationResponseEventHandler OnNotificationOpened;

        public string Token
        {
            get
            {
                lock (Lock0)
                {
                    string FileName = Path.Combine(Plugins.DataFolder.Get(), "fcm_token");
                    if (!File.Exists(FileName))
                        File.WriteAllText(FileName, Guid.NewGuid().ToString("N"));
                    return File.ReadAllText(FileName).Trim();
                }
            }
        }

        public void Receive(IDictionary<string, object> Data) =>
            OnNotificationReceived?.Invoke(this, new FirebasePushNotificationDataEventArgs(Data));

        public void Open(IDictionary<string, object> Data) =>
            OnNotificationOpened?.Invoke(this, new FirebasePushNotificationResponseEventArgs(Data));
    }
}
