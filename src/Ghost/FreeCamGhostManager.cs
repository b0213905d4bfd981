/*
 * Turns the shared ghost registry into scene ghosts once per Tick. Each registry entry for a
 * remote actor gets a FreeCamGhost, created on demand and moved to the last reported pose. The
 * ghost is shown only if its state is active, was updated within RemoteStateTimeout seconds, and
 * the local viewer's role allows it under FreeCamPolicy. Ghosts with no registry entry are hidden,
 * not destroyed; only RemoveGhost and ClearAll destroy them. PrewarmFromPlayerList can create
 * hidden ghosts before any network state arrives, and GetOrCreateGhost later reuses them.
 */
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;

namespace AdvancedFreeCam.Ghost;

internal sealed class FreeCamGhostManager
{
    /// <summary>
    /// State older than this many seconds counts as stale. For example, an update at 10.0 read at
    /// Time.time 10.6 gives 0.6 &gt; 0.5, so that ghost is hidden.
    /// </summary>
    private const float RemoteStateTimeout = 0.5f;

    /// <summary>
    /// Points at the most recently constructed manager and stays null until the constructor first
    /// runs.
    /// </summary>
    internal static FreeCamGhostManager Instance { get; private set; } = null!;

    private readonly Dictionary<int, FreeCamGhost> _ghosts = new();

    internal FreeCamGhostManager()
    {
        Instance = this;
    }

    internal void Tick()
    {
        // -1 stands in for the actor number when there is no local player.
        int localActorNumber =
            PhotonNetwork.LocalPlayer != null
                ? PhotonNetwork.LocalPlayer.ActorNumber
                : -1;

        HashSet<int> alive = new();

        foreach (KeyValuePair<int, FreeCamGhostState> kvp in FreeCamGhostRegistry.GetAll())
        {
            int actorNumber = kvp.Key;
            FreeCamGhostState state = kvp.Value;

            // The local actor never gets a ghost: any ghost and registry entry it has are removed.
            if (actorNumber == localActorNumber)
            {
                RemoveGhost(actorNumber);
                FreeCamGhostRegistry.Remove(actorNumber);
                continue;
            }

            alive.Add(actorNumber);

            bool timedOut =
                Time.time - state.LastUpdatedTime
                > RemoteStateTimeout;
            bool shouldShow =
                state.IsActive && !timedOut;

            // Hidden ghosts are kept, so they can reappear later without being rebuilt.
            if (!shouldShow)
            {
                if (_ghosts.TryGetValue(actorNumber, out FreeCamGhost? ghost))
                    ghost.SetVisible(false);

                continue;
            }

            // The pose passed here is used only when a new ghost is created; SetTransform below
            // applies it in either case.
            FreeCamGhost currentGhost =
                GetOrCreateGhost(
                    actorNumber,
                    state.Position,
                    state.Rotation);

            currentGhost.SetTransform(
                state.Position,
                state.Rotation);

            // While a ghost is shown and still uses a fallback visual, it retries for the real
            // visual on every Tick.
            currentGhost.TryRefreshVisual();

            // The result depends only on the local viewer, not on the remote actor, so every shown
            // ghost gets the same visibility within one Tick.
            bool visible =
                ShouldGhostBeVisible();

            currentGhost.SetVisible(visible);
        }

        // Ghosts whose actor no longer has a registry entry are hidden here.
        foreach (KeyValuePair<int, FreeCamGhost> kvp in _ghosts)
        {
            if (alive.Contains(kvp.Key))
                continue;

            kvp.Value.SetVisible(false);
        }
    }

    /// <summary>
    /// Clears the registry as well as the ghosts, so the next Tick starts with nothing to show.
    /// </summary>
    internal void ClearAll()
    {
        foreach (FreeCamGhost ghost in _ghosts.Values)
            ghost.Destroy();

        _ghosts.Clear();
        FreeCamGhostRegistry.ClearAll();
    }

    internal void RemoveGhost(int actorNumber)
    {
        if (!_ghosts.TryGetValue(actorNumber, out FreeCamGhost? ghost))
            return;

        ghost.Destroy();
        _ghosts.Remove(actorNumber);
    }

    private FreeCamGhost GetOrCreateGhost(
        int actorNumber,
        Vector3 position,
        Quaternion rotation)
    {
        if (_ghosts.TryGetValue(
                actorNumber,
                out FreeCamGhost? existing))
        {
            return existing;
        }

        FreeCamGhost ghost =
            new(actorNumber, position, rotation);

        _ghosts[actorNumber] = ghost;
        return ghost;
    }

    /// <summary>
    /// Skips null avatars, avatars without a PhotonView or owner, the local actor, and actors that
    /// already have a ghost. New ghosts start hidden until Tick shows them.
    /// </summary>
    internal void PrewarmFromPlayerList()
    {
        if (GameDirector.instance == null)
            return;

        int localActorNumber =
            PhotonNetwork.LocalPlayer != null
                ? PhotonNetwork.LocalPlayer.ActorNumber
                : -1;

        foreach (PlayerAvatar avatar in GameDirector.instance.PlayerList)
        {
            if (avatar == null)
                continue;

            var view = avatar.GetComponent<PhotonView>();

            if (view == null)
                continue;

            if (view.Owner == null)
                continue;

            int actorNumber =
                view.Owner.ActorNumber;

            if (actorNumber == localActorNumber)
                continue;

            if (_ghosts.ContainsKey(actorNumber))
                continue;

            Transform avatarTransform =
                avatar.transform;

            FreeCamGhost ghost =
                GetOrCreateGhost(
                    actorNumber,
                    avatarTransform.position,
                    avatarTransform.rotation);

            ghost.SetVisible(false);
        }
    }

    /// <summary>
    /// Free cam is checked first, so a dead player who is in free cam follows the free-cam rule.
    /// Otherwise a disabled local avatar uses the spectator rule, and anyone else uses the alive
    /// rule.
    /// </summary>
    private bool ShouldGhostBeVisible()
    {
        bool inFreeCam =
            Core.FreeCamManager.Instance != null &&
            Core.FreeCamManager.Instance.IsActive;

        if (inFreeCam)
        {
            return Config.FreeCamPolicy.ShouldGhostBeVisibleToFreeCamViewer();
        }

        bool localPlayerDead =
            PlayerAvatar.instance != null &&
            PlayerAvatar.instance.isDisabled;

        if (localPlayerDead)
        {
            return Config.FreeCamPolicy.ShouldGhostBeVisibleToSpectatorViewer();
        }

        return Config.FreeCamPolicy.ShouldGhostBeVisibleToAliveViewer();
    }
}
