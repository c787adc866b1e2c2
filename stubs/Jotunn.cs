/*
 * A plain stand-in for Jotunn, not the library: the attributes the plug-in carries, and a
 * SynchronizationManager whose one method stands in for the server's settings arriving at a client.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using Jotunn.Utils;

namespace Jotunn
{
    public static class Main
    {
        public const string ModGuid = "com.jotunn.jotunn";
    }
}

namespace Jotunn.Utils
{
    public enum CompatibilityLevel { ClientMustHaveMod }

    public enum VersionStrictness { Minor }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class NetworkCompatibility : Attribute
    {
        public NetworkCompatibility(CompatibilityLevel level, VersionStrictness strictness) { }
    }

    public sealed class ConfigurationSynchronizationEventArgs : EventArgs { }
}

namespace Jotunn.Configs
{
    public sealed class ConfigurationManagerAttributes
    {
        public bool IsAdminOnly;
    }
}

namespace Jotunn.Managers
{
    public static class SynchronizationManager
    {
        public static event EventHandler<ConfigurationSynchronizationEventArgs> OnConfigurationSynchronized;

        // The server's values, written Section.Key=Value, arrive: each entry is set, so SettingChanged fires
        // where a value changes, and then the sync is announced.
        public static void ReceiveFromServer(ConfigFile config, IEnumerable<string> settings)
        {
            foreach (var setting in settings)
            {
                int dot = setting.IndexOf('.'), equals = setting.IndexOf('=');
                config[setting.Substring(0, dot), setting.Substring(dot + 1, equals - dot - 1)].BoxedValue = setting.Substring(equals + 1);
            }
            OnConfigurationSynchronized?.Invoke(null, new ConfigurationSynchronizationEventArgs());
        }
    }
}
