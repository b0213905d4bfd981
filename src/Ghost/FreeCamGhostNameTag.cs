/*
 * Billboards its object. In LateUpdate it moves the object to the follow target plus a fixed
 * offset, then turns its forward axis along the line from the main camera to itself.
 */
using TMPro;
using UnityEngine;

namespace AdvancedFreeCam.Ghost;

internal sealed class FreeCamGhostNameTag : MonoBehaviour
{
    private Camera? _targetCamera;
    private Transform? _followTarget;
    private Vector3 _offset;

    internal void Initialize(Transform followTarget, Vector3 offset)
    {
        _followTarget = followTarget;
        _offset = offset;
    }

    private void LateUpdate()
    {
        if (_followTarget != null)
            transform.position = _followTarget.position + _offset;

        // The camera is cached after the first lookup and looked up again only once the cached
        // reference becomes null.
        if (_targetCamera == null)
            _targetCamera = Camera.main;

        if (_targetCamera == null)
            return;

        Vector3 forward = transform.position - _targetCamera.transform.position;

        // The turn is skipped when the object is within 0.01 units of the camera (squared distance
        // 0.0001), where the direction is undefined.
        if (forward.sqrMagnitude > 0.0001f)
            transform.rotation = Quaternion.LookRotation(forward.normalized, Vector3.up);
    }
}
