/*
 * Drives Program.Main over a new game folder with scripted console lines, then checks the captured
 * output and the plugin's config file: the options screen drawn after pressing F8 must show the
 * Mods tab active and focused.
 */
using System;
using System.IO;
using Example;
using Xunit;

namespace ModSettings.Tests;

public class StartTests
{
    [Fact]
    public void StartLoadsThePluginAndItsOpenKeyOpensTheModsTab()
    {
        string folder = Game.NewFolder();
        var output = new StringWriter();
        TextWriter console = Console.Out;
        TextReader input = Console.In;
        Console.SetOut(output);
        Console.SetIn(new StringReader("options\nshow\npress escape\npress f8\nshow\n"));
        try { Assert.Equal(0, Program.Main(new[] { folder })); }
        finally
        {
            Console.SetOut(console);
            Console.SetIn(input);
            Game.AllOutput.Append(output);
        }

        string text = output.ToString();
        Assert.Contains("ModSettings 1.0.0 loaded", text);
        Assert.Contains("OpenKey = F8", File.ReadAllText(Path.Combine(folder, "BepInEx", "config", "privozo.modsettings.cfg")));
        // Splits at the last options root: what precedes it is the screen opened from the menu,
        // the rest the one opened by F8; with no match, Substring throws on -1.
        int second = text.LastIndexOf("#OptionsRoot");
        string opened = text.Substring(0, second), byKey = text.Substring(second);
        Assert.True(opened.IndexOf("#KeybindsTabBtn") < opened.IndexOf("Button #ModsTabBtn .tab-button \"Mods\""));
        Assert.Contains("Button #ModsTabBtn .tab-button .tab-button--active \"Mods\" [focused]", byKey);
        Assert.Contains("#ModsTab .tab-content", byKey);
    }
}
