/*
 * Builds an editor row for one config entry. It reads the entry's type and its acceptable-values
 * object, asks EditorKinds for an editor kind, and wires the matching Rows or KeyRebind control.
 * Every control reads the current value from entry.BoxedValue, and every write goes through one
 * shared set closure that calls ConfigWriter.Set and then the page's changed callback. Build
 * returns the control's refresh action. BuildBroken builds a read-only row instead, and the
 * private helpers read the generic list and range types by reflection.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BepInEx.Configuration;
using UnityEngine.UIElements;

namespace ModSettings
{
    /// <summary>
    /// Turns one config entry into its editor row. The choice of editor comes
    /// from EditorKinds; this file wires the chosen control to the entry.
    /// </summary>
    internal static class SettingEditors
    {
        /// <summary>
        /// Builds a setting's row, picked from its type and its acceptable
        /// values. The returned action repaints the control from the current
        /// value without writing anything back.
        /// </summary>
        public static Action Build(VisualElement parent, SettingInfo setting, VisualElement skinRoot, Action changed)
        {
            var entry = setting.Entry;
            var type = entry.SettingType;
            var acceptable = entry.Description?.AcceptableValues;

            var row = Rows.Row(setting.Name, setting.Description);
            // The set closure captures this variable rather than its value, so writes made after
            // the note is created further down can reveal it.
            Label restart = null;

            // Every write goes through ConfigWriter; the page is told either
            // way, and a successful write shows the restart note.
            Func<object, bool> set = value =>
            {
                if (!ConfigWriter.Set(entry, value))
                {
                    changed();
                    return false;
                }
                if (restart != null) restart.style.display = DisplayStyle.Flex;
                changed();
                return true;
            };

            // Only an AcceptableValueList yields choices, so a list takes precedence over a range
            // when the acceptable kind is passed to EditorKinds.
            var choices = ListValues(acceptable);
            var kind = EditorKinds.Choose(type, type == typeof(KeyboardShortcut),
                choices != null ? Acceptable.List : (IsRange(acceptable) ? Acceptable.Range : Acceptable.None),
                choices?.Count ?? 0);

            Action refresh;
            switch (kind)
            {
                case EditorKind.Toggle:
                    // Next and previous both invert the bool, so a click, left or right each flips
                    // On and Off.
                    Rows.Cycle(row,
                        () => (bool)entry.BoxedValue ? "On" : "Off",
                        () => set(!(bool)entry.BoxedValue),
                        () => set(!(bool)entry.BoxedValue),
                        out refresh);
                    break;

                case EditorKind.Cycle:
                {
                    // Choices come from the acceptable list, or else from every enum value in
                    // declared order. Stepping adds or subtracts one from the current index and
                    // lets Picker.Wrap map it into the list; a value missing from the list has
                    // index -1, so next asks for index 0.
                    var labels = choices ?? Enum.GetValues(type).Cast<object>().ToList();
                    Rows.Cycle(row,
                        () => Label(entry.BoxedValue, type),
                        () => set(labels[Picker.Wrap(IndexOf(labels, entry.BoxedValue) + 1, labels.Count)]),
                        () => set(labels[Picker.Wrap(IndexOf(labels, entry.BoxedValue) - 1, labels.Count)]),
                        out refresh);
                    break;
                }

                case EditorKind.Dropdown:
                {
                    var labels = choices ?? Enum.GetValues(type).Cast<object>().ToList();
                    // The shown labels line up by position with the values, so the dropdown's
                    // index maps straight back to labels[index]. When the current value is
                    // missing, getIndex gives -1 and the row shows the value's own label.
                    var shown = labels.Select(c => Label(c, type)).ToList();
                    Rows.Dropdown(row, shown,
                        () => IndexOf(labels, entry.BoxedValue),
                        () => Label(entry.BoxedValue, type),
                        index => set(labels[index]),
                        skinRoot, out refresh);
                    break;
                }

                case EditorKind.Slider:
                case EditorKind.SliderInt:
                {
                    // The range's MinValue and MaxValue are read by reflection as objects and
                    // converted to float slider bounds.
                    var (min, max) = Range(acceptable);
                    bool integer = kind == EditorKind.SliderInt;
                    // The slider always works in float, whatever the entry's numeric type, and
                    // each write is converted back to that type with ChangeType.
                    Rows.Slider(row,
                        Convert.ToSingle(min, CultureInfo.InvariantCulture),
                        Convert.ToSingle(max, CultureInfo.InvariantCulture),
                        integer,
                        () => Convert.ToSingle(entry.BoxedValue, CultureInfo.InvariantCulture),
                        // The float is widened through its shortest text, so 0.3 reaches a double
                        // setting as 0.3 and not 0.30000001192092896.
                        v => set(Convert.ChangeType(integer ? ValueParsing.SnapInteger(v)
                                                    : double.Parse(ValueParsing.Format(v), CultureInfo.InvariantCulture), type,
                                                    CultureInfo.InvariantCulture)),
                        out refresh);
                    break;
                }

                case EditorKind.NumberText:
                    // Because of the &&, set is skipped when the text does not parse; the false
                    // result makes Rows.Text repaint the stored value.
                    Rows.Text(row,
                        () => ValueParsing.Format(entry.BoxedValue),
                        text => ValueParsing.TryParseNumber(text, type, out object value) && set(value),
                        out refresh);
                    break;

                case EditorKind.Text:
                    Rows.Text(row,
                        () => (string)entry.BoxedValue ?? "",
                        text => set(text),
                        out refresh);
                    break;

                case EditorKind.Key:
                    KeyRebind.Create(row, entry, set, out refresh);
                    break;

                default:
                    // Any other kind shows the serialized value and never writes.
                    Rows.ReadOnly(row, () => entry.GetSerializedValue() + "  (edit in the config file)", out refresh);
                    break;
            }

            // The note is added after the control, so it sits below it, and it stays hidden until
            // a write succeeds.
            if (setting.RestartRequired)
                restart = Rows.Note(row, "restart needed");
            // A read-only setting still gets its full control, but the whole row is disabled.
            if (setting.ReadOnly)
                row.SetEnabled(false);

            parent.Add(row);
            return refresh;
        }

        /// <summary>
        /// A row that only reports why a setting could not be opened.
        /// </summary>
        public static void BuildBroken(VisualElement parent, SettingInfo setting)
        {
            var row = Rows.Row(setting.Name, setting.Description);
            Rows.ReadOnly(row, () => "can't edit here", out _);
            parent.Add(row);
        }

        private static List<object> ListValues(AcceptableValueBase acceptable)
        {
            var type = acceptable?.GetType();
            // Returns null unless the runtime type is a closed AcceptableValueList<>. The
            // AcceptableValues array is read by reflection because its element type is not known
            // here, and each element arrives boxed.
            if (type == null || !type.IsGenericType
                || type.GetGenericTypeDefinition() != typeof(AcceptableValueList<>)) return null;
            return ((Array)type.GetProperty("AcceptableValues").GetValue(acceptable)).Cast<object>().ToList();
        }

        private static bool IsRange(AcceptableValueBase acceptable)
        {
            var type = acceptable?.GetType();
            return type != null && type.IsGenericType
                && type.GetGenericTypeDefinition() == typeof(AcceptableValueRange<>);
        }

        private static (object, object) Range(AcceptableValueBase acceptable)
        {
            var type = acceptable.GetType();
            return (type.GetProperty("MinValue").GetValue(acceptable),
                    type.GetProperty("MaxValue").GetValue(acceptable));
        }

        /// <summary>
        /// object.Equals compares boxed values by type and value, so a boxed 3 matches a boxed int
        /// 3 but not a boxed long 3.
        /// </summary>
        private static int IndexOf(List<object> choices, object value)
        {
            for (int i = 0; i < choices.Count; i++)
                if (Equals(choices[i], value)) return i;
            return -1;
        }

        private static string Label(object value, Type type)
            => type.IsEnum ? Names.Humanize(value.ToString()) : TomlTypeConverter.ConvertToString(value, type);
    }
}
