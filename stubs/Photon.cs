// Stand-in for Photon PUN and Realtime (Photon.Pun, Photon.Realtime, ExitGames.Client.Photon):
// one room held in this process. Events go to the targeted actors held here (the local client);
// what goes to other actors, and every property change, is printed instead of sent.
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Realtime;
using UnityEngine;

namespace ExitGames.Client.Photon
{
    /// <summary>
    /// Reading a missing key through the indexer throws here, as Dictionary does; Photon's
    /// Hashtable returns null instead. A null value is stored here, while Photon removes the
    /// property.
    /// </summary>
    public class Hashtable : Dictionary<object, object>
    {
        /// <summary>Merges the given keys in and prints those whose value changed.</summary>
        internal void Merge(Hashtable changes, string owner)
        {
            List<string> changed = new List<string>();
            foreach (KeyValuePair<object, object> pair in changes)
            {
                if (TryGetValue(pair.Key, out object? old) && Equals(old, pair.Value))
                    continue;

                this[pair.Key] = pair.Value;
                changed.Add($"{pair.Key}={pair.Value}");
            }

            if (changed.Count > 0)
                Console.WriteLine($"[Photon] {owner} properties set: {string.Join(", ", changed)}");
        }
    }

    public sealed class EventData
    {
        public byte Code;
        public object? CustomData;
        public int Sender;
    }

    public struct SendOptions
    {
        public bool Reliability;
    }
}

namespace Photon.Realtime
{
    public sealed class Player
    {
        public Player(int actorNumber) => ActorNumber = actorNumber;

        public int ActorNumber { get; }
        public bool IsLocal => Photon.Pun.PhotonNetwork.LocalPlayer == this;
        public Hashtable CustomProperties { get; } = new Hashtable();

        /// <summary>
        /// The change applies at once and always returns true; in an online room Photon updates the
        /// cache only when the server sends the change back.
        /// </summary>
        public bool SetCustomProperties(Hashtable propertiesToSet, Hashtable? expectedValues = null, object? webFlags = null)
        {
            CustomProperties.Merge(propertiesToSet, $"player {ActorNumber}");
            return true;
        }
    }

    public sealed class Room
    {
        public Room(int masterClientId, params Player[] players)
        {
            MasterClientId = masterClientId;
            Players = players.ToDictionary(p => p.ActorNumber);
        }

        public int MasterClientId { get; }
        public Dictionary<int, Player> Players { get; }
        public Hashtable CustomProperties { get; } = new Hashtable();

        public bool SetCustomProperties(Hashtable propertiesToSet, Hashtable? expectedValues = null, object? webFlags = null)
        {
            CustomProperties.Merge(propertiesToSet, "room");
            return true;
        }
    }

    public sealed class RaiseEventOptions
    {
        public int[]? TargetActors;
    }

    public sealed class LoadBalancingClient
    {
        public event Action<EventData>? EventReceived;

        /// <summary>Delivers an event to this client, as the network does.</summary>
        public void OnEvent(EventData photonEvent) => EventReceived?.Invoke(photonEvent);
    }
}

namespace Photon.Pun
{
    public static class PhotonNetwork
    {
        public static Room? CurrentRoom { get; set; }
        public static Player? LocalPlayer { get; set; }
        public static LoadBalancingClient NetworkingClient { get; } = new LoadBalancingClient();

        public static bool InRoom => CurrentRoom != null;
        public static bool IsMasterClient => InRoom && LocalPlayer != null && CurrentRoom!.MasterClientId == LocalPlayer.ActorNumber;

        public static Player[] PlayerList =>
            CurrentRoom?.Players.Values.OrderBy(p => p.ActorNumber).ToArray() ?? Array.Empty<Player>();

        /// <summary>Hands the event to the targeted actors held here and prints what goes to the others.</summary>
        public static bool RaiseEvent(byte eventCode, object eventContent, RaiseEventOptions raiseEventOptions, SendOptions sendOptions)
        {
            if (!InRoom)
                return false;

            // A null TargetActors throws here; PUN instead sends to the receiver group, by default
            // the other actors.
            foreach (int actor in raiseEventOptions.TargetActors!)
            {
                if (actor == LocalPlayer?.ActorNumber)
                {
                    NetworkingClient.OnEvent(new EventData { Code = eventCode, CustomData = eventContent, Sender = actor });
                    continue;
                }

                string content = eventContent is object[] array ? string.Join(",", array) : $"{eventContent}";
                Console.WriteLine($"[Photon] event {eventCode} to actor {actor}: {content}");
            }

            return true;
        }
    }

    public sealed class PhotonView : MonoBehaviour
    {
        public Player? Owner;
    }
}
