/*
 * Sets up the mod when loaded. Awake stores the logger, runs OptionsAccess.Init, binds the open
 * key (F8 by default), adds HotkeyController, then applies every Harmony patch in this assembly.
 * OnDestroy removes those patches.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using System.Reflection;
using UnityEngine;

namespace ModSettings
{
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    public class Plugin : BaseUnityPlugin
    {
        public const string PluginGUID = "privozo.modsettings";
        public const string PluginName = "ModSettings";
        public const string PluginVersion = "1.0.0";

        static internal ManualLogSource Log;
        static internal ConfigEntry<KeyboardShortcut> OpenKey;
        /// <summary>
        /// Keyed by the plugin GUID, so this instance owns only the patches made under that id.
        /// </summary>
        private readonly Harmony harmony = new Harmony(PluginGUID);

        private void Awake()
        {
            // Assigned first, because static code such as ModCatalog logs through Plugin.Log.
            Log = base.Logger;
            OptionsAccess.Init();
            OpenKey = Config.Bind("General", "OpenKey", new KeyboardShortcut(KeyCode.F8),
                new ConfigDescription("Opens the Options screen on the Mods tab.", null,
                    new ConfigurationManagerAttributes { DispName = "Open key", Order = 0 }));
            // HotkeyController does the per-frame work: rebind capture, saves and the open key.
            gameObject.AddComponent<HotkeyController>();
            harmony.PatchAll(Assembly.GetExecutingAssembly());
            Log.LogInfo($"{PluginName} {PluginVersion} loaded");
        }

        private void OnDestroy()
        {
            // Reverts only the patches applied under this GUID and leaves other mods' patches
            // alone.
            harmony.UnpatchSelf();
        }
    }
}
