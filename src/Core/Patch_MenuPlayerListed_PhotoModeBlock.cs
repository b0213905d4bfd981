/*
 * Harmony prefix: returning false skips MenuPlayerListed.Update on every frame photo mode is on.
 */
using HarmonyLib;

namespace AdvancedFreeCam.Core
{
    [HarmonyPatch(typeof(MenuPlayerListed), "Update")]
    internal static class Patch_MenuPlayerListed_PhotoModeBlock
    {
        private static bool Prefix()
        {
            return !FreeCamPhotoMode.IsEnabled;
        }
    }
}
