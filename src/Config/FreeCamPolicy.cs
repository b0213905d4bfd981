using Photon.Pun;

namespace AdvancedFreeCam.Config
{
    /// <summary>
    /// The rules of FreeCamConfig.Instance, which hold the room's settings while in a room.
    /// </summary>
    internal static class FreeCamPolicy
    {
        /// <summary>
        /// Nothing is allowed until the room's rules are known. The host (offline, or the master
        /// client) may always use the camera when dead; clients have a rule for dead too.
        /// </summary>
        internal static bool CanToggleFreeCam()
        {
            if (!AdvancedFreeCam.Instance.HasAuthoritativeRoomConfig)
                return false;

            FreeCamConfig config = FreeCamConfig.Instance;

            bool isDead =
                PlayerAvatar.instance != null &&
                PlayerAvatar.instance.isDisabled;

            bool isHost =
                !SemiFunc.IsMultiplayer() ||
                PhotonNetwork.IsMasterClient;

            if (isHost)
                return isDead || config.AllowHostAliveFreeCam;

            return isDead
                ? config.AllowClientDeadFreeCam
                : config.AllowClientAliveFreeCam;
        }

        internal static bool ShouldGhostBeVisibleToFreeCamViewer()
        {
            return FreeCamConfig.Instance.GhostVisibleToFreeCamPlayers;
        }

        internal static bool ShouldGhostBeVisibleToSpectatorViewer()
        {
            return FreeCamConfig.Instance.GhostVisibleToSpectators;
        }

        internal static bool ShouldGhostBeVisibleToAliveViewer()
        {
            return FreeCamConfig.Instance.GhostVisibleToAlivePlayers;
        }
    }
}
