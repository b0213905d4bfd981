/*
 * Shares the host's free-cam settings through room custom properties. The master client writes a
 * versioned set of flags taken from FreeCamConfig. Any client can read them back into a
 * FreeCamConfigSnapshot and apply that snapshot to its local FreeCamConfig. Reading gives up
 * without changing anything, returning false, when the room has no properties, no version key, a
 * non-int version, or a version other than CurrentRoomConfigVersion.
 */
using ExitGames.Client.Photon;
using Photon.Pun;
using AdvancedFreeCam.Config;

namespace AdvancedFreeCam.Network;

internal static class FreeCamRoomConfigSync
{
    private const int CurrentRoomConfigVersion = 1;

    internal static void PushHostConfigToRoom()
    {
        if (!PhotonNetwork.InRoom)
            return;

        // Only the master client publishes, so other clients' local settings never reach the room.
        if (!PhotonNetwork.IsMasterClient)
            return;

        FreeCamConfig cfg = FreeCamConfig.Instance;

        Hashtable props = new()
        {
            ["afc_cfg_ver"] = CurrentRoomConfigVersion,

            ["afc_h_alive"] = cfg.AllowHostAliveFreeCam,
            ["afc_c_alive"] = cfg.AllowClientAliveFreeCam,
            ["afc_c_dead"] = cfg.AllowClientDeadFreeCam,
            ["afc_force"] = cfg.AllowHostForceDisable,

            ["afc_g_alive"] = cfg.GhostVisibleToAlivePlayers,
            ["afc_g_spec"] = cfg.GhostVisibleToSpectators,
            ["afc_g_fc"] = cfg.GhostVisibleToFreeCamPlayers
        };

        PhotonNetwork.CurrentRoom.SetCustomProperties(
            props,
            null,
            null);
    }

    internal static bool TryApplyRoomConfigToRuntime()
    {
        if (!PhotonNetwork.InRoom)
            return false;

        var room = PhotonNetwork.CurrentRoom;

        if (room == null)
            return false;

        Hashtable props = room.CustomProperties;

        if (props == null || props.Count == 0)
            return false;

        if (!props.TryGetValue("afc_cfg_ver", out object? versionObj))
            return false;

        if (versionObj is not int version)
            return false;

        // The version must match exactly, so a room written with any other version is ignored
        // rather than partly read.
        if (version != CurrentRoomConfigVersion)
            return false;

        // Each key falls back to its own default when missing or not a bool, so a partial set
        // still applies. For example, with afc_c_alive absent, alive-client free cam is off.
        FreeCamConfigSnapshot snapshot = new()
        {
            AllowHostAliveFreeCam =
                ReadBool(props, "afc_h_alive", true),

            AllowClientAliveFreeCam =
                ReadBool(props, "afc_c_alive", false),

            AllowClientDeadFreeCam =
                ReadBool(props, "afc_c_dead", true),

            AllowHostForceDisable =
                ReadBool(props, "afc_force", true),

            GhostVisibleToAlivePlayers =
                ReadBool(props, "afc_g_alive", false),

            GhostVisibleToSpectators =
                ReadBool(props, "afc_g_spec", true),

            GhostVisibleToFreeCamPlayers =
                ReadBool(props, "afc_g_fc", true)
        };

        snapshot.ApplyToRuntime(FreeCamConfig.Instance);
        return true;
    }

    /// <summary>
    /// Returns the fallback when the key is missing or its value is not a bool, such as an int 1 or
    /// a string.
    /// </summary>
    private static bool ReadBool(
        Hashtable props,
        string key,
        bool fallback)
    {
        if (!props.TryGetValue(key, out object? value))
            return fallback;

        if (value is not bool b)
            return fallback;

        return b;
    }
}
