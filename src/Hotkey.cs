using BepInEx.Configuration;
using System;
using UnityEngine;
using UnityEngine.InputSystem;

namespace ModSettings;

/// <summary>
/// Evaluates the open-key bind through the new Input System, and translates legacy key names.
/// </summary>
/// <remarks>
/// BepInEx's <c>KeyboardShortcut</c> is built on the legacy <c>UnityEngine.KeyCode</c>, while the new
/// Input System's <see cref="Keyboard"/> is indexed by its own <see cref="Key"/>.
/// </remarks>
internal static class Hotkey
{
    /// <summary>
    /// Reads the bind through the new Input System's keyboard: the main key pressed this frame with
    /// every modifier held.
    /// </summary>
    public static bool WasPressed(KeyboardShortcut shortcut)
    {
        Keyboard keyboard = Keyboard.current;
        // An unbound shortcut never fires, even with modifiers held.
        if (keyboard == null || shortcut.MainKey == KeyCode.None) return false;
        // A key with no Input System counterpart makes the whole bind never fire, rather than fire
        // on the main key alone.
        if (!TryGetKey(shortcut.MainKey, out Key key) || !keyboard[key].wasPressedThisFrame) return false;
        foreach (KeyCode modifier in shortcut.Modifiers)
        {
            // Held modifiers not in the bind do not block it; Ctrl+F also fires a plain F bind.
            if (!TryGetKey(modifier, out Key held) || !keyboard[held].isPressed) return false;
        }
        return true;
    }

    public static bool TryGetKey(KeyCode code, out Key key)
        => Enum.TryParse(KeyNames.ToKeyName(code.ToString()), true, out key) && key != Key.None;

    public static bool TryGetKeyCode(Key key, out KeyCode code)
        => Enum.TryParse(KeyNames.ToKeyCodeName(key.ToString()), true, out code) && code != KeyCode.None;
}
