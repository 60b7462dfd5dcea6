// Stands in for Xam.Plugins.Settings (Plugin.Settings): the app's key/value store, kept in
// LOCAL_DATA/settings.xml so a second start of the device sees what the first stored.
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings.Abstractions
{
    /// <summary>
    /// This stub declares only string, bool and int getters and setters, while Xam.Plugins.Settings
    /// also has overloads for other types and members that remove entries or clear the store.
    /// </summary>
    public interface ISettings
    {
        string GetValueOrDefault(string Key, string DefaultValue);
        bool GetValueOrDefault(string Key, bool DefaultValue);
        int GetValueOrDefault(string Key, int DefaultValue);
        bool AddOrUpdateValue(string Key, string Value);
        bool AddOrUpdateValue(string Key, bool Value);
        bool AddOrUpdateValue(string Key, int Value);
    }
}

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        public static ISettings Current { get; } = new FileSettings();
    }

    class FileSettings : ISettings
    {
        static readonly object Lock0 = new object();

        static string FileName => Path.Combine(Plugins.DataFolder.Get(), "settings.xml");

        string Get(string Key)
        {
            lock (Lock0)
            {
                if (!File.Exists(FileName))
                    return null;
                return XDocument.Load(FileName).Root.Elements("value").FirstOrDefault(x => (string)x.Attribute("key") == Key)?.Value;
            }
        }

        bool Set(string Key, string Value)
        {
            lock (Lock0)
            {
                var Doc = File.Exists(FileName) ? XDocument.Load(FileName) : new XDocument(new XElement("settings"));
                var Element0 = Doc.Root.Elements("value").FirstOrDefault(x => (string)x.Attribute("key") == Key);
                if (Element0 == null)
                    Doc.Root.Add(new XElement("value", new XAttribute("key", Key), Value ?? ""));
                else
                    Element0.Value = Value ?? "";
                Doc.Save(FileName);
                return true;
            }
        }

        public string GetValueOrDefault(string Key, string DefaultValue) => Get(Key) ?? DefaultValue;

        public bool GetValueOrDefault(string Key, bool DefaultValue) => bool.TryParse(Get(Key), out bool Value) ? Value : DefaultValue;

        public int GetValueOrDefault(string Key, int DefaultValue) =>
            int.TryParse(Get(Key), NumberStyles.Integer, CultureInfo.InvariantCulture, out int Value) ? Value : DefaultValue;

        public bool AddOrUpdateValue(string Key, string Value) => Set(Key, Value);

        public bool AddOrUpdateValue(string Key, bool Value) => Set(Key, Value.ToString());

        public bool AddOrUpdateValue(string Key, int Value) => Set(Key, Value.ToString(CultureInfo.InvariantCulture));
    }
}
