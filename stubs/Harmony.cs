// BepInEx ships HarmonyX, whose Harmony.UnpatchSelf the plug-in calls on unload; Lib.Harmony has no such
// method. This adds it on top of Lib.Harmony.
namespace HarmonyLib
{
    public static class HarmonyExtensions
    {
        // Removes this instance's patches, and no one else's.
        public static void UnpatchSelf(this Harmony harmony) => harmony.UnpatchAll(harmony.Id);
    }
}
