/*
 * Gathers the BepInEx config entries of the loaded plugins into ModInfo records for the Mods tab.
 * Collect walks the Chainloader's plugin list and pulls each plugin's config files through
 * ConfigFiles. Describe turns each entry into a SettingInfo, using Read to pick display overrides
 * out of the description tags by reflection. Mods without a visible setting are dropped. A plugin
 * that throws is skipped, and is warned about once, without stopping the others.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;

namespace ModSettings
{
    internal static class SettingsRegistry
    {
        /// <summary>
        /// Covers public and private, instance and static fields. ConfigFiles adds DeclaredOnly so
        /// that each class in the hierarchy is scanned exactly once.
        /// </summary>
        private const BindingFlags AnyField = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

        public static List<ModInfo> Collect()
        {
            var result = new List<ModInfo>();
            foreach (var pair in Chainloader.PluginInfos)
            {
                var info = pair.Value;
                var plugin = info?.Instance;
                // A plugin without a live instance has no Config to read.
                if (plugin == null) continue;
                try
                {
                    var mod = new ModInfo { Guid = info.Metadata.GUID, Name = info.Metadata.Name, Version = info.Metadata.Version.ToString() };
                    foreach (var file in ConfigFiles(plugin))
                        foreach (var entry in ((IDictionary<ConfigDefinition, ConfigEntryBase>)file).Values)
                            mod.Settings.Add(Describe(mod, entry));
                    // A mod is listed only when SettingOrder.AnyVisible accepts its settings;
                    // otherwise its collected entries are discarded.
                    if (SettingOrder.AnyVisible(mod.Settings, s => s.Facts)) result.Add(mod);
                }
                catch (Exception ex)
                {
                    var guid = info.Metadata?.GUID ?? "?";
                    // LoggedFailures dedupes by GUID, so a plugin that fails on every Collect call
                    // warns only the first time.
                    if (LoggedFailures.Add(guid))
                        Plugin.Log.LogWarning($"Couldn't read the settings of {guid}; it's left out of the Mods tab. {ex}");
                }
            }
            // Sorted by display name, ignoring case, so "alpha" comes before "Beta".
            return result.OrderBy(m => m.Name, StringComparer.OrdinalIgnoreCase).ToList();
        }

        private static IEnumerable<ConfigFile> ConfigFiles(BaseUnityPlugin plugin)
        {
            // Seeding the set with the main Config keeps a field that points back at it from
            // yielding it twice.
            var seen = new HashSet<ConfigFile> { plugin.Config };
            yield return plugin.Config;

            // A mod may wrap its settings in a second BepInEx config file of its own.
            // Those fields may live on a base class of the mod.
            for (Type t = plugin.GetType(); t != null && t != typeof(BaseUnityPlugin); t = t.BaseType)
            {
                foreach (var field in t.GetFields(AnyField | BindingFlags.DeclaredOnly))
                {
                    // Only fields declared exactly as ConfigFile match; fields typed as a subclass
                    // are skipped.
                    if (field.FieldType != typeof(ConfigFile)) continue;
                    // Static fields are read with a null target, and fields holding null are
                    // skipped.
                    if (!(field.GetValue(field.IsStatic ? null : plugin) is ConfigFile file)) continue;
                    if (seen.Add(file)) yield return file;
                }
            }
        }

        private static SettingInfo Describe(ModInfo mod, ConfigEntryBase entry)
        {
            var setting = new SettingInfo
            {
                Mod         = mod,
                Entry       = entry,
                Section     = entry.Definition.Section,
                Name        = Names.Humanize(entry.Definition.Key),
                Description = entry.Description?.Description
            };

            // Tags are applied in order, so a later tag overrides the section, name, description
            // or order set by an earlier one. The flags are OR'ed instead, so they stay set once
            // any tag sets them.
            foreach (var raw in entry.Description?.Tags ?? Array.Empty<object>())
            {
                if (raw == null) continue;
                // A setting is hidden only when a tag holds Browsable as an explicit false; a
                // missing or non-bool member reads as null and leaves it visible.
                setting.Hidden          |= Read<bool?>(raw, "Browsable") == false;
                setting.Section          = Read<string>(raw, "Category")        ?? setting.Section;
                setting.Name             = Read<string>(raw, "DispName")         ?? setting.Name;
                setting.Description      = Read<string>(raw, "Description")      ?? setting.Description;
                setting.Order            = Read<int?>(raw, "Order")               ?? setting.Order;
                setting.ReadOnly        |= Read<bool?>(raw, "ReadOnly")          ?? false;
                setting.Advanced        |= Read<bool?>(raw, "IsAdvanced")        ?? false;
                setting.RestartRequired |= Read<bool?>(raw, "RestartRequired")  ?? false;
            }
            return setting;
        }

        private static readonly HashSet<string> LoggedFailures = new HashSet<string>();

        // Tags are read by name from their public fields or properties.
        private static T Read<T>(object tag, string name)
        {
            // A public field wins over a public property of the same name, and a write-only
            // property gives default.
            var type = tag.GetType();
            object value;
            if      (type.GetField(name, BindingFlags.Instance | BindingFlags.Public) is FieldInfo f) value = f.GetValue(tag);
            else if (type.GetProperty(name, BindingFlags.Instance | BindingFlags.Public) is PropertyInfo p && p.CanRead) value = p.GetValue(tag);
            else return default;
            // A member of another type yields default. For example, an Order held as a string
            // reads as null and keeps the earlier order.
            return value is T typed ? typed : default;
        }
    }
}
