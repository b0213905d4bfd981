/*
 * Sends and receives ghost states over Photon custom events. SendState packs the local actor's
 * active flag, position and rotation after a tag and version, and raises the event unreliably,
 * only to players whose properties advertise the mod. Once Register has subscribed it,
 * OnEventReceived checks every field's position and type and writes a matching payload into
 * FreeCamGhostRegistry. Each Register or Unregister call adds or removes one handler subscription,
 * so calls should be paired.
 */
using Photon.Pun;
using Photon.Realtime;
using ExitGames.Client.Photon;
using UnityEngine;
using AdvancedFreeCam.Ghost;

namespace AdvancedFreeCam.Network;

internal static class FreeCamGhostNetwork
{
    private const string PayloadTag = "Brimenix.AdvancedFreeCam:GhostState";
    private const int PayloadVersion = 1;
    private const byte GhostEventCode = 72;

    /// <summary>
    /// Lost packets are not resent; when updates stop, the ghost manager's timeout hides the ghost.
    /// </summary>
    private static readonly SendOptions UnreliableSendOptions = new()
    {
        Reliability = false
    };

    internal static void Register()
    {
        PhotonNetwork.NetworkingClient.EventReceived += OnEventReceived;
    }

    internal static void Unregister()
    {
        PhotonNetwork.NetworkingClient.EventReceived -= OnEventReceived;
    }

    internal static void SendState(bool active, Vector3 position, Quaternion rotation)
    {
        if (!PhotonNetwork.InRoom)
            return;

        // Self is excluded, and when no other player advertises the mod nothing is sent.
        int[] targetActors = FreeCamPlayerHandshake.GetTargetActorsWithAdvancedFreeCam(false);
        if (targetActors.Length == 0)
            return;

        int actor = PhotonNetwork.LocalPlayer.ActorNumber;

        // Layout: 0 tag, 1 version, 2 actor, 3 active flag, 4–6 position, 7–10 quaternion x, y, z,
        // w. The receiver reads the same indices and needs at least 11 entries.
        object[] payload =
        {
            PayloadTag,
            PayloadVersion,
            actor,
            active,

            position.x,
            position.y,
            position.z,

            rotation.x,
            rotation.y,
            rotation.z,
            rotation.w
        };

        RaiseEventOptions opts = new()
        {
            TargetActors = targetActors
        };

        PhotonNetwork.RaiseEvent(
            GhostEventCode,
            payload,
            opts,
            UnreliableSendOptions);
    }

    private static void OnEventReceived(EventData photonEvent)
    {
        if (photonEvent.Code != GhostEventCode)
            return;

        if (photonEvent.CustomData is not object[] data)
            return;

        if (data.Length < 11)
            return;

        if (data[0] is not string tag || tag != PayloadTag)
            return;

        if (data[1] is not int version || version != PayloadVersion)
            return;

        // The registry key comes from the actor number inside the payload, not from the event's
        // sender.
        if (data[2] is not int actorNumber)
            return;

        if (data[3] is not bool active)
            return;

        // Every component must arrive as a float; any other numeric type rejects the whole event.
        if (data[4] is not float posX ||
            data[5] is not float posY ||
            data[6] is not float posZ)
            return;

        if (data[7] is not float rotX ||
            data[8] is not float rotY ||
            data[9] is not float rotZ ||
            data[10] is not float rotW)
            return;

        Vector3 position = new(posX, posY, posZ);
        Quaternion rotation = new(rotX, rotY, rotZ, rotW);

        FreeCamGhostRegistry.Set(
            actorNumber,
            active,
            position,
            rotation);
    }
}
