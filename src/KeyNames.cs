using System;

namespace ModSettings;

/// <summary>
/// Translation between the legacy input API's key names and the new one's, which are not the same
/// enum. BepInEx's <c>KeyboardShortcut</c> is built on <c>UnityEngine.KeyCode</c>, the new Input
/// System's <see cref="UnityEngine.InputSystem.Keyboard"/> is indexed by
/// <see cref="UnityEngine.InputSystem.Key"/>. The two enums share most names exactly, so parsing one
/// as the other succeeds everywhere except this handful.
/// </summary>
internal static class KeyNames
{
    /// <summary>Spelled differently on the other side; every other name is shared verbatim.</summary>
    private static readonly (string Legacy, string Modern)[] Renamed =
    {
        ("Return", "Enter"), ("KeypadEnter", "NumpadEnter"),
        ("KeypadPlus", "NumpadPlus"), ("KeypadMinus", "NumpadMinus"),
        ("KeypadMultiply", "NumpadMultiply"), ("KeypadDivide", "NumpadDivide"),
        ("KeypadPeriod", "NumpadPeriod"), ("KeypadEquals", "NumpadEquals"),
        ("LeftControl", "LeftCtrl"), ("RightControl", "RightCtrl"),
        ("LeftCommand", "LeftMeta"), ("RightCommand", "RightMeta"),
        ("BackQuote", "Backquote"),
        ("Print", "PrintScreen"), ("Numlock", "NumLock"), ("Menu", "ContextMenu"),
    };

    /// <summary>
    /// Legacy names, matched against KeyCode.ToString() by the rebind capture.
    /// </summary>
    private static readonly string[] Modifiers =
    {
        "LeftControl", "RightControl",
        "LeftShift", "RightShift",
        "LeftAlt", "RightAlt",
        "LeftCommand", "RightCommand",
        "AltGr",
    };

    /// <summary>The new Input System's name for a legacy key code name.</summary>
    public static string ToKeyName(string keyCode)
    {
        // The renamed table is checked before the prefix rules, so "KeypadEnter" becomes
        // "NumpadEnter" and not by prefix.
        foreach ((string legacy, string modern) in Renamed)
        {
            if (legacy == keyCode) return modern;
        }
        // Top-row digits: "Alpha5" becomes "Digit5".
        if (keyCode.StartsWith("Alpha", StringComparison.Ordinal)) return "Digit" + keyCode.Substring("Alpha".Length);
        // Other keypad keys share the suffix: "Keypad7" becomes "Numpad7".
        if (keyCode.StartsWith("Keypad", StringComparison.Ordinal)) return "Numpad" + keyCode.Substring("Keypad".Length);
        return keyCode;
    }

    public static string ToKeyCodeName(string key)
    {
        // The exact inverse of ToKeyName, so a key read from the keyboard is stored under a name
        // BepInEx parses.
        foreach ((string legacy, string modern) in Renamed)
        {
            if (modern == key) return legacy;
        }
        if (key.StartsWith("Digit", StringComparison.Ordinal)) return "Alpha" + key.Substring("Digit".Length);
        if (key.StartsWith("Numpad", StringComparison.Ordinal)) return "Keypad" + key.Substring("Numpad".Length);
        return key;
    }

    public static bool IsModifier(string keyCode) => Array.IndexOf(Modifiers, keyCode) >= 0;
}
