// Stand-in for the BepInEx 5 mod loader (BepInEx, BepInEx.Configuration): the plug-in attributes, BaseUnityPlugin with its Config,
// and a plain-text config file that users edit: [Section], ## description, Key = value.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        /// <summary>
        /// Name and Version are dropped here; BepInEx keeps them on the attribute as its Name and
        /// Version properties.
        /// </summary>
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
        }

        public string GUID { get; }
    }

    // BepInEx loads the plug-in only into this process; the stand-in host is the only process there is.
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInProcess : Attribute
    {
        public BepInProcess(string ProcessName)
        {
        }
    }

    public static class Paths
    {
        public static string ConfigPath = Path.Combine("BepInEx", "config");
    }

    public class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            BepInPlugin info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"), true);
        }

        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigEntryBase
    {
        internal string Section, Key, Description;
        internal object BoxedValue;
    }

    public class ConfigEntry<T> : ConfigEntryBase
    {
        /// <summary>
        /// Read-only in this stub; in BepInEx, Value can also be set, which raises SettingChanged.
        /// </summary>
        public T Value
        {
            get { return (T)BoxedValue; }
        }
    }

    public class ConfigFile
    {
        private readonly string path;
        private readonly List<ConfigEntryBase> entries = new List<ConfigEntryBase>();
        private Dictionary<string, string> values = new Dictionary<string, string>();

        public ConfigFile(string configPath, bool saveOnInit)
        {
            path = configPath;
            if (File.Exists(path))
                Reload();
            else if (saveOnInit)
                Save();
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            ConfigEntry<T> entry = new ConfigEntry<T> { Section = section, Key = key, Description = description, BoxedValue = defaultValue };
            entries.Add(entry);
            Load(entry);
            Save();
            return entry;
        }

        public void Reload()
        {
            values = new Dictionary<string, string>();
            string section = "";
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                int equals = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]"))
                    section = line.Substring(1, line.Length - 2).Trim();
                else if (!line.StartsWith("#") && equals > 0)
                    values[section + "\n" + line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
            }
            entries.ForEach(Load);
        }

        private void Load(ConfigEntryBase entry)
        {
            if (values.TryGetValue(entry.Section + "\n" + entry.Key, out string value))
                entry.BoxedValue = Convert.ChangeType(value, entry.BoxedValue.GetType(), CultureInfo.InvariantCulture);
        }

        private void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (StreamWriter writer = new StreamWriter(path))
            {
                foreach (IGrouping<string, ConfigEntryBase> section in entries.GroupBy(e => e.Section))
                {
                    writer.WriteLine("[" + section.Key + "]");
                    foreach (ConfigEntryBase entry in section)
                    {
                        writer.WriteLine();
                        writer.WriteLine("## " + entry.Description);
                        // Every value is lower-cased here, strings included, where BepInEx writes
                        // strings as they are.
                        writer.WriteLine(entry.Key + " = " + Convert.ToString(entry.BoxedValue, CultureInfo.InvariantCulture).ToLowerInvariant());
                    }
                    writer.WriteLine();
                }
            }
        }
    }
}
