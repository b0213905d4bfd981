/*
 * Each Tick calls ShowSelfOverride(0.1f) on the local player's avatar visuals. It returns quietly
 * while the player controller, avatar or visuals are missing.
 */
using AdvancedFreeCam.Config;
using UnityEngine;

namespace AdvancedFreeCam.Core
{
    internal static class FreeCamLocalBodyMeshController
    {
        internal static void Tick()
        {
            // The null-conditional also covers a missing PlayerController instance.
            PlayerAvatar? avatar = PlayerController.instance?.playerAvatarScript;

            if (avatar == null)
            {
                return;
            }

            PlayerAvatarVisuals visuals = avatar.playerAvatarVisuals;

            if (visuals == null)
            {
                return;
            }

            visuals.ShowSelfOverride(0.1f);
        }

    }
}
