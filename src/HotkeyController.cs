using Ox1;
using System;
using System.Collections.Generic;
using System.Reflection;
using Trash;
using UnityEngine;
using UnityEngine.UIElements;

namespace ModSettings;

/// <summary>
/// Polls the open-key bind and decides whether it lands.
/// </summary>
/// <remarks>
/// The only way in is a <see cref="MenuSceneStack.PushActiveScene"/> of the host's options scene,
/// with the Mods tab button as its default focus for that one open.
/// </remarks>
internal sealed class HotkeyController : MonoBehaviour
{
    /// <summary>
    /// Runs per frame, so pending saves and rebind capture advance even while the options menu is
    /// closed.
    /// </summary>
    private void Update()
    {
        try
        {
            KeyRebind.Tick();
            ConfigWriter.Tick(Time.unscaledTime);
            if (Hotkey.WasPressed(Plugin.OpenKey.Value)) OnOpenKey();
        }
        catch (Exception e)
        {
            // Only the first failure is logged, so an error repeating every frame does not flood
            // the log.
            if (!_loggedError)
            {
                _loggedError = true;
                Plugin.Log.LogError($"Mod settings update failed. {e}");
            }
        }
    }

    private bool _loggedError;

    private void OnDestroy()
    {
        // Pending changes are written before the object goes, and the options scene gets its own
        // focus name back.
        ConfigWriter.Flush();
        RestoreFocusName();
    }

    private static void OnOpenKey()
    {
        FindHost(out MenuSceneStack stack, out MenuScene hostScene, out MenuScene optionsScene);
        OptionsUI options = ModsTabInstaller.Active;
        switch (HotkeyGate.Decide(new HotkeyState
        {
            OptionsActive = options != null && options.isActiveAndEnabled,
            TextFieldFocused = TextFieldFocused(options),
            Rebinding = KeyRebind.Listening,
            Loading = LoadingScreenUI.IsVisible,
            MenusSuppressed = MenuSceneManager.MenusSuppressed,
            HasMenuHost = stack != null && optionsScene != null,
            OtherMenuOpen = OtherMenuOpen(stack, hostScene, optionsScene),
        }))
        {
            case HotkeyAction.ShowModsTab:
                ModsTabInstaller.ShowMods(options);
                break;
            case HotkeyAction.OpenOptions:
                Open(stack, optionsScene);
                break;
        }
    }

    private static void FindHost(out MenuSceneStack stack, out MenuScene hostScene, out MenuScene optionsScene)
    {
        stack = null;
        hostScene = null;
        optionsScene = null;

        // The in-game menu is looked for before the main menu; inactive objects count, since the
        // menu may be hidden.
        MidgameUI midgame = FindFirstObjectByType<MidgameUI>(FindObjectsInactive.Include);
        if (midgame != null)
        {
            optionsScene = midgame.OptionsScene;
            hostScene = midgame.GetComponentInParent<MenuScene>(true);
            stack = midgame.GetComponentInParent<MenuSceneStack>(true);
            return;
        }

        MainMenuUI mainMenu = FindFirstObjectByType<MainMenuUI>(FindObjectsInactive.Include);
        if (mainMenu != null)
        {
            optionsScene = mainMenu.OptionsScene;
            hostScene = mainMenu.GetComponentInParent<MenuScene>(true);
            stack = mainMenu.GetComponentInParent<MenuSceneStack>(true);
        }
    }

    /// <summary>
    /// Private on <see cref="MenuSceneManager"/>, so it is reached through reflection.
    /// </summary>
    private static readonly FieldInfo OpenStacks =
        typeof(MenuSceneManager).GetField("_stack", BindingFlags.NonPublic | BindingFlags.Static);

    private static bool OtherMenuOpen(MenuSceneStack stack, MenuScene hostScene, MenuScene optionsScene)
    {
        // A null field or value, when the lookup fails, counts as no other stacks open.
        List<MenuSceneStack> open = OpenStacks?.GetValue(null) as List<MenuSceneStack>;
        if (open != null)
        {
            foreach (MenuSceneStack candidate in open)
            {
                // Any open stack other than the host's is another menu, and the key does nothing
                // over it.
                if (candidate != stack) return true;
            }
        }

        // A scene active on the host's own stack that is neither the host nor its options is some
        // other menu, and the bind may not stack this one on top of it.
        return stack != null && MenuSceneManager.IsStackOpen(stack)
            && stack.TryGetActiveScene(out MenuScene active)
            && active != hostScene && active != optionsScene;
    }

    /// <summary>
    /// Pushes the options scene with the Mods tab button as its default focus, remembering the
    /// original name so it can be put back.
    /// </summary>
    private static void Open(MenuSceneStack stack, MenuScene optionsScene)
    {
        // Undoes an earlier swap first, so a repeat open cannot save "ModsTabBtn" as the original
        // name.
        RestoreFocusName();
        _focusSwapped = optionsScene;
        _originalFocusName = optionsScene.DefaultFocusElementName;
        optionsScene.DefaultFocusElementName = ModsTabInstaller.ButtonName;

        // Pending only for the duration of the push, and cleared by the finally even if the push
        // throws.
        ModsTabInstaller.OpenOnModsPending = true;
        try { stack.PushActiveScene(optionsScene); }
        finally { ModsTabInstaller.OpenOnModsPending = false; }
    }

    private static MenuScene _focusSwapped;
    private static string _originalFocusName;

    internal static void RestoreFocusName()
    {
        if (_focusSwapped == null) return;
        _focusSwapped.DefaultFocusElementName = _originalFocusName;
        _focusSwapped = null;
        _originalFocusName = null;
    }

    /// <summary>
    /// Focus anywhere inside a text field, where the open key is a keystroke for the field.
    /// </summary>
    private static bool TextFieldFocused(OptionsUI options)
    {
        if (options == null) return false;

        // Without options access being ready, no text field counts as focused.
        VisualElement focused = OptionsAccess.Ready ? OptionsAccess.Root(options)?.panel?.focusController?.focusedElement as VisualElement : null;
        return focused is TextField || focused?.GetFirstAncestorOfType<TextField>() != null;
    }
}
