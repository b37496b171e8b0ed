/*
 * Reaches private members of OptionsUI by reflection: Init looks up the nested Tab type, its
 * fields and the screen's fields and methods once and caches them, then the other methods wrap
 * those cached members as typed calls. Init must run, and Ready be true, before any other method
 * is used, since they use the cached members without null checks. Tab instances are handled as
 * plain object because the Tab type is only known at run time.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.UIElements;
using Trash;

namespace ModSettings;

/// <summary>
/// The bridge into the stock Options screen (Trash.OptionsUI): its private Tab type,
/// tab list, root, current tab, reset button and tab handlers, looked up once here.
/// When any of them is missing, Ready stays false and there is no Mods tab.
/// </summary>
internal static class OptionsAccess
{
    private static Type _tabType;
    private static FieldInfo _tabButton, _tabContent, _tabReset;
    private static FieldInfo _tabs, _root, _currentTab, _resetButton;
    private static MethodInfo _clickTab, _tabButtonFocused, _setNav;

    public static bool Ready { get; private set; }

    public static bool Init()
    {
        Type ui = typeof(OptionsUI);
        _tabType = ui.GetNestedType("Tab", BindingFlags.Public | BindingFlags.NonPublic);
        _tabButton = _tabType?.GetField("Button", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
        _tabContent = _tabType?.GetField("Content", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
        _tabReset = _tabType?.GetField("ResetDefaults", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
        _tabs = ui.GetField("_tabs", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
        _root = ui.GetField("_root", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
        _currentTab = ui.GetField("_currentTab", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
        _resetButton = ui.GetField("_resetDefaultsBtn", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
        // The Tab type is the parameter signature, so with no Tab type the lookup is skipped: a
        // null entry in the types array would make GetMethod throw.
        _clickTab = _tabType == null ? null : ui.GetMethod("ClickTab", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance,
            null, new[] { _tabType }, null);
        _tabButtonFocused = _tabType == null ? null : ui.GetMethod("OnTabButtonFocused", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance,
            null, new[] { _tabType }, null);
        // Found by name alone, so its parameters are not checked here; SetNav supplies an element,
        // a direction and a Func in that order.
        _setNav = ui.GetMethod("SetDirectionalNavForElement", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

        var missing = new List<string>();
        // Every missing member is collected before the warning, so one log line names all of them
        // rather than only the first.
        void Check(object member, string name) { if (member == null) missing.Add(name); }
        Check(_tabType, "Tab"); Check(_tabButton, "Tab.Button"); Check(_tabContent, "Tab.Content"); Check(_tabReset, "Tab.ResetDefaults");
        Check(_tabs, "_tabs"); Check(_root, "_root"); Check(_currentTab, "_currentTab"); Check(_resetButton, "_resetDefaultsBtn");
        Check(_clickTab, "ClickTab"); Check(_tabButtonFocused, "OnTabButtonFocused"); Check(_setNav, "SetDirectionalNavForElement");
        Ready = missing.Count == 0;
        if (!Ready) Plugin.Log.LogWarning("The Options screen changed (" + string.Join(", ", missing) + " not found); the Mods tab is unavailable.");
        return Ready;
    }

    public static VisualElement Root(OptionsUI ui) => (VisualElement)_root.GetValue(ui);
    public static Button ResetButton(OptionsUI ui) => (Button)_resetButton.GetValue(ui);

    /// <summary>A new Tab holding the button, content and reset action.</summary>
    public static object MakeTab(Button button, VisualElement content, Action resetDefaults)
    {
        // Built through Tab's parameterless constructor, then filled field by field.
        object tab = Activator.CreateInstance(_tabType);
        _tabButton.SetValue(tab, button);
        _tabContent.SetValue(tab, content);
        _tabReset.SetValue(tab, resetDefaults);
        return tab;
    }

    /// <summary>Appends the Tab to the screen's array unless its content is already there.</summary>
    public static void AppendTab(OptionsUI ui, object tab)
    {
        // Arrays cannot grow, so a copy one longer replaces the screen's field: with 4 tabs, a
        // 5-slot array is made and the new tab goes at index 4.
        var current = (Array)_tabs.GetValue(ui);
        object content = _tabContent.GetValue(tab);
        foreach (object existing in current)
        {
            // Reference comparison of contents, so calling this on every reopening adds the Mods
            // tab only once.
            if (_tabContent.GetValue(existing) == content) return;
        }
        Array grown = Array.CreateInstance(_tabType, current.Length + 1);
        Array.Copy(current, grown, current.Length);
        grown.SetValue(tab, current.Length);
        _tabs.SetValue(ui, grown);
    }

    /// <summary>
    /// True only when the screen's current Tab holds this very content element, compared by
    /// reference.
    /// </summary>
    public static bool IsCurrent(OptionsUI ui, VisualElement content) =>
        ReferenceEquals(_tabContent.GetValue(_currentTab.GetValue(ui)), content);

    /// <summary>
    /// Runs the screen's own tab switching; an exception inside it reaches the caller wrapped in a
    /// TargetInvocationException.
    /// </summary>
    public static void ClickTab(OptionsUI ui, object tab) => _clickTab.Invoke(ui, new[] { tab });

    /// <summary>The screen's handler for a focused tab button.</summary>
    public static void TabButtonFocused(OptionsUI ui, object tab) => _tabButtonFocused.Invoke(ui, new[] { tab });

    /// <summary>Sets where directional navigation goes from an element, through the screen's own method.</summary>
    public static void SetNav(OptionsUI ui, VisualElement element, NavigationMoveEvent.Direction direction,
        Func<VisualElement, VisualElement> next) =>
        _setNav.Invoke(ui, new object[] { element, direction, next });
}
