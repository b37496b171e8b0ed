// Test helpers: a game folder with the test mods installed, the example host running on it, what
// it printed, and ways into the Options screen it shows.
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using Example;
using Trash;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ModSettings.Tests;

/// <summary>A game on a new folder with the test mods installed; disposing it quits the game.</summary>
internal sealed class Game : IDisposable
{
    /// <summary>All that the games of this test run printed, for what is logged once a session.</summary>
    public static readonly StringBuilder AllOutput = new StringBuilder();

    private readonly StringWriter _output = new StringWriter();
    private readonly TextWriter _console = Console.Out;

    /// <summary>Starts the game, with .cfg files written beforehand as (GUID, text).</summary>
    public Game(params (string Guid, string Text)[] configs)
    {
        Folder = NewFolder();
        string plugins = Directory.CreateDirectory(Path.Combine(Folder, "BepInEx", "plugins")).FullName;
        File.Copy(typeof(TestMods.Alpha).Assembly.Location, Path.Combine(plugins, "TestMods.dll"));
        Directory.CreateDirectory(Path.Combine(Folder, "BepInEx", "config"));
        foreach ((string guid, string text) in configs) File.WriteAllText(ConfigPath(guid), text);
        Console.SetOut(_output);
        Host = new Host(Folder);
    }

    public string Folder { get; }
    public Host Host { get; }
    public string Output => _output.ToString();

    public static string NewFolder() => Directory.CreateTempSubdirectory("modsettings").FullName;

    public static int Count(string text, string part) => Regex.Matches(text, Regex.Escape(part)).Count;

    public string ConfigPath(string guid) => Path.Combine(Folder, "BepInEx", "config", guid + ".cfg");

    public void Run(params string[] commands)
    {
        foreach (string command in commands) Host.Run(command);
    }

    /// <summary>The main menu's Options screen, shown or not.</summary>
    public VisualElement OptionsRoot => OptionsAccess.Root(UnityEngine.Object.FindFirstObjectByType<OptionsUI>(FindObjectsInactive.Include));

    /// <summary>The rows of the Mods tab.</summary>
    public VisualElement Page => OptionsRoot.Q("ModsTab").Q<ScrollView>().contentContainer;

    public Button Picker => Page.Q<Button>();

    /// <summary>Clicks the mod picker until the mod is picked.</summary>
    public void PickMod(string name)
    {
        for (int i = 0; i < 5 && !Picker.text.StartsWith(name + "  "); i++) Run("click " + Picker.text);
        Assert.StartsWith(name + "  ", Picker.text);
    }

    public SettingRow Row(string label) => Page.Query<SettingRow>().First(r => r.Q<Label>().text == label);

    /// <summary>The row's control: its first focusable element, else its last label.</summary>
    public VisualElement Control(string label) =>
        Row(label).Query<VisualElement>().FirstOrDefault(e => e.focusable) ?? Row(label).Query<Label>().Last();

    public static object Value(string guid, string section, string key) =>
        Chainloader.PluginInfos[guid].Instance.Config[new ConfigDefinition(section, key)].BoxedValue;

    public void Dispose()
    {
        Host.Dispose();
        Console.SetOut(_console);
        AllOutput.Append(_output);
    }
}
