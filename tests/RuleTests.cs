/*
 * Unit tests for the rules behind the Mods tab, run without the host: which editor a setting gets,
 * number parsing and formatting, name humanizing, picker wrap-around, grouping of settings, save
 * timing, config writes, the open-key gate, and key names between KeyCode and the Input System's
 * Key. Each test calls the static helpers directly with chosen inputs, so a failure points at one
 * rule.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using BepInEx.Logging;
using TestMods;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace ModSettings.Tests;

/// <summary>The rules the jobs rest on, each branch once.</summary>
public class RuleTests
{
    [Fact]
    public void EditorKindComesFromTheTypeAndItsAcceptableValues()
    {
        // bool gets a toggle even with a list of values, and a list of 6 cycles while one of 7
        // becomes a dropdown.
        Assert.Equal(EditorKind.Toggle, EditorKinds.Choose(typeof(bool), false, Acceptable.List, 3));
        Assert.Equal(EditorKind.Key, EditorKinds.Choose(typeof(KeyboardShortcut), true, Acceptable.None, 0));
        Assert.Equal(EditorKind.Cycle, EditorKinds.Choose(typeof(string), false, Acceptable.List, 6));
        // Enums follow the same split: Pace cycles and Weather, with seven names, drops down.
        // Layers and DateTime get no editor.
        Assert.Equal(EditorKind.Dropdown, EditorKinds.Choose(typeof(int), false, Acceptable.List, 7));
        Assert.Equal(EditorKind.ReadOnly, EditorKinds.Choose(typeof(Layers), false, Acceptable.None, 0));
        Assert.Equal(EditorKind.Cycle, EditorKinds.Choose(typeof(Pace), false, Acceptable.None, 0));
        Assert.Equal(EditorKind.Dropdown, EditorKinds.Choose(typeof(Weather), false, Acceptable.None, 0));
        Assert.Equal(EditorKind.SliderInt, EditorKinds.Choose(typeof(ushort), false, Acceptable.Range, 0));
        Assert.Equal(EditorKind.Slider, EditorKinds.Choose(typeof(decimal), false, Acceptable.Range, 0));
        Assert.Equal(EditorKind.Text, EditorKinds.Choose(typeof(string), false, Acceptable.Range, 0));
        Assert.Equal(EditorKind.NumberText, EditorKinds.Choose(typeof(long), false, Acceptable.None, 0));
        Assert.Equal(EditorKind.ReadOnly, EditorKinds.Choose(typeof(DateTime), false, Acceptable.None, 0));
    }

    [Fact]
    public void NumbersParseInTheInvariantCultureAndRefuseWhatCannotBeStored()
    {
        // Surrounding spaces are trimmed; an empty string or non-digits fail, and 300 fails for
        // byte.
        Assert.True(ValueParsing.TryParseNumber(" 42 ", typeof(int), out object parsed));
        Assert.Equal(42, parsed);
        Assert.False(ValueParsing.TryParseNumber(" ", typeof(int), out parsed));
        Assert.False(ValueParsing.TryParseNumber("abc", typeof(long), out parsed));
        Assert.False(ValueParsing.TryParseNumber("300", typeof(byte), out parsed));
        Assert.False(ValueParsing.TryParseNumber("1,5", typeof(double), out parsed));
        Assert.False(ValueParsing.TryParseNumber("NaN", typeof(float), out parsed));
        Assert.False(ValueParsing.TryParseNumber("Infinity", typeof(double), out parsed));
        // Parsing uses the invariant culture, so '1,5' is no double, NaN and Infinity are refused,
        // and for decimal '1,000-' is -1000 through thousands separators and a trailing minus.
        Assert.True(ValueParsing.TryParseNumber("1,000-", typeof(decimal), out parsed));
        Assert.Equal(-1000m, parsed);
        // A non-numeric target type fails and leaves parsed null.
        Assert.False(ValueParsing.TryParseNumber("1", typeof(string), out parsed));
        Assert.Null(parsed);

        // Both ends of the range count as inside: 10 is within 0..10.
        Assert.True(ValueParsing.InRange(10, 0, 10));
        Assert.False(ValueParsing.InRange(11, 0, 10));
    }

    [Fact]
    public void SlidersSnapAndNumbersFormatInTheInvariantCulture()
    {
        // Halves round away from zero, so 2.5 gives 3 and -2.5 gives -3, not the even neighbour.
        Assert.Equal(3, ValueParsing.SnapInteger(2.5));
        Assert.Equal(-3, ValueParsing.SnapInteger(-2.5));
        // 3.14159 on 0..50 rounds to 3.1, while 49.97 with a maximum of 49.99 lands on 49.99.
        Assert.Equal(3.1f, ValueParsing.RoundToStep(3.14159f, 0f, 50f), 5);
        Assert.Equal(49.99f, ValueParsing.RoundToStep(49.97f, 0f, 49.99f), 5);
        Assert.Equal("4", ValueParsing.FormatSlider(4f, true));
        Assert.Equal("3.46", ValueParsing.FormatSlider(3.456f, false));
        CultureInfo culture = CultureInfo.CurrentCulture;
        // Under de-DE, which writes 1,5, Format still gives 1.5; the culture is restored in
        // finally so other tests aren't affected.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try { Assert.Equal("1.5", ValueParsing.Format(1.5)); }
        finally { CultureInfo.CurrentCulture = culture; }
        Assert.Equal("", ValueParsing.Format(null));
    }

    [Fact]
    public void NamesAreHumanizedAtWordAndAcronymBreaks()
    {
        // Breaks go between a lowercase and an uppercase letter and before the last capital of an
        // acronym run, and underscores become spaces with case kept.
        Assert.Equal("Open Logs", Names.Humanize("OpenLogs"));
        Assert.Equal("Web UI", Names.Humanize("WebUI"));
        Assert.Equal("HTTP Server", Names.Humanize("HTTPServer"));
        Assert.Equal("snake case Name", Names.Humanize("snake_case_Name"));
        // A name that already contains a space comes back as is, with no break added.
        Assert.Equal("Has spaceAlready", Names.Humanize("Has spaceAlready"));
        Assert.Equal("", Names.Humanize(""));
    }

    [Fact]
    public void PickerWrapsBothWaysAndLandsOnTheRememberedEntry()
    {
        // -1 of 3 wraps to 2, 4 of 3 wraps to 1, and a count of 0 gives -1.
        Assert.Equal(2, Picker.Wrap(-1, 3));
        Assert.Equal(1, Picker.Wrap(4, 3));
        Assert.Equal(-1, Picker.Wrap(0, 0));
        // Matching is case-sensitive; a miss falls back to 0 when there are entries and -1 when
        // there are none.
        Assert.Equal(-1, Picker.IndexOf(new string[0], "a"));
        Assert.Equal(1, Picker.IndexOf(new[] { "a", "b" }, "b"));
        Assert.Equal(0, Picker.IndexOf(new[] { "a", "b" }, "B"));
    }

    [Fact]
    public void SettingsGroupBySectionInFirstOrderWithAdvancedLast()
    {
        // Mixed cases: sections B and b differing only by case, a null section, an Order on w, one
        // Advanced and one Hidden setting.
        SettingFacts[] facts =
        {
            new SettingFacts { Section = "B", Name = "z" },
            new SettingFacts { Section = "A", Name = "adv", Advanced = true },
            new SettingFacts { Section = "A", Name = "x" },
            new SettingFacts { Section = "B", Name = "Y" },
            new SettingFacts { Section = "B", Name = "w", Order = 2 },
            new SettingFacts { Section = null, Name = "n" },
            new SettingFacts { Section = "A", Name = "h", Hidden = true },
            new SettingFacts { Section = "b", Name = "case" },
        };
        // Sections keep first-seen order and compare case-sensitively, null becomes an empty
        // heading, hidden h is dropped, and adv moves to a final Advanced group; within B, w with
        // its Order comes first, then Y before z.
        var groups = SettingOrder.Group(facts, f => f);
        Assert.Equal(new[] { "B: w Y z", "A: x", ": n", "b: case", "Advanced: adv" },
            groups.Select(g => g.Heading + ": " + string.Join(" ", g.Items.Select(f => f.Name))));
        // The Advanced group is marked, and a set holding only hidden settings has nothing
        // visible.
        Assert.True(groups.Last().IsAdvanced);
        Assert.False(SettingOrder.AnyVisible(facts.Where(f => f.Hidden), f => f));
    }

    [Fact]
    public void SaveIsDueAnIntervalAfterTheFirstUnsavedChange()
    {
        // The interval is 1; nothing is due while there are no changes.
        var schedule = new SaveSchedule(1f);
        Assert.False(schedule.ShouldSave(0f));
        schedule.MarkDirty(10f);
        // A second change at 10.5 keeps the deadline at 11, one interval after the first change,
        // not 11.5.
        schedule.MarkDirty(10.5f);
        Assert.False(schedule.ShouldSave(10.99f));
        Assert.True(schedule.ShouldSave(11f));
        // After Saved, a new change at 12 starts a fresh interval, so 12.5 is not yet due.
        schedule.Saved();
        Assert.False(schedule.ShouldSave(12f));
        schedule.MarkDirty(12f);
        Assert.False(schedule.ShouldSave(12.5f));
    }

    [Fact]
    public void ConfigWriterRefusesAWrongValueAndLeavesFilesThatDoNotSaveOnSet()
    {
        // Plugin.Log gets a source before ConfigWriter runs.
        Plugin.Log = new ManualLogSource("test");
        string path = Path.Combine(Game.NewFolder(), "rules.cfg");
        var file = new ConfigFile(path, false);
        ConfigEntry<int> entry = file.Bind("Rules", "Count", 1);
        // A string for an int entry is refused and the value stays 1.
        Assert.False(ConfigWriter.Set(entry, "two"));
        Assert.Equal(1, entry.Value);
        Assert.True(file.SaveOnConfigSet);
        // With SaveOnConfigSet off, Set still succeeds, but Flush leaves the file at Count = 1, so
        // such files are not written.
        file.SaveOnConfigSet = false;
        Assert.True(ConfigWriter.Set(entry, 2));
        ConfigWriter.Flush();
        Assert.Contains("Count = 1", File.ReadAllText(path));
    }

    [Fact]
    public void OpenKeyActsOnlyWhenNothingBlocksIt()
    {
        // A menu host alone opens Options, no host does nothing, and Options already active
        // switches to the Mods tab.
        Assert.Equal(HotkeyAction.OpenOptions, HotkeyGate.Decide(new HotkeyState { HasMenuHost = true }));
        Assert.Equal(HotkeyAction.None, HotkeyGate.Decide(new HotkeyState()));
        Assert.Equal(HotkeyAction.ShowModsTab, HotkeyGate.Decide(new HotkeyState { OptionsActive = true }));
        HotkeyState[] blocked =
        {
            new HotkeyState { TextFieldFocused = true, OptionsActive = true, HasMenuHost = true },
            new HotkeyState { Rebinding = true, OptionsActive = true, HasMenuHost = true },
            new HotkeyState { Loading = true, OptionsActive = true, HasMenuHost = true },
            new HotkeyState { MenusSuppressed = true, OptionsActive = true, HasMenuHost = true },
            new HotkeyState { OtherMenuOpen = true, OptionsActive = true, HasMenuHost = true },
        };
        // Each blocker alone wins, even with Options active and a host present.
        Assert.All(blocked, s => Assert.Equal(HotkeyAction.None, HotkeyGate.Decide(s)));
    }

    [Fact]
    public void KeyNamesTranslateBetweenTheTwoInputApis()
    {
        // Names that differ between the two APIs are mapped both ways, such as Return and Enter,
        // Alpha5 and Digit5, LeftCtrl and LeftControl; names like F8 pass through unchanged.
        Assert.Equal("Enter", KeyNames.ToKeyName("Return"));
        Assert.Equal("NumpadEnter", KeyNames.ToKeyName("KeypadEnter"));
        Assert.Equal("Digit5", KeyNames.ToKeyName("Alpha5"));
        Assert.Equal("Numpad7", KeyNames.ToKeyName("Keypad7"));
        Assert.Equal("F8", KeyNames.ToKeyName("F8"));
        Assert.Equal("LeftControl", KeyNames.ToKeyCodeName("LeftCtrl"));
        Assert.Equal("Numlock", KeyNames.ToKeyCodeName("NumLock"));
        Assert.Equal("Alpha5", KeyNames.ToKeyCodeName("Digit5"));
        Assert.Equal("Keypad7", KeyNames.ToKeyCodeName("Numpad7"));
        // AltGr counts as a modifier for IsModifier, while LeftCtrl does not.
        Assert.True(KeyNames.IsModifier("AltGr"));
        Assert.False(KeyNames.IsModifier("LeftCtrl"));

        // Whole values convert both ways; None fails in each direction and AltGr has no Key.
        Assert.True(Hotkey.TryGetKey(KeyCode.Return, out Key key));
        Assert.Equal(Key.Enter, key);
        Assert.False(Hotkey.TryGetKey(KeyCode.AltGr, out _));
        Assert.False(Hotkey.TryGetKey(KeyCode.None, out _));
        Assert.True(Hotkey.TryGetKeyCode(Key.LeftCtrl, out KeyCode code));
        Assert.Equal(KeyCode.LeftControl, code);
        Assert.False(Hotkey.TryGetKeyCode(Key.None, out _));
    }
}
