using BepInEx.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;
using Trash;
using UnityEngine;
using UnityEngine.UIElements;

namespace ModSettings;

/// <summary>
/// The body of the Mods tab: picks a mod and builds its rows.
/// </summary>
/// <remarks>
/// Which mods are installed and how the tab's first and last focusable controls are linked arrive
/// as constructor parameters.
/// </remarks>
internal sealed class ModsTab
{
    private readonly VisualElement _container;
    private readonly VisualElement _skinRoot;
    private readonly Action<VisualElement, VisualElement> _wireEdges;

    /// <summary>One refresh per built row, run to show values changed underneath.</summary>
    private readonly List<Action> _refreshers = new List<Action>();

    /// <summary>Remembered across panel close/reopen. By identity, not position.</summary>
    private static string _rememberedGuid;

    private List<ModInfo> _mods = new List<ModInfo>();
    private ModInfo _selected;
    private Button _picker;

    public ModsTab(VisualElement container, VisualElement skinRoot, Action<VisualElement, VisualElement> wireEdges)
    {
        _container = container;
        _skinRoot = skinRoot;
        _wireEdges = wireEdges;
    }

    /// <summary>Collects the mods and draws the page again.</summary>
    public void Rebuild()
    {
        _mods = SettingsRegistry.Collect();
        Render();
    }

    /// <summary>
    /// Puts the selected mod's settings back to their defaults in one pass.
    /// </summary>
    public void ResetSelectedMod()
    {
        if (_selected == null) return;
        foreach (SettingInfo setting in _selected.Settings)
        {
            // Hidden and read-only settings are left as they are.
            if (!setting.Hidden && !setting.ReadOnly) ConfigWriter.Set(setting.Entry, setting.Entry.DefaultValue);
        }
        RefreshAll();
    }

    private void Select(int index)
    {
        // Wraps, so going past the last mod gives the first, and before the first gives the last.
        _rememberedGuid = _mods[Picker.Wrap(index, _mods.Count)].Guid;
        Render();
        _picker?.Focus();
    }

    /// <summary>
    /// One mod at a time, picked with a cycle control, its settings grouped into sections.
    /// </summary>
    private void Render()
    {
        // A capture armed on a row about to be cleared is ended before its button goes.
        KeyRebind.Cancel();
        _container.Clear();
        _refreshers.Clear();
        _picker = null;
        _selected = null;

        if (_mods.Count == 0)
        {
            Rows.Message(_container, "No installed mods have settings.");
            // With no controls, the edges are unlinked instead of keeping stale ones.
            _wireEdges(null, null);
            return;
        }

        // Falls back to a valid index when the remembered mod is gone.
        int index = Picker.IndexOf(_mods.Select(m => m.Guid).ToList(), _rememberedGuid);
        _selected = _mods[index];
        _rememberedGuid = _selected.Guid;

        // The picker steps to the next mod one way and the previous mod the other, wrapping around.
        SettingRow header = Rows.Row("Mod");
        ModInfo mod = _selected;
        _picker = Rows.Cycle(
            header,
            () => mod.Name + "  " + mod.Version,
            () => Select(index + 1),
            () => Select(index - 1),
            out _);
        _container.Add(header);

        foreach (SettingGroup<SettingInfo> section in SettingOrder.Group(
            _selected.Settings, s => s.Facts))
        {
            Rows.Heading(_container, section.Heading);
            foreach (SettingInfo setting in section.Items)
            {
                _refreshers.Add(BuildRow(setting));
            }
        }

        VisualElement last = _container.Query<VisualElement>()
            .Where(v => v.focusable && v.canGrabFocus).ToList().LastOrDefault();
        // With no focusable setting the picker is both edges, so focus stays on it.
        _wireEdges(_picker, last ?? _picker);
    }

    private readonly static HashSet<string> LoggedRows = new HashSet<string>();

    /// <summary>
    /// One broken setting's row degrades on its own rather than taking every other setting on the
    /// page with it: whatever the failed build left behind is removed and a broken row drawn instead.
    /// </summary>
    private Action BuildRow(SettingInfo setting)
    {
        // Children present before this row, so a failed build can be rolled back to exactly this
        // count.
        int found = _container.childCount;
        try
        {
            return SettingEditors.Build(_container, setting, _skinRoot, RefreshAll);
        }
        catch (Exception e)
        {
            while (_container.childCount > found)
                _container.RemoveAt(_container.childCount - 1);
            SettingEditors.BuildBroken(_container, setting);

            // Logged once per mod and setting, not on every rebuild.
            if (LoggedRows.Add($"{setting.Mod.Guid}/{setting.Entry.Definition}"))
                Plugin.Log.LogWarning($"Can't show {setting.Mod.Name} / {setting.Entry.Definition} in the Mods tab. {e}");
            // A no-op refresher keeps one entry per row in the list.
            return () => { };
        }
    }

    private void RefreshAll()
    {
        foreach (Action refresh in _refreshers) refresh();
    }
}
