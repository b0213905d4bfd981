/*
 * Holds static slots for BepInEx config entries: key bindings as Unity KeyCode values and tuning
 * numbers as floats. Any code in the assembly can read or assign them through the internal
 * setters. Nothing here binds or fills them in, so every reader has to handle null before it uses
 * an entry's Value.
 */
using BepInEx.Configuration;
using UnityEngine;

namespace AdvancedFreeCam.Config
{
    /// <summary>
    /// This player's own controls and photo mode settings, bound by AdvancedFreeCam and never sent
    /// to the room. Each entry stays null until it is bound.
    /// </summary>
    internal static class FreeCamLocalSettings
    {
        /// <summary>
        /// The key and float entries are separate ConfigEntry instances, each with its own saved
        /// value. Setting one entry never changes another.
        /// </summary>
        internal static ConfigEntry<KeyCode>? ToggleFreeCamKey { get; set; }
        internal static ConfigEntry<KeyCode>? TogglePhotoModeKey { get; set; }
        internal static ConfigEntry<KeyCode>? TogglePlayerControlKey { get; set; }
        internal static ConfigEntry<float>? FreeCamLookSensitivity { get; set; }
        internal static ConfigEntry<float>? FreeCamMaxMouseDelta { get; set; }
        internal static ConfigEntry<KeyCode>? FastMoveKey { get; set; }
        internal static ConfigEntry<KeyCode>? MoveUpKey { get; set; }
        internal static ConfigEntry<KeyCode>? MoveDownKey { get; set; }
        internal static ConfigEntry<float>? FreeCamBaseMoveSpeed { get; set; }
        internal static ConfigEntry<float>? FreeCamFastMoveMultiplier { get; set; }
        internal static ConfigEntry<float>? FreeCamMinMoveSpeed { get; set; }
        internal static ConfigEntry<float>? FreeCamMaxMoveSpeed { get; set; }
        internal static ConfigEntry<float>? FreeCamMouseWheelSpeedStep { get; set; }
        internal static ConfigEntry<float>? LockedPlayerTurnSensitivity { get; set; }
        internal static ConfigEntry<float>? PhotoModeNightVision { get; set; }
    }
}
