/*
 * While photo mode is on, this Harmony prefix hides LobbyChatUI and returns false to skip its
 * original Update.
 */
using HarmonyLib;

namespace AdvancedFreeCam.Core
{
    [HarmonyPatch(typeof(LobbyChatUI), "Update")]
    internal static class Patch_LobbyChatUI_PhotoModeBlock
    {
        private static bool Prefix(LobbyChatUI __instance)
        {
            if (!FreeCamPhotoMode.IsEnabled)
                return true;

            __instance.Hide();
            return false;
        }
    }
}
