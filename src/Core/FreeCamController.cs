/*
 * Flies a camera rig from mouse and keyboard input. Enter seeds yaw and pitch from the rig's
 * starting rotation and clears any velocity. After that, each Tick eases the rig's rotation toward
 * the accumulated yaw and pitch, then moves it with smoothed velocity, until Exit stops it. Yaw
 * and pitch are held here as state and are never read back from the transform, so the eased
 * rotation chases a target that only input changes. Movement uses yaw alone, so looking up or down
 * never tilts level travel.
 */
using AdvancedFreeCam.Config;
using UnityEngine;

namespace AdvancedFreeCam.Core
{
    internal sealed class FreeCamController
    {
        /// <summary>
        /// Tick does nothing unless this is set, and only Enter sets it.
        /// </summary>
        private bool _entered;
        private float _yaw;
        private float _pitch;
        private const float DefaultLookSensitivity = 3.0f;
        private const float DefaultMoveSmooth = 8.0f;
        private const float DefaultRotateSmooth = 14.0f;
        /// <summary>
        /// Pitch bounds in degrees, applied on Enter and after every look update.
        /// </summary>
        private const float MinPitch = -89.0f;
        private const float MaxPitch = 89.0f;

        /// <summary>
        /// The target velocity is the raw input times speed, and the current velocity eases toward
        /// it. Both are in rig-local axes (x right, y up, z forward) until UpdateMovement maps them
        /// to world space.
        /// </summary>
        private Vector3 _currentVelocity = Vector3.zero;
        private Vector3 _targetVelocity = Vector3.zero;
        internal float LookSensitivity { get; set; } = DefaultLookSensitivity;

        internal float MoveSmooth { get; set; } = DefaultMoveSmooth;

        internal float RotateSmooth { get; set; } = DefaultRotateSmooth;

        public void Enter(Vector3 startPosition, Quaternion startRotation)
        {
            // Unity reports eulerAngles in 0..360. A rig tilted 10 degrees upward reads 350, which
            // NormalizeAngle turns into -10. Without that step, the clamp would turn 350 into 89
            // and the camera would face straight down.
            Vector3 euler = startRotation.eulerAngles;

            _pitch = NormalizeAngle(euler.x);
            _yaw = NormalizeAngle(euler.y);

            _pitch = Mathf.Clamp(_pitch, MinPitch, MaxPitch);

            // Cleared so that momentum from an earlier session does not carry into this one.
            _currentVelocity = Vector3.zero;
            _targetVelocity = Vector3.zero;

            _entered = true;
        }

        public void Exit()
        {
            _entered = false;
            _currentVelocity = Vector3.zero;
            _targetVelocity = Vector3.zero;
        }

        public void Tick(float deltaTime, Transform rigTransform, float moveSpeed)
        {
            if (!_entered || rigTransform == null)
            {
                return;
            }

            // Rotation runs first because UpdateMovement steers by the freshly updated yaw rather
            // than by rigTransform.rotation. Travel direction therefore follows the target yaw at
            // once, even while the visible turn is still easing.
            UpdateRotation(deltaTime, rigTransform);
            UpdateMovement(deltaTime, rigTransform, moveSpeed);
        }

        private void UpdateRotation(float deltaTime, Transform rigTransform)
        {
            Vector2 lookInput = ReadLookInput();

            // The sensitivity is fetched from config on every frame, so whatever value it returns
            // applies on the next frame.
            float lookSensitivity =
                FreeCamLocalConfig.GetFreeCamLookSensitivity();
            _yaw += lookInput.x * lookSensitivity;
            // The Mouse Y input is subtracted because a positive X rotation in Unity tips the view
            // downward. Moving the mouse up therefore has to lower the pitch.
            _pitch -= lookInput.y * lookSensitivity;
            _pitch = Mathf.Clamp(_pitch, MinPitch, MaxPitch);

            Quaternion targetRot = Quaternion.Euler(_pitch, _yaw, 0f);

            // Slerp clamps t to the range 0..1. With RotateSmooth 14 at 60 fps, t is about 0.23,
            // so each frame closes about 23% of the remaining angle. Below about 14 fps, t reaches
            // 1 and the rig snaps to the target.
            rigTransform.rotation = Quaternion.Slerp(
                rigTransform.rotation,
                targetRot,
                RotateSmooth * deltaTime
            );
        }
        private void UpdateMovement(float deltaTime, Transform rigTransform, float moveSpeed)
        {
            Vector3 moveInput = ReadMoveInput();

            _targetVelocity = moveInput * moveSpeed;

            // The same easing applies here: MoveSmooth 8 at 60 fps gives t of about 0.13 per
            // frame, and below 8 fps the velocity jumps straight to the target.
            _currentVelocity = Vector3.Lerp(
                _currentVelocity,
                _targetVelocity,
                MoveSmooth * deltaTime
            );

            // Pitch is left out so that W and S stay level. Vertical motion comes only from the up
            // and down keys.
            Quaternion yawRot = Quaternion.Euler(0.0f, _yaw, 0.0f);

            Vector3 localForward = yawRot * Vector3.forward;
            Vector3 localRight = yawRot * Vector3.right;

            Vector3 worldMove =
                localForward * _currentVelocity.z +
                localRight * _currentVelocity.x +
                Vector3.up * _currentVelocity.y;

            // Velocity is in units per second, so scaling by deltaTime keeps speed independent of
            // frame rate.
            rigTransform.position += worldMove * deltaTime;
        }

        private static Vector2 ReadLookInput()
        {
            Vector2 lookInput = new Vector2(
                Input.GetAxisRaw("Mouse X"),
                Input.GetAxisRaw("Mouse Y")
            );

            // This caps each frame's turn at maxDelta times the sensitivity. For example, a
            // maxDelta of 10 with a sensitivity of 3 limits one frame's yaw change to 30 degrees.
            float maxDelta =
                FreeCamLocalConfig.GetFreeCamMaxMouseDelta();

            lookInput.x = Mathf.Clamp(lookInput.x, -maxDelta, maxDelta);
            lookInput.y = Mathf.Clamp(lookInput.y, -maxDelta, maxDelta);

            return lookInput;
        }

        private static Vector3 ReadMoveInput()
        {
            Vector3 direction = Vector3.zero;

            if (Input.GetKey(KeyCode.W))
            {
                direction += Vector3.forward;
            }

            if (Input.GetKey(KeyCode.S))
            {
                direction += Vector3.back;
            }

            if (Input.GetKey(KeyCode.A))
            {
                direction += Vector3.left;
            }

            if (Input.GetKey(KeyCode.D))
            {
                direction += Vector3.right;
            }

            if (Input.GetKey(FreeCamLocalConfig.GetMoveUpKey()))
            {
                direction += Vector3.up;
            }

            if (Input.GetKey(FreeCamLocalConfig.GetMoveDownKey()))
            {
                direction += Vector3.down;
            }

            // The vector is normalized only when longer than 1. W plus D (length about 1.41) or
            // three keys (about 1.73) become length 1, so diagonals are not faster. Single keys,
            // and opposing pairs such as W plus S (which give zero), pass through unchanged.
            if (direction.sqrMagnitude > 1.0f)
            {
                direction.Normalize();
            }

            return direction;
        }

        /// <summary>
        /// Maps 180..360 to -180..0 and leaves values up to 180 unchanged, which covers the 0..360
        /// range that eulerAngles returns.
        /// </summary>
        private static float NormalizeAngle(float angle)
        {
            if (angle > 180.0f)
            {
                angle -= 360.0f;
            }

            return angle;
        }
    }
}
