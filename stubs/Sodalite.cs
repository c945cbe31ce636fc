// Stand-in for the Sodalite mod panel: it records which settings file each plug-in registered.
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;

namespace Sodalite.ModPanel
{
    public static class UniversalModPanel
    {
        public static readonly Dictionary<string, ConfigFile> RegisteredSettings = new();

        public static void RegisterPluginSettings(PluginInfo info, ConfigFile config) =>
            RegisteredSettings[info.Metadata.GUID] = config;
    }
}
