using System;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;

namespace ModSettings
{
    // One mod's bound configuration, as the settings viewer sees it
    internal sealed class ModEntry
    {
        public string Guid;
        public string Name;
        public string Version;
        public ConfigFile Config;

        public string FileName
        {
            // Empty rather than null when there is no file, so callers can show the result without
            // a check.
            get { return Config != null && Config.ConfigFilePath != null ? System.IO.Path.GetFileName(Config.ConfigFilePath) : ""; }
        }
    }

    // Every loaded BepInEx mod that has a configuration
    internal static class ModCatalog
    {
        public static List<ModEntry> Mods()
        {
            List<ModEntry> list = new List<ModEntry>();
            foreach (PluginInfo info in Chainloader.PluginInfos.Values)
            {
                // Plugins that failed to load or carry no metadata have no Instance or GUID to
                // list, so they are passed over.
                if (info == null || info.Instance == null || info.Metadata == null)
                {
                    continue;
                }

                // A mod whose config can not be read is skipped rather than listed: one
                // broken plugin must not blank the whole viewer
                ConfigFile cfg;
                try
                {
                    cfg = info.Instance.Config;
                }
                catch (Exception ex)
                {
                    Plugin.Log.LogDebug(info.Metadata.GUID + ": its config could not be read (" + ex.GetType().Name + "); not listed");
                    continue;
                }

                // An empty config has nothing to show, so a mod that binds no entries is left out
                // like one with no config.
                if (cfg == null || cfg.Count == 0)
                {
                    continue;
                }

                list.Add(new ModEntry
                {
                    Guid = info.Metadata.GUID,
                    Name = info.Metadata.Name,
                    Version = info.Metadata.Version != null ? info.Metadata.Version.ToString() : "",
                    Config = cfg,
                });
            }

            // Ordinal ignore-case keeps the order the same under any culture; a null Name compares
            // less than any string, so such mods sort first.
            list.Sort(delegate(ModEntry a, ModEntry b) { return String.Compare(a.Name, b.Name, StringComparison.OrdinalIgnoreCase); });
            return list;
        }
    }
}
