// Stand-in for BepInEx 5's plugin API (BepInEx.dll): the plugin attribute and base class, the
// chainloader's list of loaded plugins, the paths it writes under, and the log source. Only what
// ModSettings, its test mods and the example host call is here.
using System;
using System.Collections.Generic;
using System.IO;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    /// <summary>Names a plugin class: its GUID, display name and version.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = new Version(Version);
        }

        public string GUID { get; }
        public string Name { get; }
        public Version Version { get; }
    }

    /// <summary>
    /// The base of every plugin: a behaviour with its own log source and its own config file,
    /// &lt;ConfigPath&gt;/&lt;GUID&gt;.cfg.
    /// </summary>
    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var metadata = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Logger = new ManualLogSource(metadata.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, metadata.GUID + ".cfg"), true);
        }

        public ManualLogSource Logger { get; }
        public ConfigFile Config { get; }
    }

    /// <summary>A loaded plugin: its metadata and the behaviour that runs it.</summary>
    public class PluginInfo
    {
        public BepInPlugin Metadata { get; internal set; }
        public BaseUnityPlugin Instance { get; internal set; }
    }

    /// <summary>Where BepInEx keeps its files in the game folder.</summary>
    public static class Paths
    {
        /// <summary>The folder of every plugin's .cfg, BepInEx/config under the game folder.</summary>
        public static string ConfigPath { get; set; }
    }
}

namespace BepInEx.Bootstrap
{
    /// <summary>Loads plugins and lists the loaded ones by GUID.</summary>
    public static class Chainloader
    {
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();

        /// <summary>
        /// Lists a plugin class under its GUID and starts it on a GameObject of its own, so its
        /// Awake runs.
        /// </summary>
        public static BaseUnityPlugin Load(Type type)
        {
            var info = new PluginInfo { Metadata = (BepInPlugin)Attribute.GetCustomAttribute(type, typeof(BepInPlugin)) };
            PluginInfos[info.Metadata.GUID] = info;
            info.Instance = (BaseUnityPlugin)new GameObject(info.Metadata.GUID).AddComponent(type);
            return info.Instance;
        }
    }
}

namespace BepInEx.Logging
{
    /// <summary>A named log; each line is printed as it is logged.</summary>
    public class ManualLogSource
    {
        public ManualLogSource(string sourceName) => SourceName = sourceName;

        public string SourceName { get; }

        public void LogDebug(object data) => Log("Debug", data);
        public void LogInfo(object data) => Log("Info", data);
        public void LogWarning(object data) => Log("Warning", data);
        public void LogError(object data) => Log("Error", data);

        private void Log(string level, object data) => Console.WriteLine($"[{level,-7}:{SourceName}] {data}");
    }
}
