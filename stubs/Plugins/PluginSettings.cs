// Stand-in for Xam.Plugins.Settings (not served here): a small key/value store kept in the file
// settings.xml in the phone's storage folder, so that what the app keeps survives a restart.
using System.IO;
using System.Linq;
using System.Xml.Linq;
using PCLStorage;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings.Abstractions
{
    /// <summary>
    /// This interface has fewer members than the plugin's ISettings: it has no Remove, Clear or
    /// Contains, handles only string, bool and int values, and takes no fileName argument.
    /// </summary>
    public interface ISettings
    {
        string GetValueOrDefault(string key, string defaultValue);

        bool GetValueOrDefault(string key, bool defaultValue);

        int GetValueOrDefault(string key, int defaultValue);

        bool AddOrUpdateValue(string key, string value);

        bool AddOrUpdateValue(string key, bool value);

        bool AddOrUpdateValue(string key, int value);
    }
}

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        public static ISettings Current { get; } = new FileSettings();

        class FileSettings : ISettings
        {
            static readonly object sync = new object();

            static string FilePath
            {
                get { return Path.Combine(FileSystem.Current.LocalStorage.Path, "settings.xml"); }
            }

            static XElement Load()
            {
                return File.Exists(FilePath) ? XElement.Load(FilePath) : new XElement("settings");
            }

            string Read(string key)
            {
                lock (sync)
                {
                    return Load().Elements("add").Where(e => (string)e.Attribute("key") == key).Select(e => (string)e.Attribute("value")).FirstOrDefault();
                }
            }

            bool Write(string key, string value)
            {
                lock (sync)
                {
                    XElement settings = Load();
                    settings.Elements("add").Where(e => (string)e.Attribute("key") == key).Remove();
                    settings.Add(new XElement("add", new XAttribute("key", key), new XAttribute("value", value ?? "")));
                    settings.Save(FilePath);
                    return true;
                }
            }

            public string GetValueOrDefault(string key, string defaultValue)
            {
                return Read(key) ?? defaultValue;
            }

            public bool GetValueOrDefault(string key, bool defaultValue)
            {
                string value = Read(key);
                return value == null ? defaultValue : bool.Parse(value);
            }

            public int GetValueOrDefault(string key, int defaultValue)
            {
                string value = Read(key);
                return value == null ? defaultValue : int.Parse(value);
            }

            public bool AddOrUpdateValue(string key, string value)
            {
                return Write(key, value);
            }

            public bool AddOrUpdateValue(string key, bool value)
            {
                return Write(key, value.ToString());
            }

            public bool AddOrUpdateValue(string key, int value)
            {
                return Write(key, value.ToString());
            }
        }
    }
}
