// Stand-in for the game's own UI (namespace Trash): the Options screen with its Audio and Keybinds
// tabs and the private members ModSettings reaches by reflection, the settings row element, the
// main menu and in-game menu that open Options, and the loading screen's flag. Tab is read as the
// Options screen's tab cycle.
using System;
using System.Runtime.CompilerServices;
using Ox1;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UIElements;

namespace Trash
{
    /// <summary>One row of a settings page.</summary>
    public class SettingRow : VisualElement
    {
        public SettingRow() => AddToClassList("setting-row");
    }

    public class LoadingScreenUI : MonoBehaviour
    {
        public static bool IsVisible { get; set; }
    }

    /// <summary>
    /// A menu screen with an Options button that pushes its OptionsScene; the main menu and the
    /// in-game menu are both one.
    /// </summary>
    public abstract class MenuHostUI : MonoBehaviour
    {
        public MenuScene OptionsScene;

        private VisualElement _root;

        protected abstract string Title { get; }

        private void Awake()
        {
            _root = new VisualElement { name = GetType().Name };
            _root.Add(new Label(Title));
            var options = new Button { name = "OptionsBtn", text = "Options" };
            options.clicked += () => GetComponentInParent<MenuSceneStack>(true).PushActiveScene(OptionsScene);
            _root.Add(options);
        }

        private void OnEnable() => GetComponentInParent<MenuSceneStack>(true).Panel.visualTree.Add(_root);
        private void OnDisable() => _root.RemoveFromHierarchy();
    }

    public class MainMenuUI : MenuHostUI
    {
        protected override string Title => "Main menu";
    }

    /// <summary>The in-game menu.</summary>
    public class MidgameUI : MenuHostUI
    {
        protected override string Title => "Paused";
    }

    /// <summary>The Options screen: a row of tab buttons, the tabs' pages, and a Reset defaults button.</summary>
    public class OptionsUI : MonoBehaviour
    {
        private class Tab
        {
            public Button Button;
            public VisualElement Content;
            public Action ResetDefaults;
        }

        private VisualElement _root;
        private Tab[] _tabs;
        private Tab _currentTab;
        private Button _resetDefaultsBtn;

        private void Awake()
        {
            _root = new VisualElement { name = "OptionsRoot" };
            _root.styleSheets.Add(new StyleSheet { name = "Options" });
            _root.Add(new Label("Options"));
            var tabRow = new VisualElement { name = "TabRow" };
            var contentArea = new VisualElement();
            contentArea.AddToClassList("content-area");
            var optionsPanel = new VisualElement { name = "OptionsPanel" };
            optionsPanel.Add(contentArea);

            var volume = new Slider(0f, 100f);
            volume.SetValueWithoutNotify(80f);
            _tabs = new[]
            {
                AddTab(tabRow, contentArea, "Audio", Row("Master volume", volume), () => volume.value = 100f),
                AddTab(tabRow, contentArea, "Keybinds", Row("Jump", new Label("Space")), null),
            };
            _resetDefaultsBtn = new Button { name = "ResetDefaultsBtn", text = "Reset defaults" };
            _resetDefaultsBtn.clicked += () => _currentTab.ResetDefaults?.Invoke();
            _root.Add(tabRow);
            _root.Add(optionsPanel);
            _root.Add(_resetDefaultsBtn);
        }

        /// <summary>A tab: its button, alone in a container on the tab row, and its page.</summary>
        private Tab AddTab(VisualElement tabRow, VisualElement contentArea, string title, VisualElement page, Action resetDefaults)
        {
            var tab = new Tab
            {
                Button = new Button { name = title + "TabBtn", text = title },
                Content = new VisualElement { name = title + "Tab" },
                ResetDefaults = resetDefaults,
            };
            tab.Button.AddToClassList("tab-button");
            tab.Button.clicked += () => ClickTab(tab);
            tab.Button.RegisterCallback<FocusInEvent>(_ =>
            {
                OnTabButtonFocused(tab);
                tab.Button.parent.AddToClassList("tab-button-container--focused");
            });
            tab.Button.RegisterCallback<FocusOutEvent>(_ => tab.Button.parent.RemoveFromClassList("tab-button-container--focused"));
            var container = new VisualElement();
            container.AddToClassList("tab-button-container");
            container.Add(tab.Button);
            tabRow.Add(container);
            tab.Content.AddToClassList("tab-content");
            tab.Content.Add(page);
            contentArea.Add(tab.Content);
            return tab;
        }

        private static SettingRow Row(string label, VisualElement control)
        {
            var row = new SettingRow();
            row.Add(new Label(label));
            row.Add(control);
            return row;
        }

        /// <summary>Shows the screen on its first tab.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnEnable()
        {
            GetComponentInParent<MenuSceneStack>(true).Panel.visualTree.Add(_root);
            Keyboard.current.onKeyDown += OnKeyDown;
            ClickTab(_tabs[0]);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnDisable()
        {
            Keyboard.current.onKeyDown -= OnKeyDown;
            _root.RemoveFromHierarchy();
        }

        private void OnKeyDown(Key key)
        {
            if (key == Key.Tab) CycleTab();
        }

        /// <summary>Clicks the next tab, the first after the last.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CycleTab() => ClickTab(_tabs[(Array.IndexOf(_tabs, _currentTab) + 1) % _tabs.Length]);

        /// <summary>Shows this tab's page alone and marks its button, and the button's container, active.</summary>
        private void ClickTab(Tab tab)
        {
            foreach (Tab each in _tabs)
            {
                bool current = each == tab;
                each.Content.style.display = current ? DisplayStyle.Flex : DisplayStyle.None;
                each.Button.EnableInClassList("tab-button--active", current);
                each.Button.parent.EnableInClassList("tab-button-container--active", current);
            }
            _currentTab = tab;
        }

        /// <summary>A tab button that takes focus shows its tab.</summary>
        private void OnTabButtonFocused(Tab tab)
        {
            if (tab != _currentTab) ClickTab(tab);
        }

        /// <summary>A move that way from the element goes to where next says, when it names an element.</summary>
        private void SetDirectionalNavForElement(VisualElement element, NavigationMoveEvent.Direction direction, Func<VisualElement, VisualElement> next)
        {
            element.RegisterCallback<NavigationMoveEvent>(evt =>
            {
                if (evt.direction != direction || !(next(element) is VisualElement to)) return;
                to.Focus();
                evt.StopPropagation();
                element.panel?.focusController.IgnoreEvent(evt);
            });
        }
    }
}
