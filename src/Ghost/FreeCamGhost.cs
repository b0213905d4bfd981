/*
 * Builds and owns the scene object that stands in for one remote player's free camera, keyed by
 * actor number. The constructor places a root object and asks FreeCamGhostVisualFactory for a
 * visual under it, and records whether a fallback visual was used. TryRefreshVisual reads that
 * flag to swap the fallback for a proper visual once the player's avatar can be found. Position,
 * rotation and visibility are set from outside, and Destroy removes the root together with its
 * visual.
 */
using TMPro;
using UnityEngine;

namespace AdvancedFreeCam.Ghost;

internal sealed class FreeCamGhost
{
    private readonly int _actorNumber;
    private readonly GameObject _root;
    private readonly Transform _transform;

    private GameObject? _visualRoot;
    private bool _usingFallback;

    internal int ActorNumber => _actorNumber;
    internal Transform Transform => _transform;
    internal GameObject Root => _root;
    internal bool UsingFallback => _usingFallback;

    internal FreeCamGhost(
        int actorNumber,
        Vector3 position,
        Quaternion rotation)
    {
        _actorNumber = actorNumber;

        _root = new GameObject($"AdvancedFreeCam_Ghost_{actorNumber}");
        _transform = _root.transform;

        _transform.position = position;
        _transform.rotation = rotation;

        _visualRoot = FreeCamGhostVisualFactory.CreateDefault(
            _root.transform,
            _actorNumber,
            out _usingFallback);

        // The visual sits 0.25 units below the root, added to whatever local position the factory
        // gave it, so the root marks the camera point.
        ApplyVisualOffset();
    }

    private void ApplyVisualOffset()
    {
        if (_visualRoot == null)
            return;

        _visualRoot.transform.localPosition +=
            new Vector3(0f, -0.25f, 0f);
    }

    internal void SetTransform(
        Vector3 position,
        Quaternion rotation)
    {
        _transform.position = position;
        _transform.rotation = rotation;
    }

    internal void SetVisible(bool visible)
    {
        if (_visualRoot != null)
            _visualRoot.SetActive(visible);
    }

    internal void TryRefreshVisual()
    {
        // Only a fallback visual is rebuilt, so once the factory returns a non-fallback visual
        // every later call returns here.
        if (!_usingFallback)
            return;

        PlayerAvatar? avatar =
            FreeCamGhostVisualFactory.FindPlayerAvatarByActorNumber(_actorNumber);

        if (avatar == null)
            return;

        // The old visual is destroyed before the new one is built, so the root keeps a single
        // visual. The fresh object gets its own offset below, so the offset does not add up.
        if (_visualRoot != null)
            UnityEngine.Object.Destroy(_visualRoot);

        _visualRoot = FreeCamGhostVisualFactory.CreateDefault(
            _root.transform,
            _actorNumber,
            out _usingFallback);

        ApplyVisualOffset();
    }

    internal void Destroy()
    {
        UnityEngine.Object.Destroy(_root);
    }
}
