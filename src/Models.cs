/*
 * Plain data about where a setting sits and whether it shows, plus enums for editor kinds and
 * acceptable-value shapes.
 */
namespace ModSettings
{
    internal struct SettingFacts
    {
        public string Section;
        public string Name;
        public int Order;
        public bool Advanced;
        public bool Hidden;
    }

    internal enum EditorKind { Toggle, Cycle, Dropdown, SliderInt, Slider, NumberText, Text, Key, ReadOnly }
    internal enum Acceptable { None, List, Range }
}
