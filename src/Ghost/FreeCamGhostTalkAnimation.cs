/*
 * Tilts a target transform around its local x axis while the linked avatar's voice chat is loud,
 * in multiplayer only. The rotation captured in Initialize is the rest pose. Each frame the target
 * eases toward that rest pose turned by an angle between 0 and -rotationMaxAngle.
 */
using UnityEngine;

namespace AdvancedFreeCam.Ghost;

internal sealed class FreeCamGhostTalkAnimation : MonoBehaviour
{
    private PlayerAvatar? _avatar;
    private Transform? _target;

    private float _rotationMaxAngle = 45f;
    private float _smooth = 100f;

    private Quaternion _baseLocalRotation;

    internal void Initialize(
        PlayerAvatar avatar,
        Transform target,
        float rotationMaxAngle = 45f)
    {
        _avatar = avatar;
        _target = target;
        _rotationMaxAngle = rotationMaxAngle;

        // The rest pose is captured only here, so if the target was already moved when Initialize
        // is called, that moved pose becomes the rest.
        if (_target != null)
            _baseLocalRotation = _target.localRotation;
    }

    private void Update()
    {
        if (_avatar == null || _target == null)
            return;

        if (!GameManager.Multiplayer())
            return;

        if (!_avatar.voiceChatFetched || _avatar.voiceChat == null)
            return;

        float angle = 0f;

        if (_avatar.voiceChat.clipLoudness > 0.005f &&
            _avatar.voiceChat.overrideNoTalkAnimationTimer <= 0f)
        {
            // Lerp clamps its factor to 1, so loudness of 0.25 or more gives the full angle. For
            // example, loudness 0.1 with a 45-degree maximum gives a factor of 0.4 and -18
            // degrees. Below 0.005, or while the override timer runs, the target is the rest pose.
            angle = Mathf.Lerp(
                0f,
                -_rotationMaxAngle,
                _avatar.voiceChat.clipLoudness * 4f);
        }

        Quaternion targetRotation =
            _baseLocalRotation * Quaternion.Euler(angle, 0f, 0f);

        // Slerp clamps its factor too: at a smoothing of 100, any frame of 0.01 s or longer gives
        // a factor of at least 1, so the rotation snaps straight to the target.
        _target.localRotation = Quaternion.Slerp(
            _target.localRotation,
            targetRotation,
            _smooth * Time.deltaTime
        );
    }
}
