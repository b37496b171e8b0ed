/*
 * Harmony patches on the game's options screen. Enabling it installs the Mods tab and disabling it
 * tells the installer the screen closed. Tab cycling and menu cancel are suppressed while the key
 * rebind is active.
 */
using HarmonyLib;
using System;
using Ox1;
using Trash;

namespace ModSettings.Patches
{
    [HarmonyPatch(typeof(OptionsUI), "OnEnable")]
    internal static class OptionsEnablePatch
    {
        /// <summary>
        /// Set after the first install failure, so later OnEnable calls don't log the same error
        /// again.
        /// </summary>
        private static bool _logged;
        private static void Postfix(OptionsUI __instance)
        {
            // Exceptions are caught so the options screen still opens, without the tab, when
            // installation throws.
            try { ModsTabInstaller.Install(__instance); }
            catch (Exception ex) { if (!_logged) { _logged = true; Plugin.Log.LogError($"Couldn't add the Mods tab; Options is unchanged. {ex}"); } }
        }
    }

    [HarmonyPatch(typeof(OptionsUI), "OnDisable")]
    internal static class OptionsDisablePatch
    {
        private static void Postfix(OptionsUI __instance)
        {
            // Close failures are logged on every call, unlike install failures.
            try { ModsTabInstaller.Closed(__instance); }
            catch (Exception ex) { Plugin.Log.LogError($"Mods tab close failed. {ex}"); }
        }
    }

    // Cycling tabs is skipped while a key is being rebound.
    [HarmonyPatch(typeof(OptionsUI), "CycleTab")]
    internal static class OptionsCycleTabPatch
    {
        /// <summary>
        /// A Harmony prefix that returns false skips the original CycleTab.
        /// </summary>
        private static bool Prefix() => !KeyRebind.Listening;
    }

    // The menu's cancel is skipped while the key rebind consumes it.
    [HarmonyPatch(typeof(MenuScene), "OnNavigationCancel")]
    internal static class MenuSceneCancelPatch
    {
        private static bool Prefix() => !KeyRebind.ConsumesCancel;
    }
}
