/*
 * Harmony prefix: returning false skips MenuPlayerHead.Update on every frame photo mode is on.
 */
using HarmonyLib;

namespace AdvancedFreeCam.Core
{
    [HarmonyPatch(typeof(MenuPlayerHead), "Update")]
    internal static class Patch_MenuPlayerHead_PhotoModeBlock
    {
        private static bool Prefix()
        {
            return !FreeCamPhotoMode.IsEnabled;
        }
    }
}
