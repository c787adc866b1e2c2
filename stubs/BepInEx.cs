/*
 * A plain stand-in for the BepInEx loader, not the loader: the plug-in attributes, BaseUnityPlugin with
 * its Logger and Config, settings kept in memory (no .cfg file) and a log written to the console.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        /// <summary>
        /// Keeps only the name, which the logger uses; BepInEx's attribute also exposes the GUID
        /// and version.
        /// </summary>
        public BepInPlugin(string guid, string name, string version) { Name = name; }

        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class BepInDependency : Attribute
    {
        public enum DependencyFlags { HardDependency = 1 }

        public BepInDependency(string guid, DependencyFlags flags) { }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            Logger = new ManualLogSource(GetType().GetCustomAttribute<BepInPlugin>().Name);
        }

        protected ManualLogSource Logger { get; }

        public ConfigFile Config { get; } = new ConfigFile();
    }
}

namespace BepInEx.Configuration
{
    public sealed class ConfigFile
    {
        readonly Dictionary<string, ConfigEntryBase> entries = new Dictionary<string, ConfigEntryBase>();

        public event EventHandler<SettingChangedEventArgs> SettingChanged;

        // One entry per section and key: binding again returns the same entry.
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription description)
        {
            if (!entries.TryGetValue(section + "." + key, out var entry))
                entries[section + "." + key] = entry = new ConfigEntry<T>(this, defaultValue);
            return (ConfigEntry<T>)entry;
        }

        public ConfigEntryBase this[string section, string key] => entries[section + "." + key];

        internal void Changed() => SettingChanged?.Invoke(this, new SettingChangedEventArgs());
    }

    public abstract class ConfigEntryBase
    {
        // Can be set from text, such as "false", and takes the entry's type.
        public abstract object BoxedValue { get; set; }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        readonly ConfigFile file;
        T value;

        internal ConfigEntry(ConfigFile file, T value)
        {
            this.file = file;
            this.value = value;
        }

        public T Value
        {
            get => value;
            set
            {
                if (EqualityComparer<T>.Default.Equals(this.value, value)) return;
                this.value = value;
                file.Changed();
            }
        }

        public override object BoxedValue
        {
            get => value;
            // Converts the value, so text such as "false" sets a bool entry. BepInEx's BoxedValue
            // only casts, so there text given to a bool entry would throw.
            set => Value = (T)Convert.ChangeType(value, typeof(T));
        }
    }

    public sealed class ConfigDescription
    {
        /// <summary>
        /// Ignores its arguments, so unlike BepInEx, no acceptable-value range limits a setting
        /// here.
        /// </summary>
        public ConfigDescription(string description, object acceptableValues, params object[] tags) { }
    }

    public sealed class SettingChangedEventArgs : EventArgs { }
}

namespace BepInEx.Logging
{
    public sealed class ManualLogSource
    {
        readonly string name;

        public ManualLogSource(string name) { this.name = name; }

        public void LogInfo(object data) => Console.WriteLine("[Info: " + name + "] " + data);

        public void LogWarning(object data) => Console.WriteLine("[Warning: " + name + "] " + data);
    }
}
