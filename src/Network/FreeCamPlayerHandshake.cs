/*
 * Advertises through Photon player custom properties that the local client runs this mod, and
 * finds other players who advertise it. ApplyLocalProperties sets a flag and protocol version on
 * the local player. HasAdvancedFreeCam and TryGetProtocolVersion read those values back from any
 * player. GetTargetActorsWithAdvancedFreeCam builds the recipient list the ghost sender uses.
 */
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;

namespace AdvancedFreeCam.Network;

internal static class FreeCamPlayerHandshake
{
    internal const int CurrentProtocolVersion = 101;

    internal static void ApplyLocalProperties()
    {
        if (PhotonNetwork.LocalPlayer == null)
            return;

        Hashtable props = new()
        {
            ["afc_mod"] = true,
            ["afc_ver"] = CurrentProtocolVersion
        };

        PhotonNetwork.LocalPlayer.SetCustomProperties(
            props,
            null,
            null);
    }

    internal static bool HasAdvancedFreeCam(Player player)
    {
        if (player == null)
            return false;

        if (!player.CustomProperties.TryGetValue("afc_mod", out object? value))
            return false;

        // Only a boolean true counts; a missing key or a value of any other type gives false.
        return value is bool b && b;
    }

    internal static bool TryGetProtocolVersion(Player player, out int version)
    {
        // version stays 0 on every path that returns false.
        version = 0;

        if (player == null)
            return false;

        if (!player.CustomProperties.TryGetValue("afc_ver", out object? value))
            return false;

        if (value is not int i)
            return false;

        version = i;
        return true;
    }

    internal static int[] GetTargetActorsWithAdvancedFreeCam(
        bool includeSelf = false)
    {
        if (!PhotonNetwork.InRoom)
            return Array.Empty<int>();

        List<int> actors = new();

        foreach (Player player in PhotonNetwork.PlayerList)
        {
            // The protocol version is not checked here, so any player with the flag becomes a
            // target.
            if (!includeSelf && player.IsLocal)
                continue;

            if (!HasAdvancedFreeCam(player))
                continue;

            actors.Add(player.ActorNumber);
        }

        return actors.ToArray();
    }
}
