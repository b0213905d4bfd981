/*
 * Two Harmony prefixes gate spectate UI on photo mode. UIShowSpectate does nothing while photo
 * mode is on, and MenuSpectateList's Update is replaced by a call to Hide.
 */
using HarmonyLib;
using UnityEngine;

namespace AdvancedFreeCam.Core
{
    [HarmonyPatch(typeof(SemiFunc), "UIShowSpectate")]
    internal static class Patch_SemiFunc_UIShowSpectate_PhotoModeBlock
    {
        private static bool Prefix()
        {
            return !FreeCamPhotoMode.IsEnabled;
        }
    }

    [HarmonyPatch(typeof(MenuSpectateList), "Update")]
    internal static class Patch_MenuSpectateList_PhotoModeBlock
    {
        /// <summary>
        /// Hiding on every frame keeps the list hidden even if other code shows it again.
        /// </summary>
        private static bool Prefix(MenuSpectateList __instance)
        {
            if (!FreeCamPhotoMode.IsEnabled)
                return true;

            __instance.Hide();
            return false;
        }
    }
}
