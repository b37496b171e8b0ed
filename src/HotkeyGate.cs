namespace ModSettings;

/// <summary>
/// Everything a press of the mod's open key is allowed to do, as data.
/// </summary>
internal static class HotkeyGate
{
    public static HotkeyAction Decide(HotkeyState s)
    {
        // Every blocking condition outranks an already open options menu, so typing or capturing
        // keys never switches tabs.
        if (s.TextFieldFocused || s.Rebinding || s.Loading || s.MenusSuppressed || s.OtherMenuOpen)
            return HotkeyAction.None;
        if (s.OptionsActive) return HotkeyAction.ShowModsTab;
        // Only without a host on screen does the key do nothing while no blocker applies.
        if (!s.HasMenuHost) return HotkeyAction.None;
        return HotkeyAction.OpenOptions;
    }
}
