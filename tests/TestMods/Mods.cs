// Test data: plugins for the tests' game folders, with settings of every kind the Mods tab draws.
using System;
using System.IO;
using BepInEx;
using BepInEx.Configuration;
using UnityEngine;

namespace TestMods
{
    public enum Pace { Slow, Normal, Fast }

    public enum Weather { Clear, PartlyCloudy, Rain, HeavyRain, Snow, Fog, Storm }

    /// <summary>
    /// Powers of two, so values combine bitwise; Alpha's default Ground | Water is 3.
    /// </summary>
    [Flags]
    public enum Layers { None = 0, Ground = 1, Water = 2, Sky = 4 }

    /// <summary>A type the config system has no conversion for.</summary>
    public sealed class Odd { }

    /// <summary>Tags read by member name.</summary>
    public sealed class Tags
    {
        /// <summary>
        /// Nullable so an unset tag can be told apart from one set to false or zero;
        /// RestartRequired alone is a property, not a field.
        /// </summary>
        public bool? Browsable;
        public string Category;
        public string DispName;
        public string Description;
        public int? Order;
        public bool? ReadOnly;
        public bool? IsAdvanced;
        public bool RestartRequired { get; set; }
    }

    /// <summary>A tag whose Order can't be read.</summary>
    public sealed class BadTag
    {
        /// <summary>
        /// Any read of Order throws InvalidOperationException; Broken passes this as its only tag.
        /// </summary>
        public int? Order => throw new InvalidOperationException("unreadable");
    }

    /// <summary>One setting of each editor.</summary>
    [BepInPlugin("test.alpha", "Alpha Mod", "2.1.0")]
    public class Alpha : BaseUnityPlugin
    {
        private ConfigFile _odd;

        private void Awake()
        {
            Config.Bind("Editors", "Enabled", true, new ConfigDescription("Turns it on."));
            Config.Bind("Editors", "Pace", Pace.Normal);
            Config.Bind("Editors", "Sky", Weather.Clear);
            // Acceptable values limit Quality to three strings, and the default Medium is one of
            // them.
            Config.Bind("Editors", "Quality", "Medium", new ConfigDescription("", new AcceptableValueList<string>("Low", "Medium", "High")));
            // Ranges are inclusive bounds: Count 0 to 10, Volume 0 to 1, Speed 0.0 to 2.0, while
            // Scale has no range.
            Config.Bind("Editors", "Count", 5, new ConfigDescription("", new AcceptableValueRange<int>(0, 10)));
            Config.Bind("Editors", "Volume", 0.5f, new ConfigDescription("", new AcceptableValueRange<float>(0f, 1f)));
            Config.Bind("Editors", "Scale", 1.5);
            Config.Bind("Editors", "Speed", 1.0, new ConfigDescription("", new AcceptableValueRange<double>(0.0, 2.0)));
            Config.Bind("Editors", "Greeting", "Hello");
            Config.Bind("Editors", "Layers", Layers.Ground | Layers.Water);
            Config.Bind("Editors", "ActionKey", new KeyboardShortcut(KeyCode.G));
            // H with LeftShift as a modifier, where ActionKey is G alone.
            Config.Bind("Editors", "MenuKey", new KeyboardShortcut(KeyCode.H, KeyCode.LeftShift));
            // A second file, kept from saving, since an Odd can't be written.
            _odd = new ConfigFile(Path.Combine(Paths.ConfigPath, "test.alpha.odd.cfg"), false) { SaveOnConfigSet = false };
            // Bound to _odd, not Config, so the setting with no conversion sits only in the second
            // file.
            _odd.Bind("Editors", "Odd", new Odd());
        }
    }

    /// <summary>Sections, order and tags.</summary>
    [BepInPlugin("test.beta", "beta", "1.0.0")]
    public class Beta : BaseUnityPlugin
    {
        private static ConfigFile _extra;

        private void Awake()
        {
            // Zeta's keys are bound out of alphabetical order and in mixed case (Banana, apple,
            // Cherry), and the two sections interleave.
            Config.Bind("Zeta", "Banana", 1);
            // The tag's Description differs from the ConfigDescription text that Tagged sets.
            Config.Bind("Alpha", "OpenLogs", false, Tagged(new Tags { Description = "Opens the log folder.", RestartRequired = true }));
            Config.Bind("Zeta", "apple", 2);
            Config.Bind("Zeta", "Cherry", 3, Tagged(new Tags { Order = 5 }));
            // Bound under Zeta but tagged with Category Alpha.
            Config.Bind("Zeta", "Moved", 4, Tagged(new Tags { Category = "Alpha" }));
            Config.Bind("Alpha", "Renamed", 5, Tagged(new Tags { DispName = "Shown Name" }));
            Config.Bind("Alpha", "Locked", 6, Tagged(new Tags { ReadOnly = true }));
            Config.Bind("Alpha", "Expert", 7, Tagged(new Tags { IsAdvanced = true }));
            Config.Bind("Alpha", "Secret", 8, Tagged(new Tags { Browsable = false }));
            // The second argument asks ConfigFile to save on creation; the file is static and
            // separate from Beta's own Config.
            _extra = new ConfigFile(Path.Combine(Paths.ConfigPath, "test.beta.extra.cfg"), true);
            _extra.Bind("Extra", "Bonus", 9);
        }

        /// <summary>
        /// Every tagged setting gets the same text, no acceptable values, and the Tags object as
        /// its only tag.
        /// </summary>
        private static ConfigDescription Tagged(Tags tags) => new ConfigDescription("A setting.", null, tags);
    }

    /// <summary>Settings that can't be read.</summary>
    [BepInPlugin("test.broken", "Broken", "1.0.0")]
    public class Broken : BaseUnityPlugin
    {
        private void Awake() => Config.Bind("General", "Value", 1, new ConfigDescription("", null, new BadTag()));
    }

    /// <summary>Hidden settings alone.</summary>
    [BepInPlugin("test.hidden", "Hidden", "1.0.0")]
    public class Hidden : BaseUnityPlugin
    {
        /// <summary>
        /// Its one setting is not browsable, so the plugin has no visible settings.
        /// </summary>
        private void Awake() => Config.Bind("General", "Internal", 1, new ConfigDescription("", null, new Tags { Browsable = false }));
    }
}
