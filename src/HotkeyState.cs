/*
 * Names the possible hotkey results and bundles the menu-state flags that a hotkey decision would
 * read; no logic lives here.
 */
namespace ModSettings
{
    internal enum HotkeyAction { None, ShowModsTab, OpenOptions }

    internal struct HotkeyState
    {
        public bool OptionsActive;
        public bool TextFieldFocused;
        public bool Rebinding;
        public bool Loading;
        public bool MenusSuppressed;
        public bool HasMenuHost;
        public bool OtherMenuOpen;
    }
}
