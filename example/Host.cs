// The example host: plays the part of BepInEx, Unity and the game for ModSettings, none of which
// can be had here, on the stand-ins in stubs/. It loads the plugins, opens the game's main menu,
// runs frames and carries out typed commands.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using BepInEx;
using BepInEx.Bootstrap;
using ModSettings;
using Ox1;
using Trash;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UIElements;

namespace Example;

/// <summary>One run of the game, on a game folder, until it is disposed (the game quits).</summary>
public sealed class Host : IDisposable
{
    private readonly List<MenuSceneStack> _stacks = new List<MenuSceneStack>();

    /// <summary>
    /// Loads ModSettings and every plugin class in the DLLs under BepInEx/plugins, each listed with
    /// its metadata and started on a GameObject, then opens the main menu and runs a frame.
    /// </summary>
    public Host(string gameFolder)
    {
        Engine.Start();
        Paths.ConfigPath = Path.Combine(gameFolder, "BepInEx", "config");
        Chainloader.PluginInfos.Clear();
        Chainloader.Load(typeof(Plugin));
        string plugins = Path.Combine(gameFolder, "BepInEx", "plugins");
        if (Directory.Exists(plugins))
        {
            foreach (string dll in Directory.GetFiles(plugins, "*.dll", SearchOption.AllDirectories))
                foreach (Type type in Assembly.LoadFrom(dll).GetTypes())
                    if (type.IsSubclassOf(typeof(BaseUnityPlugin)) && type.IsDefined(typeof(BepInPlugin), false))
                        Chainloader.Load(type);
        }
        MainMenu = OpenMenu<MainMenuUI>("Main menu");
        Engine.RunFrame();
    }

    /// <summary>The main menu's stack.</summary>
    public MenuSceneStack MainMenu { get; }

    /// <summary>
    /// Opens a menu stack on a scene holding a T, whose OptionsScene is an Options screen of the
    /// stack's own.
    /// </summary>
    public MenuSceneStack OpenMenu<T>(string name) where T : MenuHostUI
    {
        MenuSceneStack stack = new GameObject(name).AddComponent<MenuSceneStack>();
        MenuScene host = Scene(stack, name, "OptionsBtn");
        MenuScene options = Scene(stack, "Options", "AudioTabBtn");
        options.gameObject.AddComponent<OptionsUI>();
        host.gameObject.AddComponent<T>().OptionsScene = options;
        MenuSceneManager.Open(stack, host);
        _stacks.Add(stack);
        return stack;
    }

    private static MenuScene Scene(MenuSceneStack stack, string name, string focus)
    {
        var gameObject = new GameObject(name);
        gameObject.transform.SetParent(stack.transform);
        gameObject.SetActive(false);
        MenuScene scene = gameObject.AddComponent<MenuScene>();
        scene.DefaultFocusElementName = focus;
        return scene;
    }

    /// <summary>The panels of the open stacks.</summary>
    private IEnumerable<Panel> Panels => _stacks.Where(MenuSceneManager.IsStackOpen).Select(s => s.Panel);

    /// <summary>The focused element of the first panel that has one.</summary>
    public VisualElement Focused => Panels.Select(p => p.focusController.focusedElement).FirstOrDefault(e => e != null);

    /// <summary>The first shown element whose name or text is text.</summary>
    public VisualElement Find(string text) =>
        Panels.SelectMany(p => Shown(p.visualTree)).FirstOrDefault(e => e.name == text || (e as TextElement)?.text == text);

    /// <summary>Carries out one command, then runs at least one frame.</summary>
    public void Run(string line)
    {
        string[] words = line.Trim().Split(' ', 2);
        string argument = words.Length > 1 ? words[1].Trim() : "";
        VisualElement focused = Focused;
        switch (words[0])
        {
            case "options":
                Click(MainMenu.Panel.visualTree.Q("OptionsBtn"), "OptionsBtn");
                break;
            case "press":
                Engine.RunFrame(argument.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(k => Enum.Parse<Key>(k, true)).ToArray());
                return;
            case "click":
                Click(Find(argument), argument);
                break;
            case "nav":
                focused?.SendEvent(new NavigationMoveEvent(Enum.Parse<NavigationMoveEvent.Direction>(argument, true)));
                break;
            case "submit":
                focused?.SendEvent(new NavigationSubmitEvent());
                break;
            case "type":
                if (focused is TextField field) field.value = argument;
                break;
            case "choose":
                if (focused is DropdownField dropdown) Choose(dropdown, argument);
                break;
            case "slide":
                if (focused is Slider slider) slider.value = float.Parse(argument, CultureInfo.InvariantCulture);
                break;
            case "wait":
                for (int frame = 1; frame < Math.Round(double.Parse(argument, CultureInfo.InvariantCulture) * 60); frame++) Engine.RunFrame();
                break;
            case "show":
                foreach (Panel panel in Panels)
                    foreach (VisualElement element in panel.visualTree.Children()) Print(element, 0, panel.focusController.focusedElement);
                break;
            case "":
                break;
            default:
                Console.WriteLine($"Unknown command '{words[0]}'.");
                break;
        }
        Engine.RunFrame();
    }

    /// <summary>As the game quits: OnDisable, then OnDestroy, on every object.</summary>
    public void Dispose() => Engine.Quit();

    /// <summary>A pointer down, which takes focus, then the click.</summary>
    private static void Click(VisualElement element, string text)
    {
        if (element == null)
        {
            Console.WriteLine($"Nothing named or showing '{text}' is on screen.");
            return;
        }
        element.SendEvent(new PointerDownEvent());
        element.SendEvent(new ClickEvent());
    }

    /// <summary>Opens the dropdown's menu when it is closed, then clicks the label's item.</summary>
    private static void Choose(DropdownField dropdown, string label)
    {
        if (dropdown.panel.visualTree.Q(className: "unity-base-dropdown") == null) dropdown.SendEvent(new NavigationSubmitEvent());
        VisualElement menu = dropdown.panel.visualTree.Q(className: "unity-base-dropdown");
        Click(menu?.Query<Label>().FirstOrDefault(l => l.text == label), label);
    }

    private static IEnumerable<VisualElement> Shown(VisualElement element) =>
        element.style.display == DisplayStyle.None
            ? Enumerable.Empty<VisualElement>()
            : element.Children().SelectMany(Shown).Prepend(element);

    /// <summary>A shown element and what it holds: type, #name, .classes, text or value, and its marks.</summary>
    private static void Print(VisualElement element, int depth, VisualElement focused)
    {
        if (element.style.display == DisplayStyle.None) return;
        var line = new StringBuilder(new string(' ', depth * 2)).Append(element.GetType().Name);
        if (!string.IsNullOrEmpty(element.name)) line.Append(" #").Append(element.name);
        foreach (string className in element.GetClasses()) line.Append(" .").Append(className);
        string text = element switch
        {
            TextElement textElement => textElement.text,
            INotifyValueChanged<string> field => field.value,
            Slider slider => slider.value.ToString(CultureInfo.InvariantCulture),
            _ => null,
        };
        if (text != null) line.Append(" \"").Append(text).Append('"');
        if (element == focused) line.Append(" [focused]");
        if (!element.enabledInHierarchy) line.Append(" [disabled]");
        Console.WriteLine(line);
        foreach (VisualElement child in element.Children()) Print(child, depth + 1, focused);
    }
}
