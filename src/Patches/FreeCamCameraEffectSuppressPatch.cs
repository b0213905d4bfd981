/*
 * Harmony patches that, while the FreeCamManager instance reports IsActive, stop the game's camera
 * effects from moving or tinting the view. These cover shake, bob, jump, zoom, position, tilt,
 * tumble and vignette. Two shapes are used. Prefixes that return false skip the original method
 * outright. Postfixes let the original run and then overwrite its results with zero offsets,
 * identity rotations or the default field of view. Every patch reads the same
 * FreeCamCameraEffectSuppressor flag, so all effects switch off and back on together.
 */
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace AdvancedFreeCam.Patches;

internal static class FreeCamCameraEffectSuppressor
{
    /// <summary>
    /// Shared gate for every patch in this file; it is false when no manager instance exists, so
    /// the game behaves normally until one does.
    /// </summary>
    internal static bool Suppress =>
        Core.FreeCamManager.Instance != null &&
        Core.FreeCamManager.Instance.IsActive;
}

[HarmonyPatch]
internal static class Patch_CameraShake_Shake_FreeCam
{
    /// <summary>
    /// Harmony calls TargetMethod to pick the method to patch, since the Shake overload is chosen
    /// at run time by CameraShakePatchTarget.
    /// </summary>
    private static MethodBase TargetMethod()
    {
        return Patchs.CameraShakePatchTarget.Resolve();
    }

    private static bool Prefix()
    {
        // A Harmony prefix returning false skips the original, so no new shake starts while free
        // cam is active.
        return !FreeCamCameraEffectSuppressor.Suppress;
    }
}

[HarmonyPatch(typeof(CameraShake), nameof(CameraShake.ShakeDistance))]
internal static class Patch_CameraShake_ShakeDistance_FreeCam
{
    private static bool Prefix()
    {
        return !FreeCamCameraEffectSuppressor.Suppress;
    }
}

[HarmonyPatch(typeof(CameraShake), nameof(CameraShake.SetInstant))]
internal static class Patch_CameraShake_SetInstant_FreeCam
{
    private static bool Prefix()
    {
        return !FreeCamCameraEffectSuppressor.Suppress;
    }
}

[HarmonyPatch(typeof(CameraShake), "Update")]
internal static class Patch_CameraShake_Update_FreeCam
{
    private static bool Prefix(CameraShake __instance)
    {
        if (!FreeCamCameraEffectSuppressor.Suppress)
            return true;

        // Clearing strength, loss delay and the instant flag drops any shake already running, and
        // resetting the local transform removes its offset. When suppression ends, shaking
        // therefore starts from zero instead of resuming.
        __instance.Strength = 0f;
        __instance.StrengthLossDelay = 0f;
        __instance.InstantShake = false;

        __instance.transform.localPosition = Vector3.zero;
        __instance.transform.localRotation = Quaternion.identity;

        return false;
    }
}

[HarmonyPatch(typeof(CameraBob), "Update")]
internal static class Patch_CameraBob_Update_FreeCam
{
    /// <summary>
    /// As a postfix, CameraBob still updates its own state, but its results and local transform are
    /// zeroed afterwards, so the bob never reaches the view.
    /// </summary>
    private static void Postfix(CameraBob __instance)
    {
        if (!FreeCamCameraEffectSuppressor.Suppress)
            return;

        __instance.positionResult = Vector3.zero;
        __instance.rotationResult = Quaternion.identity;
        __instance.transform.localPosition = Vector3.zero;
        __instance.transform.localRotation = Quaternion.identity;
    }
}

[HarmonyPatch(typeof(CameraJump), "Jump")]
internal static class Patch_CameraJump_Jump_FreeCam
{
    private static bool Prefix()
    {
        return !FreeCamCameraEffectSuppressor.Suppress;
    }
}

[HarmonyPatch(typeof(CameraJump), "Land")]
internal static class Patch_CameraJump_Land_FreeCam
{
    private static bool Prefix()
    {
        return !FreeCamCameraEffectSuppressor.Suppress;
    }
}

[HarmonyPatch(typeof(CameraJump), "Update")]
internal static class Patch_CameraJump_Update_FreeCam
{
    /// <summary>
    /// Private CameraJump fields reached by reflection; if a field is not found, the
    /// null-conditional writes in Prefix skip it instead of throwing.
    /// </summary>
    private static readonly FieldInfo LandActiveField =
        AccessTools.Field(typeof(CameraJump), "landActive");

    private static readonly FieldInfo JumpLerpField =
        AccessTools.Field(typeof(CameraJump), "jumpLerp");

    private static readonly FieldInfo LandLerpField =
        AccessTools.Field(typeof(CameraJump), "landLerp");

    /// <summary>
    /// Ends any jump or landing motion and zeroes both lerps, so the camera does not pick up a
    /// half-finished jump when free cam ends.
    /// </summary>
    private static bool Prefix(CameraJump __instance)
    {
        if (!FreeCamCameraEffectSuppressor.Suppress)
            return true;

        __instance.jumpActive = false;
        LandActiveField?.SetValue(__instance, false);
        JumpLerpField?.SetValue(__instance, 0f);
        LandLerpField?.SetValue(__instance, 0f);

        __instance.transform.localPosition = Vector3.zero;
        __instance.transform.localRotation = Quaternion.identity;

        return false;
    }
}

[HarmonyPatch(typeof(CameraZoom), "Update")]
internal static class Patch_CameraZoom_Update_FreeCam
{
    private static void Postfix(CameraZoom __instance)
    {
        if (!FreeCamCameraEffectSuppressor.Suppress)
            return;

        // Forces the player's default zoom onto zoomFinal and every listed camera. For example,
        // with playerZoomDefault at 70 and an effect that had pushed the FOV to 90, each non-null
        // camera is set back to 70 that frame.
        float targetFov = __instance.playerZoomDefault;
        __instance.zoomFinal = targetFov;

        // zoomFinal is already set before this check, so a missing camera list only skips the
        // per-camera writes.
        if (__instance.cams == null)
            return;

        foreach (Camera cam in __instance.cams)
        {
            if (cam != null)
                cam.fieldOfView = targetFov;
        }
    }
}

[HarmonyPatch(typeof(CameraPosition), "Update")]
internal static class Patch_CameraPosition_Update_FreeCam
{
    private static void Postfix(CameraPosition __instance)
    {
        if (!FreeCamCameraEffectSuppressor.Suppress)
            return;

        __instance.transform.localPosition = Vector3.zero;
        __instance.transform.localRotation = Quaternion.identity;
    }
}

[HarmonyPatch(typeof(CameraTilt), "Update")]
internal static class Patch_CameraTilt_Update_FreeCam
{
    private static bool Prefix(CameraTilt __instance)
    {
        if (!FreeCamCameraEffectSuppressor.Suppress)
            return true;

        // The tilt results are zeroed together with the rotation, so the original Update resumes
        // from no tilt once suppression ends.
        __instance.transform.localRotation = Quaternion.identity;
        __instance.tiltXresult = 0f;
        __instance.tiltZresult = 0f;

        return false;
    }
}

[HarmonyPatch(typeof(CameraPosition), nameof(CameraPosition.TumbleSet))]
internal static class Patch_CameraPosition_TumbleSet_FreeCam
{
    private static bool Prefix()
    {
        return !FreeCamCameraEffectSuppressor.Suppress;
    }
}

[HarmonyPatch(typeof(CameraZoom), nameof(CameraZoom.OverrideZoomSet))]
internal static class Patch_CameraZoom_OverrideZoomSet_FreeCam
{
    private static bool Prefix()
    {
        return !FreeCamCameraEffectSuppressor.Suppress;
    }
}

[HarmonyPatch(typeof(PostProcessing), nameof(PostProcessing.VignetteOverride))]
internal static class Patch_PostProcessing_VignetteOverride_FreeCam
{
    private static bool Prefix()
    {
        return !FreeCamCameraEffectSuppressor.Suppress;
    }
}
