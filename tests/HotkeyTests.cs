/*
 * Drives the example host through Game to check the Options open key, key capture in the key
 * editor, navigation on the Mods page, the dropdown popup's style sheets, and what quitting leaves
 * behind. Each test builds a Game, sends text commands through Host.Run, and reads state back from
 * the UI tree, the host's focused element and the plugins' ConfigEntry values. Disposing the Game
 * quits the host, and the quitting test relies on that before it reads the saved file.
 * OptionsShownOnMods is the shared check that the open key reached the Mods tab.
 */
using System;
using System.Linq;
using BepInEx.Configuration;
using HarmonyLib;
using Ox1;
using Trash;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

namespace ModSettings.Tests;

/// <summary>The open key, key rebinding, navigation, the dropdown skin and unloading, run in the example host.</summary>
public class HotkeyTests
{
    /// <summary>
    /// Looks on the given stack's own panel rather than Game.OptionsRoot, so one check serves both
    /// the main menu and an in-game MidgameUI stack.
    /// </summary>
    private static void OptionsShownOnMods(Game game, MenuSceneStack stack)
    {
        // The Mods tab button must hold focus, not merely have the Mods page displayed.
        Assert.Same(stack.Panel.visualTree.Q("ModsTabBtn"), stack.Panel.focusController.focusedElement);
        Assert.Equal(DisplayStyle.Flex, stack.Panel.visualTree.Q("ModsTab").style.display);
    }

    [Fact]
    public void OpenKeyWithItsModifiersOpensOptionsOnTheModsTab()
    {
        // The config is written before the host starts, so the open key is Ctrl+M from the first
        // frame.
        using var game = new Game(("privozo.modsettings", "[General]\nOpenKey = LeftControl + M\n"));
        MenuScene options = UnityEngine.Object.FindFirstObjectByType<MainMenuUI>(FindObjectsInactive.Include).OptionsScene;
        game.Run("press m");
        // A bare M without its modifier must not open anything.
        Assert.Null(game.Host.Find("OptionsRoot"));
        game.Run("press leftctrl m");
        OptionsShownOnMods(game, game.Host.MainMenu);
        // After escape closes the screen, the options scene's default focus name must be back on
        // the audio tab button, so an ordinary Options open is not left pointing at Mods.
        game.Run("press escape");
        Assert.Equal("AudioTabBtn", options.DefaultFocusElementName);

        // Opened the ordinary way, Options starts with Mods hidden; the key then switches the
        // already shown screen to the Mods tab.
        game.Run("options");
        Assert.Equal(DisplayStyle.None, game.OptionsRoot.Q("ModsTab").style.display);
        game.Run("press leftctrl m");
        Assert.Equal(DisplayStyle.Flex, game.OptionsRoot.Q("ModsTab").style.display);
    }

    [Fact]
    public void OpenKeyLooksForTheInGameMenuFirst()
    {
        // With the main menu closed and a MidgameUI stack named Paused open, F8 must reach that
        // stack's Options.
        using var game = new Game();
        MenuSceneManager.Close(game.Host.MainMenu);
        MenuSceneStack paused = game.Host.OpenMenu<MidgameUI>("Paused");
        game.Run("press f8");
        OptionsShownOnMods(game, paused);
    }

    [Fact]
    public void OpenKeyDoesNothingWhileAnotherThingHasTheScreen()
    {
        using var game = new Game();
        // Applies one blocking condition, checks that F8 opens nothing, then lifts it so the next
        // case starts unblocked.
        void Blocked(Action block, Action unblock)
        {
            block();
            game.Run("press f8");
            Assert.Null(game.Host.Find("OptionsRoot"));
            unblock();
        }
        // Four blockers in turn: the loading screen, suppressed menus, a second open menu stack,
        // and another scene pushed over the main menu.
        Blocked(() => LoadingScreenUI.IsVisible = true, () => LoadingScreenUI.IsVisible = false);
        Blocked(() => MenuSceneManager.MenusSuppressed = true, () => MenuSceneManager.MenusSuppressed = false);
        MenuSceneStack other = null;
        Blocked(() => other = game.Host.OpenMenu<MidgameUI>("Other"), () => UnityEngine.Object.Destroy(other.gameObject));
        // An inactive Credits object under the main menu gets a MenuScene pushed as the active
        // scene; escape pops it again.
        var credits = new GameObject("Credits");
        credits.transform.SetParent(game.Host.MainMenu.transform);
        credits.SetActive(false);
        Blocked(() => game.Host.MainMenu.PushActiveScene(credits.AddComponent<MenuScene>()), () => game.Run("press escape"));

        // With every blocker lifted, the same key must work again, showing that none of them left
        // the key shut off.
        game.Run("press f8");
        OptionsShownOnMods(game, game.Host.MainMenu);
    }

    /// <summary>Another mod's patch, which must outlive ModSettings' unpatching.</summary>
    private static void OtherModsPostfix() { }

    [Fact]
    public void KeyButtonCapturesTheNextKeyWithItsModifiers()
    {
        using var game = new Game();
        game.Run("options", "click Mods");
        game.PickMod("Alpha Mod");
        var action = (Button)game.Control("Action Key");
        var menu = (Button)game.Control("Menu Key");
        // G is Action Key's current binding; clicking it starts listening, a lone modifier keeps
        // waiting, and the next key is stored together with the modifiers held.
        game.Run("click G");
        Assert.Equal("Press a key…", action.text);
        game.Run("press leftctrl");
        Assert.Equal("Press a key…", action.text);
        game.Run("press leftctrl f9");
        Assert.Equal("LeftControl + F9", action.text);
        // Checked through the plugin's ConfigEntry as well as the button text, so the editor and
        // the stored shortcut must agree.
        var stored = (KeyboardShortcut)Game.Value("test.alpha", "Editors", "ActionKey");
        Assert.Equal(KeyCode.F9, stored.MainKey);
        Assert.Equal(new[] { KeyCode.LeftControl }, stored.Modifiers);

        // Backspace while listening clears the binding to KeyCode.None, shown as Not bound.
        game.Run("click LeftControl + F9", "press backspace");
        Assert.Equal("Not bound", action.text);
        Assert.Equal(KeyCode.None, ((KeyboardShortcut)Game.Value("test.alpha", "Editors", "ActionKey")).MainKey);

        // Escape while listening leaves the binding as it was, and the Options root is still found
        // afterwards.
        game.Run("click Not bound", "press escape", "press escape");
        Assert.Equal("Not bound", action.text);
        Assert.NotNull(game.Host.Find("OptionsRoot"));

        // Tab is captured as the binding while listening instead of moving between tabs, and the
        // Mods page stays shown.
        game.Run("click Not bound", "press tab");
        Assert.Equal("Tab", action.text);
        Assert.Equal(DisplayStyle.Flex, game.OptionsRoot.Q("ModsTab").style.display);

        // Starting capture on Menu Key while Action Key listens moves listening over and leaves
        // Action Key's Tab intact.
        game.Run("click Tab", "click LeftShift + H");
        Assert.Equal("Tab", action.text);
        Assert.Equal("Press a key…", menu.text);
        // Switching mods through the picker must end any capture in progress, checked through the
        // static KeyRebind.Listening flag.
        game.Run("click " + game.Picker.text);
        Assert.False(KeyRebind.Listening);
    }

    [Fact]
    public void RebindingTheOpenKeyMakesTheNewKeyOpenTheScreen()
    {
        using var game = new Game();
        game.Run("options", "click Mods");
        game.PickMod("ModSettings");
        // ModSettings lists its own open key, currently F8; it is rebound to F7 and Options is
        // closed.
        game.Run("click F8", "press f7", "wait 0.1", "press escape");
        Assert.Contains("OpenKey = F7", System.IO.File.ReadAllText(game.ConfigPath("privozo.modsettings")));
        // The new key is written to the .cfg file, the old key stops opening the screen and the
        // new one opens it on Mods.
        game.Run("press f8");
        Assert.Null(game.Host.Find("OptionsRoot"));
        game.Run("press f7");
        OptionsShownOnMods(game, game.Host.MainMenu);
    }

    [Fact]
    public void NavigationLinksTheTabButtonThePageAndResetDefaults()
    {
        using var game = new Game();
        game.Run("options", "click Mods");
        game.PickMod("Alpha Mod");
        // Volume is the last control on Alpha Mod's page.
        VisualElement button = game.OptionsRoot.Q("ModsTabBtn"), last = game.Control("Volume");
        game.Run("click Mods", "nav down");
        Assert.Same(game.Picker, game.Host.Focused);
        game.Run("nav up");
        Assert.Same(button, game.Host.Focused);
        game.Run("nav up");
        Assert.Same(last, game.Host.Focused);
        // From the tab button, down reaches the picker, up returns, and up again goes to the
        // page's last control, which the ScrollView scrolls to; down from there reaches Reset
        // defaults.
        Assert.Same(last, game.OptionsRoot.Q<ScrollView>().scrolledTo);
        game.Run("nav down");
        Assert.Same(game.OptionsRoot.Q("ResetDefaultsBtn"), game.Host.Focused);
    }

    [Fact]
    public void OpenDropdownMenuTakesTheScreensStyleSheetsOnce()
    {
        using var game = new Game();
        game.Run("options", "click Mods");
        game.PickMod("Alpha Mod");
        VisualElement sky = game.Control("Sky");
        sky.Focus();
        game.Run("submit");
        // Submit followed by a pointer down on the field opens the popup; the empty command lets
        // the host process a frame.
        sky.SendEvent(new PointerDownEvent());
        game.Run("");
        // The popup is found by its class on the main menu panel and must carry the skinned class
        // and exactly one style sheet, the same object as the Options root's first, so opening
        // does not add sheets twice.
        VisualElement menu = game.Host.MainMenu.Panel.visualTree.Q(className: "unity-base-dropdown");
        Assert.True(menu.ClassListContains("trash-dropdown-skinned"));
        Assert.Equal(1, menu.styleSheets.count);
        Assert.Same(game.OptionsRoot.styleSheets[0], menu.styleSheets[0]);
    }

    [Fact]
    public void QuittingSavesRestoresTheFocusNameAndRemovesOnlyItsOwnPatches()
    {
        // Another Harmony owner patches OptionsUI.CycleTab before the game starts; the finally
        // block removes only that owner so later tests start unpatched.
        var other = new Harmony("test.other");
        var cycleTab = AccessTools.Method(typeof(OptionsUI), "CycleTab");
        other.Patch(cycleTab, postfix: new HarmonyMethod(typeof(HotkeyTests), nameof(OtherModsPostfix)));
        try
        {
            MenuScene options;
            string path;
            // The Game is disposed at the end of this block, so the checks below see what quitting
            // left behind.
            using (var game = new Game())
            {
                options = UnityEngine.Object.FindFirstObjectByType<MainMenuUI>(FindObjectsInactive.Include).OptionsScene;
                path = game.ConfigPath("test.alpha");
                game.Run("press f8");
                game.PickMod("Alpha Mod");
                game.Run("click On");
            }
            // Enabled is on disk as false even though nothing waited for a timed save, and the
            // default focus name is back on AudioTabBtn after F8 opened Options on Mods.
            Assert.Contains("Enabled = false", System.IO.File.ReadAllText(path));
            Assert.Equal("AudioTabBtn", options.DefaultFocusElementName);
            Assert.Equal(new[] { "test.other" }, Harmony.GetPatchInfo(cycleTab).Owners);
            // test.other must remain the only owner on CycleTab, and MenuScene.OnNavigationCancel
            // must have no owner; the fallback covers GetPatchInfo returning null for a method
            // with no patches.
            Assert.Empty(Harmony.GetPatchInfo(AccessTools.Method(typeof(MenuScene), "OnNavigationCancel"))?.Owners ?? Enumerable.Empty<string>());
        }
        finally { other.UnpatchAll("test.other"); }
    }
}
