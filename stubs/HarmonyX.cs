// Stand-in for HarmonyX's one addition to Harmony that ModSettings calls, Harmony.UnpatchSelf;
// everything else comes from the real Harmony (Lib.Harmony).
namespace HarmonyLib
{
    /// <summary>HarmonyX's member missing from Lib.Harmony.</summary>
    public static class HarmonyXExtensions
    {
        /// <summary>Removes the patches made under this instance's id, and no one else's.</summary>
        public static void UnpatchSelf(this Harmony harmony) => harmony.UnpatchAll(harmony.Id);
    }
}
