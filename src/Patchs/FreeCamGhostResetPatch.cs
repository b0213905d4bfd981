/*
 * Turns free cam off when the local player dies or revives, and rebuilds ghosts when level
 * generation finishes. The isLocal check means another player's death or revive RPC does not
 * disable this player's camera. On level completion, all ghosts are cleared before new ones are
 * prewarmed from the player list.
 */
using HarmonyLib;
using UnityEngine;

namespace AdvancedFreeCam.Patchs;

[HarmonyPatch(typeof(PlayerAvatar), nameof(PlayerAvatar.ReviveRPC))]
internal static class Patch_PlayerAvatar_Revive_GhostReset
{
    internal static void Prefix(PlayerAvatar __instance)
    {
        if (__instance == null || !__instance.isLocal)
            return;

        Core.FreeCamManager.Instance?.DisableFreeCam();
    }
}

[HarmonyPatch(typeof(PlayerAvatar), nameof(PlayerAvatar.PlayerDeathRPC))]
internal static class Patch_PlayerAvatar_Death_GhostReset
{
    internal static void Prefix(PlayerAvatar __instance)
    {
        if (__instance == null || !__instance.isLocal)
            return;

        Core.FreeCamManager.Instance?.DisableFreeCam();
    }
}

[HarmonyPatch(typeof(SemiFunc), nameof(SemiFunc.OnLevelGenDone))]
internal static class Patch_SemiFunc_OnLevelGenDone_GhostReset
{
    private static void Prefix()
    {
        Ghost.FreeCamGhostManager.Instance?.ClearAll();
        Ghost.FreeCamGhostManager.Instance?.PrewarmFromPlayerList();
    }
}
