/*
 * Gives the plug-in its per-player keys, mouse, movement and photo settings, one getter each,
 * reading the Value of the matching FreeCamLocalSettings entry. When that entry is null, the
 * getter returns a fixed value instead, so callers need no null checks and may read a setting
 * before it is bound.
 */
using UnityEngine;

namespace AdvancedFreeCam.Config
{
    /// <summary>
    /// Reads the local settings. The fallbacks after ?? match the Bind defaults and apply only
    /// when an entry has not been bound.
    /// </summary>
    internal static class FreeCamLocalConfig
    {
        /// <summary>
        /// Each getter reads the entry on every call, so a value changed in the config takes effect
        /// on the next read without caching.
        /// </summary>
        internal static KeyCode GetToggleFreeCamKey() => FreeCamLocalSettings.ToggleFreeCamKey?.Value ?? KeyCode.F8;

        internal static KeyCode GetTogglePhotoModeKey() => FreeCamLocalSettings.TogglePhotoModeKey?.Value ?? KeyCode.Z;

        /// <summary>
        /// With the fallback KeyCode.None, this toggle has no key until its entry is bound.
        /// </summary>
        internal static KeyCode GetTogglePlayerControlKey() => FreeCamLocalSettings.TogglePlayerControlKey?.Value ?? KeyCode.None;

        /// <summary>
        /// The getters return the value as stored; any range limit comes only from the entry
        /// itself.
        /// </summary>
        internal static float GetFreeCamLookSensitivity() => FreeCamLocalSettings.FreeCamLookSensitivity?.Value ?? 1.5f;

        internal static float GetFreeCamMaxMouseDelta() => FreeCamLocalSettings.FreeCamMaxMouseDelta?.Value ?? 8f;

        internal static KeyCode GetFastMoveKey() => FreeCamLocalSettings.FastMoveKey?.Value ?? KeyCode.LeftShift;

        internal static KeyCode GetMoveUpKey() => FreeCamLocalSettings.MoveUpKey?.Value ?? KeyCode.Space;

        internal static KeyCode GetMoveDownKey() => FreeCamLocalSettings.MoveDownKey?.Value ?? KeyCode.LeftControl;

        internal static float GetFreeCamBaseMoveSpeed() => FreeCamLocalSettings.FreeCamBaseMoveSpeed?.Value ?? 8f;

        internal static float GetFreeCamFastMoveMultiplier() => FreeCamLocalSettings.FreeCamFastMoveMultiplier?.Value ?? 3f;

        internal static float GetFreeCamMinMoveSpeed() => FreeCamLocalSettings.FreeCamMinMoveSpeed?.Value ?? 1f;

        /// <summary>
        /// The fallbacks give a move speed between 1 and 50, a starting speed of 8 and a fast
        /// multiplier of 3, so fast movement starts at 24.
        /// </summary>
        internal static float GetFreeCamMaxMoveSpeed() => FreeCamLocalSettings.FreeCamMaxMoveSpeed?.Value ?? 50f;

        internal static float GetFreeCamMouseWheelSpeedStep() => FreeCamLocalSettings.FreeCamMouseWheelSpeedStep?.Value ?? 1f;

        internal static float GetLockedPlayerTurnSensitivity() => FreeCamLocalSettings.LockedPlayerTurnSensitivity?.Value ?? 3f;

        internal static float GetPhotoModeNightVision() => FreeCamLocalSettings.PhotoModeNightVision?.Value ?? 25f;
    }
}
