/*
 * Prefixes on RunManager.ChangeLevel and RestartScene let the free-cam manager prepare before
 * either transition starts, passing the calling method's name as a label.
 */
using AdvancedFreeCam.Core;
using HarmonyLib;

namespace AdvancedFreeCam.Patchs;

[HarmonyPatch(typeof(RunManager), nameof(RunManager.ChangeLevel))]
internal static class Patch_RunManager_ChangeLevel
{
    private static void Prefix()
    {
        FreeCamManager.Instance?.PrepareForLevelTransition("RunManager.ChangeLevel");
    }
}

[HarmonyPatch(typeof(RunManager), nameof(RunManager.RestartScene))]
internal static class Patch_RunManager_RestartScene
{
    private static void Prefix()
    {
        FreeCamManager.Instance?.PrepareForLevelTransition("RunManager.RestartScene");
    }
}
