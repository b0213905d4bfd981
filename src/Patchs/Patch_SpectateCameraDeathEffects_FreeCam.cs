/*
 * While free cam is active, keeps SpectateCamera.StateDeath from changing the view, unless every
 * player is dead. The StateDeath prefix decides whether to suppress. If so, it snapshots the main
 * camera's local pose, field of view and clip planes, the first child camera's field of view and
 * the fog setting. The postfix writes these values back. The shared
 * _suppressingSpectateDeathEffects flag is true only between that prefix and postfix. During that
 * window, the glitch, shake and noise prefixes skip their originals.
 */
using System.Reflection;
using AdvancedFreeCam.Core;
using HarmonyLib;
using UnityEngine;

namespace AdvancedFreeCam.Patchs;

internal static class Patch_SpectateCameraDeathEffects_FreeCam
{
    /// <summary>
    /// Set by a suppressing StateDeath prefix and cleared by its postfix; the glitch, shake and
    /// noise patches read it.
    /// </summary>
    private static bool _suppressingSpectateDeathEffects;
    private static bool _hasSnapshot;

    /// <summary>
    /// Records whether a child camera other than the main camera was found, so the postfix only
    /// restores a FOV that was actually captured.
    /// </summary>
    private static bool _hasTopCamera;

    private static Vector3 _mainCameraLocalPosition;
    private static Quaternion _mainCameraLocalRotation;
    private static float _mainCameraFieldOfView;
    private static float _topCameraFieldOfView;
    private static float _mainCameraNearClip;
    private static float _mainCameraFarClip;
    private static bool _fog;

    private static bool IsFreeCamActive()
    {
        return FreeCamManager.Instance != null && FreeCamManager.Instance.IsActive;
    }

    /// <summary>
    /// True only when the list has at least one entry and every non-null player is disabled. A
    /// missing or empty list counts as not all dead. For example, [disabled, null] gives true and
    /// [disabled, enabled] gives false.
    /// </summary>
    private static bool AllPlayersDead()
    {
        if (GameDirector.instance == null || GameDirector.instance.PlayerList == null)
            return false;

        if (GameDirector.instance.PlayerList.Count == 0)
            return false;

        foreach (var player in GameDirector.instance.PlayerList)
        {
            if (player != null && !player.isDisabled)
                return false;
        }

        return true;
    }

    /// <summary>
    /// Suppression needs an active free cam, an existing SpectateCamera in its Death state, and at
    /// least one player who is not disabled. When everyone is dead, the death effects play
    /// normally.
    /// </summary>
    private static bool ShouldSuppress()
    {
        if (!IsFreeCamActive())
            return false;

        if (SpectateCamera.instance == null)
            return false;

        if (!SpectateCamera.instance.CheckState(SpectateCamera.State.Death))
            return false;

        if (AllPlayersDead())
            return false;

        return true;
    }

    [HarmonyPatch(typeof(SpectateCamera), nameof(SpectateCamera.StateDeath))]
    private static class SpectateCamera_StateDeath_Patch
    {
        private static void Prefix()
        {
            // The flags are cleared at the start of every call, so a decision from an earlier call
            // never carries into this one.
            _suppressingSpectateDeathEffects = false;
            _hasSnapshot = false;
            _hasTopCamera = false;

            if (!ShouldSuppress())
                return;

            Camera mainCamera = GameDirector.instance != null ? GameDirector.instance.MainCamera : null;
            // Without a main camera nothing is captured and the flag stays false, so the postfix
            // restores nothing.
            if (mainCamera == null)
                return;

            _mainCameraLocalPosition = mainCamera.transform.localPosition;
            _mainCameraLocalRotation = mainCamera.transform.localRotation;
            _mainCameraFieldOfView = mainCamera.fieldOfView;
            _mainCameraNearClip = mainCamera.nearClipPlane;
            _mainCameraFarClip = mainCamera.farClipPlane;
            _fog = RenderSettings.fog;

            // GetComponentsInChildren includes the main camera itself, hence the skip; only the
            // first other camera's FOV is recorded.
            var cameras = mainCamera.GetComponentsInChildren<Camera>();
            foreach (var cam in cameras)
            {
                if (cam == null)
                    continue;

                if (cam == mainCamera)
                    continue;

                _topCameraFieldOfView = cam.fieldOfView;
                _hasTopCamera = true;
                break;
            }

            _hasSnapshot = true;
            _suppressingSpectateDeathEffects = true;
        }

        private static void Postfix()
        {
            // There is nothing to restore when the prefix chose not to suppress, but the flags are
            // still cleared.
            if (!_suppressingSpectateDeathEffects || !_hasSnapshot)
            {
                ResetFlags();
                return;
            }

            Camera mainCamera = GameDirector.instance != null ? GameDirector.instance.MainCamera : null;
            if (mainCamera != null)
            {
                mainCamera.transform.localPosition = _mainCameraLocalPosition;
                mainCamera.transform.localRotation = _mainCameraLocalRotation;
                mainCamera.fieldOfView = _mainCameraFieldOfView;
                mainCamera.nearClipPlane = _mainCameraNearClip;
                mainCamera.farClipPlane = _mainCameraFarClip;

                // The child camera is looked up again by the same rule rather than kept as a
                // reference, so the saved FOV goes to whichever non-main child is first now.
                if (_hasTopCamera)
                {
                    var cameras = mainCamera.GetComponentsInChildren<Camera>();
                    foreach (var cam in cameras)
                    {
                        if (cam == null)
                            continue;

                        if (cam == mainCamera)
                            continue;

                        cam.fieldOfView = _topCameraFieldOfView;
                        break;
                    }
                }
            }

            // Fog is restored even if the main camera has disappeared since the prefix.
            RenderSettings.fog = _fog;

            ResetFlags();
        }

        private static void ResetFlags()
        {
            _suppressingSpectateDeathEffects = false;
            _hasSnapshot = false;
            _hasTopCamera = false;
        }
    }

    [HarmonyPatch(typeof(CameraGlitch), nameof(CameraGlitch.PlayShort))]
    private static class CameraGlitch_PlayShort_Patch
    {
        private static bool Prefix()
        {
            return !_suppressingSpectateDeathEffects;
        }
    }

    [HarmonyPatch]
    private static class CameraShake_Shake_Patch
    {
        private static MethodBase TargetMethod()
        {
            return CameraShakePatchTarget.Resolve();
        }

        /// <summary>
        /// During the window, only the director's CameraShake and CameraImpact instances are
        /// blocked; any other CameraShake still shakes.
        /// </summary>
        private static bool Prefix(CameraShake __instance)
        {
            if (!_suppressingSpectateDeathEffects)
                return true;

            if (GameDirector.instance == null)
                return true;

            if (__instance == GameDirector.instance.CameraShake)
                return false;

            if (__instance == GameDirector.instance.CameraImpact)
                return false;

            return true;
        }
    }

    [HarmonyPatch(typeof(CameraNoise), nameof(CameraNoise.Override))]
    private static class CameraNoise_Override_Patch
    {
        private static bool Prefix()
        {
            return !_suppressingSpectateDeathEffects;
        }
    }
}
