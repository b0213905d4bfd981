/*
 * Keeps the latest reported free-camera state per actor number in a static dictionary. The network
 * receiver writes to it, and the ghost manager reads and prunes it. Each write stamps Time.time,
 * so readers can tell how stale a state is.
 */
using System.Collections.Generic;
using UnityEngine;

namespace AdvancedFreeCam.Ghost;

internal sealed class FreeCamGhostState
{
    public bool IsActive;
    public Vector3 Position;
    public Quaternion Rotation = Quaternion.identity;
    public float LastUpdatedTime;

    public void Set(
        bool active,
        Vector3 position,
        Quaternion rotation)
    {
        IsActive = active;
        Position = position;
        Rotation = rotation;
        LastUpdatedTime = Time.time;
    }
}

internal static class FreeCamGhostRegistry
{
    private static readonly Dictionary<int, FreeCamGhostState> States = new();

    internal static void Set(
        int actorNumber,
        bool active,
        Vector3 position,
        Quaternion rotation)
    {
        // An entry is created on an actor's first report and reused after that. State objects are
        // changed in place, so references obtained from GetAll or TryGet see later updates.
        if (!States.TryGetValue(actorNumber, out FreeCamGhostState? state))
        {
            state = new FreeCamGhostState();
            States[actorNumber] = state;
        }

        state.Set(active, position, rotation);
    }

    internal static bool TryGet(
        int actorNumber,
        out FreeCamGhostState state)
    {
        return States.TryGetValue(actorNumber, out state);
    }

    internal static IReadOnlyDictionary<int, FreeCamGhostState> GetAll()
    {
        // Returns the live dictionary, not a copy.
        return States;
    }

    internal static void Remove(int actorNumber)
    {
        States.Remove(actorNumber);
    }

    internal static void ClearAll()
    {
        States.Clear();
    }
}
