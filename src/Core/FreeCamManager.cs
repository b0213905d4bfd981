/*
 * Drives the free camera once per frame. Tick checks that the run and scene allow it, handles the
 * toggle, speed-wheel, photo-mode and night-vision keys, and while active moves a separate rig
 * object with the game's camera-aim transform parented to it at zero local offset. Enabling caches
 * the aim transform's original parent and local pose, re-parents the aim under the rig and hands
 * the rig pose to the controller. Disabling or cleanup restores that parent, destroys the rig and
 * resets state. A second active state freezes the camera and gives movement back to the player,
 * while mouse X still turns the player. Level transitions take two steps:
 * PrepareForLevelTransition only drops state, and the next valid Tick destroys the rig and forgets
 * the references.
 */
using UnityEngine;
using AdvancedFreeCam.Config;
using AdvancedFreeCam.Network;

namespace AdvancedFreeCam.Core
{
    internal sealed class FreeCamManager
    {
        /// <summary>
        /// Set by the constructor, so the most recently constructed manager is the one returned.
        /// </summary>
        internal static FreeCamManager Instance { get; private set; }

        /// <summary>
        /// Both Active and CameraLockedPlayerControl count as IsActive, so cleanup, network sends
        /// and shake suppression cover both modes.
        /// </summary>
        private FreeCamState _state;

        private readonly FreeCamController _controller = new FreeCamController();
        private readonly FreeCamRig _rig = new FreeCamRig();

        /// <summary>
        /// A value of -1 (any value at or below 0) means no speed has been chosen yet;
        /// EnsureMoveSpeedInitialized loads the base speed on first use, and the wheel keeps it
        /// between the configured min and max.
        /// </summary>
        private float _currentMoveSpeed = -1f;
        private Transform _cameraAimTransform;
        /// <summary>
        /// The parent and local pose the aim transform had before enabling; RestoreCameraAimSafe
        /// writes them back.
        /// </summary>
        private Transform _originalParent;
        private Vector3 _originalLocalPosition;
        private Quaternion _originalLocalRotation;
        /// <summary>
        /// Set by PrepareForLevelTransition. While it is set and the game state is invalid,
        /// ValidateGameState skips ForceCleanup. The first valid tick clears it and finalizes.
        /// </summary>
        private bool _isPreparingLevelTransition;
        /// <summary>
        /// Starts far in the past so the first reason is always logged: unscaledTime minus -999 is
        /// never under 0.5.
        /// </summary>
        private float _lastCleanupLogTime = -999f;
        private string _lastCleanupLogReason;
        /// <summary>
        /// Accumulated player yaw while the camera is locked. It is re-seeded from the player's
        /// rotation after each ResetLockedPlayerTurnRotation.
        /// </summary>
        private Quaternion _lockedPlayerTurnRotation;
        private bool _lockedPlayerTurnRotationInitialized;

        public FreeCamManager()
        {
            Instance = this;
        }

        public bool IsActive => _state == FreeCamState.Active || _state == FreeCamState.CameraLockedPlayerControl;
        internal bool ShouldSuppressCameraShake => IsActive;

        private bool IsCameraLockedPlayerControl => _state == FreeCamState.CameraLockedPlayerControl;

        private void ResetLockedPlayerTurnRotation()
        {
            _lockedPlayerTurnRotationInitialized = false;
        }

        public Vector3 CurrentPosition
        {
            get
            {
                var tr = _rig.Transform;
                return tr != null ? tr.position : Vector3.zero;
            }
        }

        /// <summary>
        /// Order matters: the state check runs first and may clean up, then input may toggle free
        /// cam on or off. Only then does the active check decide whether to move the rig and tick
        /// photo mode.
        /// </summary>
        public void Tick(float deltaTime)
        {
            if (!ValidateGameState())
                return;

            HandleInput();

            if (!IsActive)
                return;

            // A press of the player-control key returns at once, so that frame skips movement, the
            // network send and the photo-mode tick.
            if (Input.GetKeyDown(FreeCamLocalConfig.GetTogglePlayerControlKey()))
            {
                TogglePlayerControlWhileCameraLocked();
                return;
            }

            TickActive(deltaTime);

            if (FreeCamPhotoMode.IsEnabled)
                FreeCamPhotoMode.Tick();
        }

        public void ToggleFreeCam()
        {
            if (IsActive)
                DisableFreeCam();
            else
                EnableFreeCam();
        }

        /// <summary>
        /// Clears any pending transition flag so a fresh enable isn't later treated as a prepared
        /// transition. The original parent is cached before re-parenting, so the restore goes back
        /// to the game's hierarchy rather than the rig.
        /// </summary>
        public void EnableFreeCam()
        {
            if (IsActive)
                return;

            _isPreparingLevelTransition = false;

            if (!CanUseFreeCamNow())
                return;

            if (!FreeCamPolicy.CanToggleFreeCam())
                return;

            if (CameraAim.Instance == null)
                return;

            _cameraAimTransform = CameraAim.Instance.transform;
            CacheOriginalCameraParent();

            _rig.EnsureCreated();
            var rigTransform = _rig.Transform;
            if (rigTransform == null)
                return;

            // The rig copies the aim's world pose first, so SetParent with worldPositionStays
            // leaves the aim at zero local offset under the rig.
            rigTransform.position = _cameraAimTransform.position;
            rigTransform.rotation = _cameraAimTransform.rotation;

            _cameraAimTransform.SetParent(rigTransform, true);

            _controller.Enter(rigTransform.position, rigTransform.rotation);
            _state = FreeCamState.Active;

            AdvancedFreeCam.Logger.LogInfo("FreeCam Enabled");
        }

        public void DisableFreeCam()
        {
            if (!IsActive)
                return;

            // Photo mode is turned off before cleanup, which restores render settings and UI while
            // the camera is still in place.
            FreeCamPhotoMode.Disable();

            if (SemiFunc.IsMultiplayer())
                FreeCamGhostNetwork.SendState(false, Vector3.zero, Quaternion.identity);

            CleanupInternal(resetAimDisable: true);

            AdvancedFreeCam.Logger.LogInfo("FreeCam Disabled");
        }

        /// <summary>
        /// Unlike DisableFreeCam, this runs even when inactive, to tear down a leftover rig or aim
        /// reference. shouldLog is captured before CleanupInternal clears those fields.
        /// </summary>
        public void ForceCleanup(string reason = "")
        {
            bool shouldLog = IsActive || _rig.IsValid || _cameraAimTransform != null;

            if (SemiFunc.IsMultiplayer() && IsActive)
                FreeCamGhostNetwork.SendState(false, Vector3.zero, Quaternion.identity);

            CleanupInternal(resetAimDisable: true);

            if (shouldLog)
                LogCleanupReasonOnce("FreeCam cleanup", reason);
        }

        /// <summary>
        /// Only drops state: the aim transform is not re-parented and the rig is not destroyed.
        /// Photo mode resets with isChangeLevel, so saved values are forgotten rather than written
        /// back. The rig lives on until the next valid Tick calls
        /// FinalizePreparedTransitionCleanup.
        /// </summary>
        public void PrepareForLevelTransition(string reason = "")
        {
            bool shouldLog = IsActive || _rig.IsValid || _cameraAimTransform != null || FreeCamPhotoMode.IsEnabled;
            _isPreparingLevelTransition = true;

            if (SemiFunc.IsMultiplayer() && IsActive)
                FreeCamGhostNetwork.SendState(false, Vector3.zero, Quaternion.identity);

            FreeCamPhotoMode.ForceReset(isChangeLevel: true);
            _controller.Exit();
            _state = FreeCamState.Disabled;

            if (shouldLog)
                LogCleanupReasonOnce("FreeCam prepare level transition", reason);
        }

        /// <summary>
        /// Suppresses repeats of the same reason within 0.5 s of unscaled time. For example,
        /// "Invalid game state" at 10.0 logs, at 10.3 is skipped and at 10.6 logs again. A
        /// different reason logs at once, and an empty or whitespace reason never logs.
        /// </summary>
        private void LogCleanupReasonOnce(string prefix, string reason)
        {
            if (string.IsNullOrWhiteSpace(reason))
                return;

            if (_lastCleanupLogReason == reason && Time.unscaledTime - _lastCleanupLogTime < 0.5f)
                return;

            _lastCleanupLogReason = reason;
            _lastCleanupLogTime = Time.unscaledTime;
            AdvancedFreeCam.Logger.LogWarning($"{prefix}: {reason}");
        }

        /// <summary>
        /// Returns true when free cam may run now, first finishing any prepared transition. When it
        /// may not run, a pending transition returns false without touching the rig. Otherwise any
        /// remaining rig, aim reference or active state is force-cleaned.
        /// </summary>
        private bool ValidateGameState()
        {
            if (CanUseFreeCamNow())
            {
                if (_isPreparingLevelTransition)
                {
                    _isPreparingLevelTransition = false;
                    FinalizePreparedTransitionCleanup();
                }
                return true;
            }

            if (_isPreparingLevelTransition)
                return false;

            if (IsActive || _rig.IsValid || _cameraAimTransform != null)
                ForceCleanup("Invalid game state");

            return false;
        }

        /// <summary>
        /// With Alt held in photo mode the wheel belongs to night vision, so speed is left alone.
        /// Example: speed 5, scroll +1, step 2 gives 7; scroll -3 gives -1, clamped up to a min of
        /// 1.
        /// </summary>
        private void HandleSpeedWheelInput()
        {
            if (!IsActive)
                return;

            bool photoModeAdjust = (Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt));
            if (photoModeAdjust && FreeCamPhotoMode.IsEnabled)
                return;

            EnsureMoveSpeedInitialized();

            float scroll = Input.mouseScrollDelta.y;
            if (Mathf.Abs(scroll) <= 0.001f)
                return;

            float step = FreeCamLocalConfig.GetFreeCamMouseWheelSpeedStep();
            float min = FreeCamLocalConfig.GetFreeCamMinMoveSpeed();
            float max = FreeCamLocalConfig.GetFreeCamMaxMoveSpeed();

            _currentMoveSpeed = Mathf.Clamp(_currentMoveSpeed + (scroll * step), min, max);

            AdvancedFreeCam.Logger.LogInfo($"FreeCam speed: {_currentMoveSpeed:0.0}");
        }

        private void EnsureMoveSpeedInitialized()
        {
            if (_currentMoveSpeed > 0f)
                return;

            _currentMoveSpeed = FreeCamLocalConfig.GetFreeCamBaseMoveSpeed();
        }

        /// <summary>
        /// Only drops references and destroys the rig; the aim's parent is not restored here.
        /// </summary>
        private void FinalizePreparedTransitionCleanup()
        {
            _rig.Destroy();
            _cameraAimTransform = null;
            _originalParent = null;
            _originalLocalPosition = Vector3.zero;
            _originalLocalRotation = Quaternion.identity;
        }

        /// <summary>
        /// Going from Active to locked exits the controller but leaves the rig where it is, so the
        /// view stays put while the player moves. Going back, the controller re-enters from the
        /// rig's current pose. Both ways reset the yaw so the next locked period starts from the
        /// player's current facing.
        /// </summary>
        private void TogglePlayerControlWhileCameraLocked()
        {
            if (_state == FreeCamState.Active)
            {
                _state = FreeCamState.CameraLockedPlayerControl;
                _controller.Exit();
                ResetLockedPlayerTurnRotation();

                AdvancedFreeCam.Logger.LogInfo("FreeCam camera locked. Player control restored.");
                return;
            }

            if (_state == FreeCamState.CameraLockedPlayerControl)
            {
                var rigTransform = _rig.Transform;
                if (rigTransform != null)
                    _controller.Enter(rigTransform.position, rigTransform.rotation);

                _state = FreeCamState.Active;
                ResetLockedPlayerTurnRotation();

                AdvancedFreeCam.Logger.LogInfo("FreeCam movement restored.");
            }
        }

        /// <summary>
        /// The free-cam toggle key consumes the frame's input. Policy is checked only when turning
        /// on, so turning off is always allowed.
        /// </summary>
        private void HandleInput()
        {
            if (Input.GetKeyDown(FreeCamLocalConfig.GetToggleFreeCamKey()))
            {
                if (!IsActive && !FreeCamPolicy.CanToggleFreeCam())
                {
                    AdvancedFreeCam.Logger.LogInfo("FreeCam denied by policy");
                }
                else
                {
                    ToggleFreeCam();
                }
                return;
            }

            if (!IsActive)
                return;

            HandleSpeedWheelInput();

            if (Input.GetKeyDown(FreeCamLocalConfig.GetTogglePhotoModeKey()))
                FreeCamPhotoMode.Toggle();

            if (!FreeCamPhotoMode.IsEnabled)
                return;

            // Alt plus wheel changes night vision in steps of 5 per wheel unit, kept within 0–100.
            // For example, 40 with +1 gives 45, and 98 with +1 gives 100.
            bool photoModeAdjust = (Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt));
            if (photoModeAdjust)
            {
                float wheel = Input.mouseScrollDelta.y;
                if (Mathf.Abs(wheel) > 0.001f)
                {
                    float current = FreeCamLocalConfig.GetPhotoModeNightVision();
                    float adjusted = Mathf.Clamp(current + (wheel * 5f), 0f, 100f);
                    AdvancedFreeCam.Instance.SetPhotoModeNightVision(adjusted);
                    FreeCamPhotoMode.ApplyNightVisionOnly();
                    AdvancedFreeCam.Logger.LogInfo($"PhotoMode NightVision: {adjusted:0}");
                }
            }
        }

        /// <summary>
        /// The aim-disable override is renewed every active frame and reset only in
        /// RestoreCameraAimSafe. Losing the rig, the aim transform or CameraAim forces a full
        /// cleanup.
        /// </summary>
        private void TickActive(float deltaTime)
        {
            CameraAim.Instance?.OverridePlayerAimDisable(true);

            var rigTransform = _rig.Transform;
            if (rigTransform == null || _cameraAimTransform == null || CameraAim.Instance == null)
            {
                ForceCleanup("Lost references while active");
                return;
            }

            FreeCamLocalBodyMeshController.Tick();

            // In locked mode the player keeps input: the aim stays pinned to the frozen rig, and
            // only yaw is overridden.
            if (IsCameraLockedPlayerControl)
            {
                ApplyRigToCameraAim();
                TickLockedPlayerYaw();

                if (SemiFunc.IsMultiplayer())
                    FreeCamGhostNetwork.SendState(true, rigTransform.position, rigTransform.rotation);

                return;
            }

            // Renewed with a short 0.1 duration on each moving frame, not set once.
            PlayerController.instance?.InputDisable(0.1f);

            EnsureMoveSpeedInitialized();
            float desiredSpeed = _currentMoveSpeed;

            // The multiplier applies to this frame only. For example, speed 4 with multiplier 3
            // moves at 12 while the stored speed stays 4.
            if (Input.GetKey(FreeCamLocalConfig.GetFastMoveKey()))
                desiredSpeed *= FreeCamLocalConfig.GetFreeCamFastMoveMultiplier();

            _controller.Tick(deltaTime, rigTransform, desiredSpeed);
            ApplyRigToCameraAim();

            if (SemiFunc.IsMultiplayer())
                FreeCamGhostNetwork.SendState(true, rigTransform.position, rigTransform.rotation);
        }

        /// <summary>
        /// Runs only when SemiFunc.NoTextInputsActive returns true. Each frame's mouse X times
        /// sensitivity is added as a world-Y rotation: 0.5 × 2 turns 1°. The accumulated rotation
        /// is pushed to the player through OverrideTurnRotation every frame.
        /// </summary>
        private void TickLockedPlayerYaw()
        {
            var player = PlayerController.instance;
            if (player == null)
                return;

            if (!SemiFunc.NoTextInputsActive())
                return;

            if (!_lockedPlayerTurnRotationInitialized)
            {
                _lockedPlayerTurnRotation = player.transform.rotation;
                _lockedPlayerTurnRotationInitialized = true;
            }

            float mouseX = Input.GetAxisRaw("Mouse X");

            if (Mathf.Abs(mouseX) > 0.001f)
            {
                float yaw = mouseX * FreeCamLocalConfig.GetLockedPlayerTurnSensitivity();
                _lockedPlayerTurnRotation = Quaternion.Euler(0f, yaw, 0f) * _lockedPlayerTurnRotation;
            }

            player.OverrideTurnRotation(_lockedPlayerTurnRotation, 0.2f);
        }

        private void CacheOriginalCameraParent()
        {
            if (_cameraAimTransform == null)
                return;

            _originalParent = _cameraAimTransform.parent;
            _originalLocalPosition = _cameraAimTransform.localPosition;
            _originalLocalRotation = _cameraAimTransform.localRotation;
        }

        /// <summary>
        /// Photo mode is reset before the camera is restored. The aim is re-parented before the rig
        /// is destroyed, because destroying a GameObject also destroys its children, which would
        /// include the aim.
        /// </summary>
        private void CleanupInternal(bool resetAimDisable)
        {
            FreeCamPhotoMode.ForceReset(false);

            RestoreCameraAimSafe(resetAimDisable);
            _rig.Destroy();
            _controller.Exit();

            _cameraAimTransform = null;
            _originalParent = null;
            _originalLocalPosition = Vector3.zero;
            _originalLocalRotation = Quaternion.identity;

            _state = FreeCamState.Disabled;
        }

        /// <summary>
        /// Free cam needs a run manager that is not restarting, a level, shop, arena or recording
        /// scene, and live PlayerController, PlayerAvatar and CameraAim instances.
        /// </summary>
        private bool CanUseFreeCamNow()
        {
            if (RunManager.instance == null)
                return false;

            if (RunManager.instance.restarting)
                return false;

            bool validScene =
                SemiFunc.RunIsLevel() ||
                SemiFunc.RunIsShop() ||
                SemiFunc.RunIsArena() ||
                SemiFunc.RunIsRecording();

            if (!validScene)
                return false;

            if (PlayerController.instance == null)
                return false;

            if (PlayerAvatar.instance == null)
                return false;

            if (CameraAim.Instance == null)
                return false;

            return true;
        }

        /// <summary>
        /// When the original parent no longer exists (Unity null), the aim is unparented at its
        /// current world pose. Exceptions are logged, not rethrown, so CleanupInternal goes on to
        /// destroy the rig.
        /// </summary>
        private void RestoreCameraAimSafe(bool resetAimDisable)
        {
            if (_cameraAimTransform == null)
                return;

            try
            {
                if (_originalParent != null)
                {
                    _cameraAimTransform.SetParent(_originalParent, true);
                    _cameraAimTransform.localPosition = _originalLocalPosition;
                    _cameraAimTransform.localRotation = _originalLocalRotation;
                }
                else
                {
                    _cameraAimTransform.SetParent(null, true);
                }

                if (resetAimDisable && CameraAim.Instance != null)
                    CameraAim.Instance.OverridePlayerAimDisableReset();
            }
            catch (System.Exception exc)
            {
                AdvancedFreeCam.Logger.LogWarning($"RestoreCameraAimSafe failed: {exc}");
            }
        }

        /// <summary>
        /// Zeroing the local pose every frame keeps the aim exactly on the rig, overriding any
        /// local offset set elsewhere.
        /// </summary>
        private void ApplyRigToCameraAim()
        {
            if (_cameraAimTransform == null)
                return;

            _cameraAimTransform.localPosition = Vector3.zero;
            _cameraAimTransform.localRotation = Quaternion.identity;
        }
    }
}
