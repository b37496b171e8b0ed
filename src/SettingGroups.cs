using System;
using System.Collections.Generic;
using System.Linq;

namespace ModSettings
{
    /// <summary>
    /// One run of settings under a shared heading, in the order the page gives
    /// them.
    /// </summary>
    internal sealed class SettingGroup<T>
    {
        public string Heading;
        public bool IsAdvanced;
        public List<T> Items = new List<T>();
    }

    /// <summary>
    /// Arranges every visible setting into groups by section, in the order
    /// the sections first appear, with Advanced last. Within a group, a
    /// higher order leads, and ties fall to name.
    /// </summary>
    internal static class SettingOrder
    {
        public const string AdvancedHeading = "Advanced";

        public static List<SettingGroup<T>> Group<T>(IEnumerable<T> items, Func<T, SettingFacts> facts)
        {
            var groups = new List<SettingGroup<T>>();
            // Ordinal keys keep sections that differ only in case as separate groups.
            var byHeading = new Dictionary<string, SettingGroup<T>>(StringComparer.Ordinal);
            var advanced = new SettingGroup<T> { Heading = AdvancedHeading, IsAdvanced = true };

            foreach (T item in items)
            {
                SettingFacts f = facts(item);
                if (f.Hidden) continue;

                if (f.Advanced)
                {
                    advanced.Items.Add(item);
                    continue;
                }

                // A setting with no section groups under an empty heading.
                string heading = f.Section ?? "";
                if (!byHeading.TryGetValue(heading, out SettingGroup<T> group))
                {
                    group = new SettingGroup<T> { Heading = heading };
                    byHeading.Add(heading, group);
                    groups.Add(group);
                }
                group.Items.Add(item);
            }

            // Advanced is added after every section, so it always comes last, and is left out when
            // empty.
            if (advanced.Items.Count > 0) groups.Add(advanced);

            foreach (SettingGroup<T> g in groups)
                g.Items = g.Items
                    .OrderByDescending(i => facts(i).Order)
                    .ThenBy(i => facts(i).Name, StringComparer.OrdinalIgnoreCase)
                    .ToList();

            return groups;
        }

        /// <summary>
        /// True when at least one setting would be shown; hidden ones never count.
        /// </summary>
        public static bool AnyVisible<T>(IEnumerable<T> items, Func<T, SettingFacts> facts)
            => items.Any(i => !facts(i).Hidden);
    }

    internal sealed class ModInfo
    {
        public string Guid;
        public string Name;
        public string Version;
        public List<SettingInfo> Settings = new List<SettingInfo>();
    }

    /// <summary>
    /// One setting, flattened out of its config entry into the presentation
    /// the rows are built from.
    /// </summary>
    internal sealed class SettingInfo
    {
        public ModInfo Mod;
        public BepInEx.Configuration.ConfigEntryBase Entry;
        public string Section;
        public string Name;
        public string Description;
        public int Order;
        public bool ReadOnly;
        public bool Advanced;
        public bool Hidden;
        public bool RestartRequired;

        public SettingFacts Facts => new SettingFacts
        {
            Section = Section,
            Name = Name,
            Order = Order,
            Advanced = Advanced,
            Hidden = Hidden
        };
    }
}
