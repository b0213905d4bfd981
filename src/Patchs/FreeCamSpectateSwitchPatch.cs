/*
 * Runs free-cam cleanup whenever a SpectateCamera awakes. While free cam is active, it also blocks
 * spectate target switching on any frame where Space or the left or right mouse button was just
 * pressed; Space is also the default MoveUpKey.
 */
using AdvancedFreeCam.Core;
using HarmonyLib;
using UnityEngine;

namespace AdvancedFreeCam.Patchs;

[HarmonyPatch(typeof(SpectateCamera), nameof(SpectateCamera.Awake))]
internal static class Patch_SpectateCamera_Awake_FreeCamCleanup
{
    private static void Prefix()
    {
        FreeCamManager.Instance?.ForceCleanup("SpectateCamera.Awake");
    }
}

[HarmonyPatch(typeof(SpectateCamera), nameof(SpectateCamera.PlayerSwitch))]
internal static class Patch_SpectateCamera_PlayerSwitch_FreeCamInputBlock
{
    private static bool Prefix()
    {
        if (FreeCamManager.Instance == null || !FreeCamManager.Instance.IsActive)
            return true;

        if (Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.Mouse0) || Input.GetKeyDown(KeyCode.Mouse1))
            return false;

        return true;
    }
}
