using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;
using Trash;

namespace ModSettings;

/// <summary>
/// Wires the Mods tab into Trash's stock Options UI. Its button copies the
/// "Keybinds" tab button's classes and its content copies the Audio tab's. Existing
/// elements are found again by name.
/// </summary>
internal static class ModsTabInstaller
{
    /// <summary>
    /// Element names are how a reopened screen finds the button and content it already holds, so
    /// they must stay unique within the Options root.
    /// </summary>
    public const string ButtonName = "ModsTabBtn";
    public const string ContentName = "ModsTab";

    public static OptionsUI Active { get; private set; }

    private static bool _warned;

    /// <summary>
    /// Set before the screen opens; Install consumes it once and clears it.
    /// </summary>
    public static bool OpenOnModsPending;

    public static void Install(OptionsUI ui)
    {
        // Record the open screen before anything can bail out below.
        Active = ui;
        // Without the reflected members nothing below can run, but Active is already recorded so
        // Closed still matches this screen.
        if (!OptionsAccess.Ready) return;
        VisualElement root = OptionsAccess.Root(ui);
        // Falls back to the root when the panel or its content area is absent, so the Audio tab
        // lookup still searches the whole tree.
        VisualElement page = root?.Q<VisualElement>("OptionsPanel")?.Q<VisualElement>(className: "content-area") ?? root;
        Button keybinds = root?.Q<Button>("KeybindsTabBtn");
        VisualElement audioContent = page?.Q<VisualElement>("AudioTab");
        if (root == null || keybinds == null || audioContent == null)
        {
            // The layout check repeats on every open, so the warning is logged only once per
            // session.
            if (!_warned)
            {
                _warned = true;
                Plugin.Log.LogWarning("The Options screen layout changed (KeybindsTabBtn or AudioTab not found); the Mods tab is unavailable.");
            }
            return;
        }

        // Created once; later opens find them again by name.
        Button button = root.Q<Button>(ButtonName) ?? CreateButton(ui, keybinds);
        VisualElement content = page.Q<VisualElement>(ContentName) ?? CreateContent(audioContent);

        // A null userData marks a button that has no Tab yet; wiring happens only then, so
        // handlers are never registered twice.
        if (button.userData == null)
        {
            // The reset action reads the ModsTab from content.userData when invoked, so it works
            // even though the ModsTab is created further down.
            button.userData = OptionsAccess.MakeTab(button, content, resetDefaults: () => (content.userData as ModsTab)?.ResetSelectedMod());
            WireButton(ui, button, content);
        }

        object tab = button.userData;
        // AppendTab skips a Tab whose content is already listed, so calling it on every open is
        // harmless.
        OptionsAccess.AppendTab(ui, tab);   // once, the first time the screen shows
        // Reopening must not show the Mods content or the active styling left over from the last
        // visit; the screen's own tab logic decides what opens.
        content.style.display = DisplayStyle.None;   // the tab starts closed
        button.RemoveFromClassList("tab-button--active");
        button.parent?.RemoveFromClassList("tab-button-container--active");

        if (content.userData is not ModsTab modsTab)
        {
            // The navigation closures reference the button and content, stable across
            // reopenings, so they are registered once with the tab's view.
            modsTab = new ModsTab(
                content.Q<ScrollView>(),
                root,
                (first, last) =>
                {
                    // Either end may be null when the tab has no controls, and then that end gets
                    // no navigation override.
                    if (first != null)
                        OptionsAccess.SetNav(ui, first, NavigationMoveEvent.Direction.Up, _ => button);
                    if (last != null)
                        OptionsAccess.SetNav(ui, last, NavigationMoveEvent.Direction.Down, _ => OptionsAccess.ResetButton(ui));
                });
            content.userData = modsTab;
        }
        // Rebuilt on every open so settings from newly loaded or changed mods are shown.
        modsTab.Rebuild();

        // A pending request to open on the Mods tab is honoured once the tab is rebuilt.
        if (OpenOnModsPending)
        {
            OpenOnModsPending = false;
            // Clicking has to wait for Rebuild, or the tab would open empty.
            OptionsAccess.ClickTab(ui, tab);
        }
    }

    /// <summary>The screen closed: abandon an unfinished rebind and save pending changes.</summary>
    public static void Closed(OptionsUI ui)
    {
        // Cancel before Flush so a half-captured key is not written out.
        KeyRebind.Cancel();
        ConfigWriter.Flush();
        HotkeyController.RestoreFocusName();
        // Only the screen that was installed last clears Active; a stale close leaves a newer
        // screen in place.
        if (Active == ui) Active = null;
    }

    /// <summary>Selects the Mods tab of an open screen.</summary>
    public static void ShowMods(OptionsUI ui)
    {
        VisualElement root = OptionsAccess.Root(ui);
        if (root?.Q<Button>(ButtonName)?.userData is { } mods)
            OptionsAccess.ClickTab(ui, mods);
    }

    /// <summary>
    /// A button with the stock tab button's classes and a "Mods" label, placed right
    /// after it.
    /// </summary>
    private static Button CreateButton(OptionsUI ui, Button template)
    {
        var button = new Button { name = ButtonName };
        // The active-state class is left off so the new button does not look selected.
        CopyClasses(template, button, "tab-button--active");
        if (!string.IsNullOrEmpty(template.text))
        {
            button.text = "Mods";
        }
        else
        {
            // The template's text sits in a child Label.
            var source = template.Q<Label>();
            var label = new Label("Mods");
            if (source != null) CopyClasses(source, label);
            button.Add(label);
        }

        // When the template is the only button in its container, the new button gets
        // a container of its own next to it.
        VisualElement host = template.parent;
        // Counting buttons tells a per-button container apart from one shared row of buttons.
        if (host?.parent != null && host.Query<Button>().ToList().Count == 1)
        {
            var container = new VisualElement();
            // State classes are dropped so the copied container starts neither active nor focused.
            CopyClasses(host, container, "tab-button-container--active", "tab-button-container--focused");
            container.Add(button);
            host.parent.Insert(host.parent.IndexOf(host) + 1, container);
        }
        else
        {
            host?.Insert(host.IndexOf(template) + 1, button);
        }
        return button;
    }

    private static void WireButton(OptionsUI ui, Button button, VisualElement content)
    {
        // userData is read on each click rather than captured, so the Tab assigned just before
        // wiring is the one used.
        button.clicked += () => OptionsAccess.ClickTab(ui, button.userData);
        button.RegisterCallback<FocusInEvent>(_ =>
        {
            OptionsAccess.TabButtonFocused(ui, button.userData);
            button.parent?.AddToClassList("tab-button-container--focused");
        });
        button.RegisterCallback<FocusOutEvent>(_ => button.parent?.RemoveFromClassList("tab-button-container--focused"));

        // Up from the button goes to the last control of the tab, down to the first.
        OptionsAccess.SetNav(ui, button, NavigationMoveEvent.Direction.Up, _ => Focusables(content).LastOrDefault());
        OptionsAccess.SetNav(ui, button, NavigationMoveEvent.Direction.Down, _ => Focusables(content).FirstOrDefault());
    }

    /// <summary>
    /// Same classes as the Audio tab content, so it carries the same layout.
    /// </summary>
    private static VisualElement CreateContent(VisualElement template)
    {
        var content = new VisualElement { name = ContentName };
        CopyClasses(template, content);
        content.style.display = DisplayStyle.None;
        var scroll = new ScrollView(ScrollViewMode.Vertical)
        {
            horizontalScrollerVisibility = ScrollerVisibility.Hidden,
            style = { flexGrow = 1 },
        };

        // The scroll view's own parts are taken out of focus navigation, and a control
        // that gains focus is scrolled into view.
        foreach (VisualElement element in scroll.Query<VisualElement>().ToList())
        {
            // The scroll view and its content container stay focusable; only scrollbars and other
            // internals are excluded.
            if (element != scroll && element != scroll.contentContainer)
                element.focusable = false;
        }
        scroll.RegisterCallback<FocusInEvent>(e =>
        {
            if (e.target is VisualElement target && target != scroll && scroll.contentContainer.Contains(target))
                scroll.ScrollTo(target);
        }, TrickleDown.TrickleDown);
        content.Add(scroll);
        // Placed right after the Audio content so it shares that parent's layout.
        template.parent.Insert(template.parent.IndexOf(template) + 1, content);
        return content;
    }

    private static List<VisualElement> Focusables(VisualElement container) =>
        container.Query<VisualElement>().Where(v => v.focusable && v.canGrabFocus).ToList();

    /// <summary>
    /// The game's styling is all class based, so a copied element only carries its
    /// look if the classes ride along: state classes are excepted, framework ones
    /// (unity-*) are never copied.
    /// </summary>
    private static void CopyClasses(VisualElement from, VisualElement to, params string[] except)
    {
        foreach (string name in from.GetClasses())
        {
            // Ordinal comparison keeps the prefix test independent of culture.
            if (!name.StartsWith("unity-", StringComparison.Ordinal) && Array.IndexOf(except, name) < 0)
                to.AddToClassList(name);
        }
    }
}
