/*
 * Plugin entry point that binds host, control and client settings, applies the Harmony patches and
 * drives the FreeCam and ghost managers every frame. Each Update first brings network state up to
 * date. It registers or unregisters ghost networking, publishes the local handshake properties
 * once per room, and works out which free-cam permissions are in force. Only after that does it
 * tick the managers, so they act on this frame's config. In single-player and on the master
 * client, the locally bound host entries are copied into the shared FreeCamConfig. Other clients
 * take their values from the room through FreeCamRoomConfigSync. LateUpdate runs the photo-mode
 * tick after all of that Update work.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using AdvancedFreeCam.Config;
using AdvancedFreeCam.Core;
using AdvancedFreeCam.Ghost;
using AdvancedFreeCam.Network;
using UnityEngine;
using Photon.Pun;

namespace AdvancedFreeCam;

[BepInPlugin("Brimenix.AdvancedFreeCam", "AdvancedFreeCam", "3.2.0")]
public class AdvancedFreeCam : BaseUnityPlugin
{
    /// <summary>
    /// Created in Awake and ticked every Update; the null-conditional calls in Update allow for it
    /// being unset before Awake runs.
    /// </summary>
    private FreeCamManager? _freeCamManager;
    private FreeCamGhostManager? _ghostManager;
    /// <summary>
    /// True once handshake properties have been set for the current room. It is cleared whenever
    /// the game leaves multiplayer or the room, so a later join sets them again.
    /// </summary>
    private bool _handshakeApplied = false;
    /// <summary>
    /// Tracks whether FreeCamGhostNetwork is registered, so Register and Unregister are called only
    /// when the required state changes rather than every frame.
    /// </summary>
    private bool _ghostNetworkRegistered = false;

    /// <summary>
    /// Host-section entries, read only by ApplyHostConfigToRuntime, which falls back to the same
    /// defaults used at binding if an entry is still null.
    /// </summary>
    private ConfigEntry<bool>? _allowHostAliveFreeCam;
    private ConfigEntry<bool>? _allowClientAliveFreeCam;
    private ConfigEntry<bool>? _allowClientDeadFreeCam;
    private ConfigEntry<bool>? _allowHostForceDisable;
    private ConfigEntry<bool>? _ghostVisibleToAlivePlayers;
    private ConfigEntry<bool>? _ghostVisibleToSpectators;
    private ConfigEntry<bool>? _ghostVisibleToFreeCamPlayers;

    /// <summary>
    /// Assigned in Awake; the static Logger reads through it, so it must not be used before Awake
    /// has run.
    /// </summary>
    internal static AdvancedFreeCam Instance { get; private set; } = null!;
    /// <summary>
    /// Static shortcut to this plugin's BepInEx log source, hiding the inherited instance Logger so
    /// static classes can log.
    /// </summary>
    internal new static ManualLogSource Logger => Instance._logger;
    private ManualLogSource _logger => base.Logger;
    internal Harmony? Harmony { get; set; }

    /// <summary>
    /// True when the permissions in FreeCamConfig are known to be in force. It is true in
    /// single-player and on the master client, false outside a room, and otherwise follows the
    /// latest room read. SyncRoomConfig recomputes it every Update.
    /// </summary>
    internal bool HasAuthoritativeRoomConfig
    {
        get;
        private set;
    }

    private void Awake()
    {
        Instance = this;

        this.transform.parent = null;
        this.gameObject.hideFlags = HideFlags.HideAndDontSave;

        // Binding must come before ApplyHostConfigToRuntime so the copy reads the bound entries
        // instead of its fallback defaults.
        BindConfig();
        ApplyHostConfigToRuntime();

        _freeCamManager = new FreeCamManager();
        _ghostManager = new FreeCamGhostManager();

        Patch();

        Logger.LogInfo($"{Info.Metadata.GUID} v{Info.Metadata.Version} has loaded!");
    }

    internal void Patch()
    {
        // An existing Harmony instance is reused, so calling Patch again keeps the same id;
        // PatchAll applies every HarmonyPatch class in this assembly.
        Harmony ??= new Harmony(Info.Metadata.GUID);
        Harmony.PatchAll();
    }

    private void Update()
    {
        // Network registration and the handshake run before SyncRoomConfig, and all three run
        // before the manager ticks, so the managers see this frame's room state and permissions.
        TryRegisterGhostNetwork();
        TryApplyHandshake();
        SyncRoomConfig();

        _freeCamManager?.Tick(Time.deltaTime);
        _ghostManager?.Tick();
    }

    private void LateUpdate()
    {
        // Runs in LateUpdate, after every Update of the frame, including the manager ticks above.
        FreeCamPhotoMode.LateTick();
    }

    private void BindConfig()
    {
        BindHostConfig();
        BindControlsConfig();
        BindClientConfig();
    }

    private void BindHostConfig()
    {
        // Config.Bind creates the entry in the plugin's config file or reads it from there; once
        // the file holds a value, that value is used instead of the default.
        _allowHostAliveFreeCam = Config.Bind(
            "Host",
            "AllowHostAliveFreeCam",
            true,
            "Allow the host to enable FreeCam while alive."
        );

        _allowClientAliveFreeCam = Config.Bind(
            "Host",
            "AllowClientAliveFreeCam",
            false,
            "Allow clients to enable FreeCam while alive."
        );

        _allowClientDeadFreeCam = Config.Bind(
            "Host",
            "AllowClientDeadFreeCam",
            true,
            "Allow clients to enable FreeCam while dead / spectating."
        );

        _allowHostForceDisable = Config.Bind(
            "Host",
            "AllowHostForceDisable",
            true,
            "Allow the host to force-disable FreeCam."
        );

        _ghostVisibleToAlivePlayers = Config.Bind(
            "Host",
            "GhostVisibleToAlivePlayers",
            false,
            "Show FreeCam ghost to alive players."
        );

        _ghostVisibleToSpectators = Config.Bind(
            "Host",
            "GhostVisibleToSpectators",
            true,
            "Show FreeCam ghost to spectators / dead players."
        );

        _ghostVisibleToFreeCamPlayers = Config.Bind(
            "Host",
            "GhostVisibleToFreeCamPlayers",
            true,
            "Show FreeCam ghost to other FreeCam players."
        );
    }

    private void BindControlsConfig()
    {
        // Unlike the host entries, these go straight onto the static FreeCamLocalSettings and are
        // not among the values ApplyHostConfigToRuntime copies.
        FreeCamLocalSettings.ToggleFreeCamKey = Config.Bind(
            "Controls",
            "ToggleFreeCamKey",
            KeyCode.F8,
            "Toggle FreeCam on / off."
        );

        FreeCamLocalSettings.TogglePhotoModeKey = Config.Bind(
            "Controls",
            "TogglePhotoModeKey",
            KeyCode.Z,
            "Toggle PhotoMode while FreeCam is active."
        );

        // The KeyCode.None default leaves the player-control toggle unbound until the user chooses
        // a key.
        FreeCamLocalSettings.TogglePlayerControlKey = Config.Bind(
            "Controls",
            "TogglePlayerControlKey",
            KeyCode.None,
            "Toggle player control while FreeCam camera stays locked in place."
        );

        // AcceptableValueRange makes BepInEx clamp the value into range; for example, a
        // sensitivity of 9 in the file is read as 5.
        FreeCamLocalSettings.FreeCamLookSensitivity = Config.Bind(
            "Controls",
            "FreeCamLookSensitivity",
            1.5f,
            new ConfigDescription(
                "Mouse look sensitivity while using FreeCam.",
                new AcceptableValueRange<float>(0.1f, 5f)
            )
        );

        FreeCamLocalSettings.FreeCamMaxMouseDelta = Config.Bind(
            "Controls",
            "FreeCamMaxMouseDelta",
            8f,
            new ConfigDescription(
                "Maximum mouse input delta per frame while using FreeCam. Lower values reduce sudden camera swings.",
                new AcceptableValueRange<float>(1f, 12f)
            )
        );

        FreeCamLocalSettings.FastMoveKey = Config.Bind(
            "Controls",
            "FastMoveKey",
            KeyCode.LeftShift,
            "Hold to move faster while using FreeCam."
        );

        FreeCamLocalSettings.MoveUpKey = Config.Bind(
            "Controls",
            "MoveUpKey",
            KeyCode.Space,
            "Move FreeCam upward."
        );

        FreeCamLocalSettings.MoveDownKey = Config.Bind(
            "Controls",
            "MoveDownKey",
            KeyCode.LeftControl,
            "Move FreeCam downward."
        );

        FreeCamLocalSettings.FreeCamBaseMoveSpeed = Config.Bind(
            "Controls",
            "FreeCamBaseMoveSpeed",
            8f,
            new ConfigDescription(
                "Default FreeCam movement speed.",
                new AcceptableValueRange<float>(0.1f, 200f)
            )
        );

        FreeCamLocalSettings.FreeCamFastMoveMultiplier = Config.Bind(
            "Controls",
            "FreeCamFastMoveMultiplier",
            3f,
            new ConfigDescription(
                "Movement speed multiplier while holding FastMoveKey.",
                new AcceptableValueRange<float>(1f, 20f)
            )
        );

        FreeCamLocalSettings.FreeCamMinMoveSpeed = Config.Bind(
            "Controls",
            "FreeCamMinMoveSpeed",
            1f,
            new ConfigDescription(
                "Minimum FreeCam movement speed when adjusted by mouse wheel.",
                new AcceptableValueRange<float>(0.1f, 200f)
            )
        );

        FreeCamLocalSettings.FreeCamMaxMoveSpeed = Config.Bind(
            "Controls",
            "FreeCamMaxMoveSpeed",
            50f,
            new ConfigDescription(
                "Maximum FreeCam movement speed when adjusted by mouse wheel.",
                new AcceptableValueRange<float>(0.1f, 200f)
            )
        );

        FreeCamLocalSettings.FreeCamMouseWheelSpeedStep = Config.Bind(
            "Controls",
            "FreeCamMouseWheelSpeedStep",
            1f,
            new ConfigDescription(
                "FreeCam speed change amount per mouse wheel step.",
                new AcceptableValueRange<float>(0.1f, 50f)
            )
        );
    }

    private void BindClientConfig()
    {
        // This entry has no acceptable range, so any float in the file is used as it stands.
        FreeCamLocalSettings.LockedPlayerTurnSensitivity = Config.Bind(
            "Camera Locked Player Control",
            "LockedPlayerTurnSensitivity",
            3f,
            "Mouse X turn sensitivity while FreeCam camera is locked and player control is restored."
        );
        // Stored as a 0–100 percentage; SetPhotoModeNightVision clamps to this same range before
        // writing.
        FreeCamLocalSettings.PhotoModeNightVision = Config.Bind(
            "Client",
            "PhotoModeNightVision",
            25f,
            new ConfigDescription(
                "Ambient-light based night vision strength while PhotoMode is enabled. 0 = off, 100 = max.",
                new AcceptableValueRange<float>(0f, 100f)
            )
        );
    }

    /// <summary>
    /// Copies the host entries into the shared FreeCamConfig singleton. The ?? fallbacks repeat the
    /// bound defaults, so a call made before BindHostConfig yields the same values as a fresh
    /// config file.
    /// </summary>
    private void ApplyHostConfigToRuntime()
    {
        FreeCamConfig config = FreeCamConfig.Instance;
        config.AllowHostAliveFreeCam = _allowHostAliveFreeCam?.Value ?? true;
        config.AllowClientAliveFreeCam = _allowClientAliveFreeCam?.Value ?? false;
        config.AllowClientDeadFreeCam = _allowClientDeadFreeCam?.Value ?? true;
        config.AllowHostForceDisable = _allowHostForceDisable?.Value ?? true;
        config.GhostVisibleToAlivePlayers = _ghostVisibleToAlivePlayers?.Value ?? false;
        config.GhostVisibleToSpectators = _ghostVisibleToSpectators?.Value ?? true;
        config.GhostVisibleToFreeCamPlayers = _ghostVisibleToFreeCamPlayers?.Value ?? true;
    }

    /// <summary>
    /// Runs every frame and decides where this machine's free-cam rules come from: local entries in
    /// single-player, nothing while outside a room, local entries pushed to the room on the master
    /// client, and the room's values on other clients.
    /// </summary>
    private void SyncRoomConfig()
    {
        if (!SemiFunc.IsMultiplayer())
        {
            HasAuthoritativeRoomConfig = true;
            ApplyHostConfigToRuntime();
            return;
        }

        if (!PhotonNetwork.InRoom)
        {
            // FreeCamConfig is left untouched here, so it keeps the values last applied until a
            // room is joined.
            HasAuthoritativeRoomConfig = false;
            return;
        }

        if (PhotonNetwork.IsMasterClient)
        {
            ApplyHostConfigToRuntime();
            // The master client re-applies and pushes on every frame, so changes to its config
            // entries reach the room without rejoining.
            FreeCamRoomConfigSync.PushHostConfigToRoom();
            HasAuthoritativeRoomConfig = true;
            return;
        }

        // The flag takes the result of each attempt, so it drops back to false on any frame where
        // the room read does not succeed.
        HasAuthoritativeRoomConfig =
            FreeCamRoomConfigSync.TryApplyRoomConfigToRuntime();
    }

    /// <summary>
    /// Registers ghost networking while in a multiplayer Photon room with a networking client, and
    /// unregisters when any of those stops holding. Comparing against _ghostNetworkRegistered means
    /// joining calls Register once and leaving calls Unregister once.
    /// </summary>
    private void TryRegisterGhostNetwork()
    {
        bool shouldRegister =
            SemiFunc.IsMultiplayer() &&
            PhotonNetwork.InRoom &&
            PhotonNetwork.NetworkingClient != null;

        if (shouldRegister == _ghostNetworkRegistered)
            return;

        if (shouldRegister)
        {
            FreeCamGhostNetwork.Register();
            _ghostNetworkRegistered = true;
        }
        else
        {
            FreeCamGhostNetwork.Unregister();
            _ghostNetworkRegistered = false;
        }
    }

    private void TryApplyHandshake()
    {
        if (!SemiFunc.IsMultiplayer())
        {
            _handshakeApplied = false;
            return;
        }

        if (!PhotonNetwork.InRoom)
        {
            _handshakeApplied = false;
            return;
        }

        // Returning here leaves _handshakeApplied false, so the handshake is retried on the next
        // frame once LocalPlayer exists.
        if (PhotonNetwork.LocalPlayer == null)
            return;

        if (_handshakeApplied)
            return;

        FreeCamPlayerHandshake.ApplyLocalProperties();
        _handshakeApplied = true;
    }

    /// <summary>
    /// Clamps to 0–100 before storing, so 140 becomes 100 and -5 becomes 0. Does nothing if the
    /// control entries have not been bound yet.
    /// </summary>
    internal void SetPhotoModeNightVision(float value)
    {
        float clampedValue = Mathf.Clamp(value, 0f, 100f);

        if (FreeCamLocalSettings.PhotoModeNightVision != null)
            FreeCamLocalSettings.PhotoModeNightVision.Value = clampedValue;
    }
}
