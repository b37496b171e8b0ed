using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using System.Reflection;

namespace ModSettings
{
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    public class Plugin : BaseUnityPlugin
    {
        public const string PluginGUID = "privozo.modsettings";
        public const string PluginName = "ModSettings";
        public const string PluginVersion = "1.0.0";

        static internal ManualLogSource Log;
        private readonly Harmony harmony = new Harmony(PluginGUID);

        private void Awake()
        {
            // Log is set before patching so the patches and ModCatalog can log from the first call
            // on.
            Log = base.Logger;
            harmony.PatchAll(Assembly.GetExecutingAssembly());
            Log.LogInfo($"{PluginName} {PluginVersion} loaded");
        }

        private void Update()
        {
            // Runs once per frame, so Tick must stay cheap.
            SettingsWindow.Tick();
        }

        private void OnDestroy()
        {
            // Removes only the patches made under this plugin's GUID, leaving other mods' patches
            // in place.
            harmony.UnpatchSelf();
        }
    }
}
