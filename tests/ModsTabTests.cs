/*
 * Checks the Mods tab end to end in the example host: where the tab and its page are inserted into
 * the Options screen, how the picker lists mods, which editor each setting gets, how edits reach
 * the ConfigEntry and the .cfg file, and what Reset defaults touches. Each test starts a fresh
 * Game, drives it with text commands, and reads results back through Game.Value, a control's text
 * or the file on disk. Tests that count log lines read Game.AllOutput after their using block,
 * because a game's output is appended there only when it is disposed.
 */
using System;
using System.Linq;
using System.Reflection;
using BepInEx.Bootstrap;
using Trash;
using UnityEngine.UIElements;
using Xunit;

namespace ModSettings.Tests;

/// <summary>The Mods tab's page, editors, saving and reset, run in the example host.</summary>
public class ModsTabTests
{
    [Fact]
    public void ModsTabIsAddedOnceAndReopensOnTheLastMod()
    {
        using var game = new Game();
        game.Run("options");
        VisualElement root = game.OptionsRoot, area = root.Q(className: "content-area");
        // Each tab button sits alone in its own container. Mods follows Keybinds in the tab row
        // but sits between Audio and Keybinds in the content area.
        Assert.Equal(new[] { "AudioTabBtn", "KeybindsTabBtn", "ModsTabBtn" },
            root.Q("TabRow").Children().Select(container => container.Children().Single().name));
        Button button = root.Q<Button>("ModsTabBtn");
        // The added button and its container must carry exactly the classes of the existing tab
        // buttons, nothing more.
        Assert.Equal(new[] { "tab-button" }, button.GetClasses());
        Assert.Equal(new[] { "tab-button-container" }, button.parent.GetClasses());
        Assert.Equal(new[] { "AudioTab", "ModsTab", "KeybindsTab" }, area.Children().Select(c => c.name));

        game.Run("click Mods");
        Assert.Equal(DisplayStyle.Flex, root.Q("ModsTab").style.display);
        game.PickMod("beta");
        // Reopening Options must not add a second button or page.
        game.Run("press escape", "options");
        Assert.Single(root.Query<Button>(), b => b.name == "ModsTabBtn");
        Assert.Single(area.Children(), c => c.name == "ModsTab");
        var ui = UnityEngine.Object.FindFirstObjectByType<OptionsUI>(UnityEngine.FindObjectsInactive.Include);
        // OptionsUI's private _tabs array, read by reflection, must hold three entries after the
        // reopen, not four.
        Assert.Equal(3, ((Array)typeof(OptionsUI).GetField("_tabs", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(ui)).Length);
        Assert.Equal(DisplayStyle.None, root.Q("ModsTab").style.display);
        // Reopened, the screen starts with Mods hidden, yet clicking Mods shows beta, the mod
        // picked before.
        game.Run("click Mods");
        Assert.Equal("beta  1.0.0", game.Picker.text);
    }

    [Fact]
    public void ScreenWithoutKeybindsButtonOpensUnchangedWithOneWarning()
    {
        using (var game = new Game())
        {
            // Renaming the keybinds button before Options is first shown makes the insertion fail;
            // the screen still opens twice, with no Mods button or page.
            game.OptionsRoot.Q("KeybindsTabBtn").name = "OtherTabBtn";
            game.Run("options", "press escape", "options");
            Assert.Null(game.OptionsRoot.Q("ModsTabBtn"));
            Assert.Null(game.OptionsRoot.Q("ModsTab"));
        }
        // The warning appears once across both openings.
        Assert.Equal(1, Game.Count(Game.AllOutput.ToString(), "(KeybindsTabBtn or AudioTab not found)"));
    }

    [Fact]
    public void PickerListsModsWithVisibleSettingsByNameAndWraps()
    {
        using (var game = new Game())
        {
            game.Run("options", "click Mods");
            game.PickMod("Alpha Mod");
            // Clicking the picker advances one mod, and nav right or left steps through Alpha Mod,
            // beta and ModSettings with wrap-around; the text is the name, two spaces, then the
            // version, and focus stays on the picker.
            game.Run("click Alpha Mod  2.1.0");
            Assert.Equal("beta  1.0.0", game.Picker.text);
            game.Run("nav right");
            Assert.Equal("ModSettings  1.0.0", game.Picker.text);
            game.Run("nav right");
            Assert.Equal("Alpha Mod  2.1.0", game.Picker.text);
            game.Run("nav left");
            Assert.Equal("ModSettings  1.0.0", game.Picker.text);
            Assert.Same(game.Picker, game.Host.Focused);
        }
        // test.broken, whose settings can't be read, is left out of the list and reported once.
        Assert.Equal(1, Game.Count(Game.AllOutput.ToString(), "Couldn't read the settings of test.broken"));

        using (var game = new Game())
        {
            // With Chainloader.PluginInfos emptied before the tab is built, the page's first label
            // explains that no mods have settings.
            Chainloader.PluginInfos.Clear();
            game.Run("options", "click Mods");
            Assert.Equal("No installed mods have settings.", game.Page.Q<Label>().text);
        }
    }

    [Fact]
    public void SettingsShowUnderTheirSectionsInOrderWithTheirTags()
    {
        using var game = new Game();
        game.Run("options", "click Mods");
        game.PickMod("beta");
        // Headings are bare Labels among the page's children, while rows hold their label inside.
        // beta's sections come out in their own order, with Extra before Advanced, and settings
        // within a section are not alphabetical.
        Assert.Equal(
            new[] { "Mod", "# Zeta", "Cherry", "apple", "Banana", "# Alpha", "Locked", "Moved", "Open Logs", "Shown Name", "# Extra", "Bonus", "# Advanced", "Expert" },
            game.Page.Children().Select(e => e is Label heading ? "# " + heading.text : e.Q<Label>().text));
        // Locked is listed but its row is disabled.
        Assert.False(game.Row("Locked").enabledSelf);
        Label[] openLogs = game.Row("Open Logs").Query<Label>().ToArray();
        Assert.Equal("Opens the log folder.", openLogs[1].text);
        // The second label, the description, is 0.6 times the name's font size; the last argument
        // is the number of decimal places compared.
        Assert.Equal(0.6f * openLogs[0].resolvedStyle.fontSize, openLogs[1].resolvedStyle.fontSize, 3);
        Label restart = openLogs.Single(l => l.text == "restart needed");
        Assert.Equal(DisplayStyle.None, restart.style.display);
        // The restart-needed tag stays hidden until clicking Off changes the setting.
        game.Run("click Off");
        Assert.Equal(DisplayStyle.Flex, restart.style.display);
    }

    [Fact]
    public void ChoiceEditorsStepAndPickValues()
    {
        using var game = new Game();
        game.Run("options", "click Mods");
        game.PickMod("Alpha Mod");
        // Clicking the toggle showing On writes false to the entry and relabels it Off.
        game.Run("click On");
        Assert.Equal(false, Game.Value("test.alpha", "Editors", "Enabled"));
        Assert.Equal("Off", ((Button)game.Control("Enabled")).text);

        // Pace cycles: nav right from Normal gives Slow, and two nav lefts bring it back to Normal
        // with focus kept on the control.
        game.Run("click Normal", "nav right");
        Assert.Equal("Slow", ((Button)game.Control("Pace")).text);
        game.Run("nav left", "nav left");
        Assert.Equal(TestMods.Pace.Normal, Game.Value("test.alpha", "Editors", "Pace"));
        Assert.Same(game.Control("Pace"), game.Host.Focused);
        // Quality is a string list where Medium steps right to Low.
        game.Run("click Medium", "nav right");
        Assert.Equal("Low", Game.Value("test.alpha", "Editors", "Quality"));

        // Sky lists Weather's seven names with spaces added (HeavyRain as Heavy Rain); choosing by
        // the shown text stores the enum value, and no element named Partly Cloudy remains
        // afterwards.
        var sky = (DropdownField)game.Control("Sky");
        Assert.Equal(new[] { "Clear", "Partly Cloudy", "Rain", "Heavy Rain", "Snow", "Fog", "Storm" }, sky.choices);
        sky.Focus();
        game.Run("choose Heavy Rain");
        Assert.Equal(TestMods.Weather.HeavyRain, Game.Value("test.alpha", "Editors", "Sky"));
        Assert.Null(game.Host.Find("Partly Cloudy"));
    }

    [Fact]
    public void ValueEditorsSnapParseAndShowWhatTheyCannotEdit()
    {
        using (var game = new Game())
        {
            game.Run("options", "click Mods");
            game.PickMod("Alpha Mod");
            game.Control("Count").Focus();
            // Count is an integer slider: 3.6 is stored as 4 and the value label shows 4.
            game.Run("slide 3.6");
            Assert.Equal(4, Game.Value("test.alpha", "Editors", "Count"));
            Assert.Equal("4", game.Row("Count").Q<Label>(className: "slider-value-label").text);
            game.Control("Volume").Focus();
            // Volume keeps two decimals, so 0.456 becomes 0.46 in both the entry and the label;
            // Speed stores 0.3 as a double.
            game.Run("slide 0.456");
            Assert.Equal(0.46f, (float)Game.Value("test.alpha", "Editors", "Volume"), 5);
            Assert.Equal("0.46", game.Row("Volume").Q<Label>(className: "slider-value-label").text);
            game.Control("Speed").Focus();
            game.Run("slide 0.3");
            Assert.Equal(0.3, Game.Value("test.alpha", "Editors", "Speed"));

            // Text that doesn't parse is refused and the field goes back to the stored 1.5, while
            // 2.25 is stored.
            var scale = (TextField)game.Control("Scale");
            scale.Focus();
            game.Run("type abc");
            Assert.Equal("1.5", scale.value);
            game.Run("type 2.25");
            Assert.Equal(2.25, Game.Value("test.alpha", "Editors", "Scale"));
            game.Control("Greeting").Focus();
            game.Run("type Hi there");
            Assert.Equal("Hi there", Game.Value("test.alpha", "Editors", "Greeting"));

            // Settings without an editor show a label instead: Layers lists its names and points
            // to the config file, Odd says it can't be edited.
            Assert.Equal("Ground, Water  (edit in the config file)", ((Label)game.Control("Layers")).text);
            Assert.Equal("can't edit here", ((Label)game.Control("Odd")).text);
            Assert.NotNull(game.Row("Pace"));
            game.Run("press escape", "options", "click Mods");
        }
        // Reopening the tab doesn't repeat the warning about Odd.
        Assert.Equal(1, Game.Count(Game.AllOutput.ToString(), "Can't show Alpha Mod / Editors.Odd"));
    }

    [Fact]
    public void ChangesAreSavedInBatchesAndWhenOptionsClosesOrTheGameQuits()
    {
        string path;
        using (var game = new Game())
        {
            path = game.ConfigPath("test.alpha");
            game.Run("options", "click Mods");
            game.PickMod("Alpha Mod");
            // Timed batches: On is clicked first and Normal 0.5 later; at 0.9 the entry is already
            // false but the file still says true, and by 1.0 both changes are on disk together.
            game.Run("click On", "wait 0.5", "click Normal", "wait 0.4");
            Assert.Equal(false, Game.Value("test.alpha", "Editors", "Enabled"));
            Assert.Contains("Enabled = true", System.IO.File.ReadAllText(path));
            game.Run("wait 0.1");
            Assert.Contains("Enabled = false", System.IO.File.ReadAllText(path));
            Assert.Contains("Pace = Fast", System.IO.File.ReadAllText(path));

            // A later change is saved as escape closes Options, and one made just before the game
            // quits is saved when it is disposed.
            game.Run("click Fast", "press escape");
            Assert.Contains("Pace = Slow", System.IO.File.ReadAllText(path));
            game.Run("options", "click Mods", "click Off");
        }
        Assert.Contains("Enabled = true", System.IO.File.ReadAllText(path));
    }

    [Fact]
    public void FileThatCannotBeWrittenIsRetriedWithOneError()
    {
        using var game = new Game();
        string path = game.ConfigPath("test.alpha");
        game.Run("options", "click Mods");
        game.PickMod("Alpha Mod");
        // A directory in place of the .cfg file makes every write fail; two more waits log one
        // error, not two.
        System.IO.File.Delete(path);
        System.IO.Directory.CreateDirectory(path);
        game.Run("click On", "wait 1", "wait 1");
        // Counted in this game's own Output, so earlier games' lines in AllOutput don't count.
        Assert.Equal(1, Game.Count(game.Output, "Couldn't save " + path));
        System.IO.Directory.Delete(path);
        game.Run("wait 1");
        Assert.Contains("Enabled = false", System.IO.File.ReadAllText(path));
    }

    [Fact]
    public void ResetPutsThePickedModsShownSettingsBackToDefaults()
    {
        // beta starts with Cherry at 30, Locked at 60 and Secret at 80, a key beta's page doesn't
        // show.
        using var game = new Game(("test.beta", "[Zeta]\nCherry = 30\n[Alpha]\nLocked = 60\nSecret = 80\n"));
        game.Run("options", "click Mods");
        game.PickMod("Alpha Mod");
        game.Run("click On");
        game.PickMod("beta");
        Assert.Equal("30", ((TextField)game.Control("Cherry")).value);
        // Reset returns Cherry to its default 3 in both the entry and the field, but leaves the
        // disabled Locked row, the unshown Secret and Alpha Mod's change alone.
        game.Run("click Reset defaults");
        Assert.Equal(3, Game.Value("test.beta", "Zeta", "Cherry"));
        Assert.Equal("3", ((TextField)game.Control("Cherry")).value);
        Assert.Equal(60, Game.Value("test.beta", "Alpha", "Locked"));
        Assert.Equal(80, Game.Value("test.beta", "Alpha", "Secret"));
        Assert.Equal(false, Game.Value("test.alpha", "Editors", "Enabled"));
    }
}
