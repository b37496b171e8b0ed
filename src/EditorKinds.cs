using System;

namespace ModSettings;

/// <summary>
/// Every type a setting can hold, the control family it becomes, and how many choices one fits.
/// </summary>
/// <remarks>
/// Pure: no Unity, no BepInEx, so it is unit-testable. <see cref="SettingEditors"/> constructs the
/// control this names.
/// </remarks>
internal static class EditorKinds
{
    /// <summary>
    /// Exact types only; a nullable or enum-backed integer is not matched here.
    /// </summary>
    private static readonly Type[] Integers =
    {
        typeof(int), typeof(long), typeof(short), typeof(byte), typeof(sbyte),
        typeof(uint), typeof(ushort), typeof(ulong),
    };

    private static readonly Type[] Reals = { typeof(float), typeof(double), typeof(decimal) };

    public static bool IsInteger(Type type) => Array.IndexOf(Integers, type) >= 0;

    public static bool IsReal(Type type) => Array.IndexOf(Reals, type) >= 0;

    /// <summary>
    /// A list of up to 6 choices cycles in place; 7 or more get a dropdown.
    /// </summary>
    public const int MaxCycleChoices = 6;

    /// <summary>The control a setting becomes, from its type and what BepInEx says is acceptable.</summary>
    public static EditorKind Choose(Type type, bool isShortcut, Acceptable acceptable, int listCount)
    {
        // Bool comes first so a bool with an acceptable list still draws as a toggle.
        if (type == typeof(bool)) return EditorKind.Toggle;
        if (isShortcut) return EditorKind.Key;

        // An explicit acceptable list wins over the type, so a string or number with a list
        // becomes a choice control.
        if (acceptable == Acceptable.List)
            return listCount <= MaxCycleChoices ? EditorKind.Cycle : EditorKind.Dropdown;

        if (type.IsEnum)
        {
            // A flags enum can hold combinations that a single-choice control cannot show, so it
            // is not editable.
            if (type.IsDefined(typeof(FlagsAttribute), false)) return EditorKind.ReadOnly;
            return Enum.GetValues(type).Length <= MaxCycleChoices ? EditorKind.Cycle : EditorKind.Dropdown;
        }

        // A range on a type that is neither integer nor real falls through to the type checks
        // below.
        if (acceptable == Acceptable.Range)
        {
            if (IsInteger(type)) return EditorKind.SliderInt;
            if (IsReal(type)) return EditorKind.Slider;
        }

        if (IsInteger(type) || IsReal(type)) return EditorKind.NumberText;
        if (type == typeof(string)) return EditorKind.Text;
        return EditorKind.ReadOnly;
    }
}
