// Stand-in for the one call the plug-in makes into BepInEx's own build of Harmony, which is not served
// here: the real Lib.Harmony removes the same patches by the instance's id.
namespace HarmonyLib
{
    public static class HarmonyUnpatchSelf
    {
        public static void UnpatchSelf(this Harmony harmony)
        {
            harmony.UnpatchAll(harmony.Id);
        }
    }
}
