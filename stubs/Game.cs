// Stand-in for the game's own classes that the plug-in reaches (global namespace). Fields and
// methods are those the plug-in and the host example use. Each method that a patch targets does
// one small observable thing that the patch is there to stop. The HUD elements that SemiFunc's
// UIHide... calls stand for are not part of the stand-in, so those calls change nothing.
using System.Collections.Generic;
using Photon.Pun;
using TMPro;
using UnityEngine;

public static class GameManager
{
    /// <summary>0 offline, 1 multiplayer.</summary>
    public static int gameMode;

    public static bool Multiplayer() => gameMode == 1;
}

public static class SemiFunc
{
    public static bool IsMultiplayer() => GameManager.Multiplayer();

    public static bool RunIsLevel() => RunIs("Level");
    public static bool RunIsShop() => RunIs("Shop");
    public static bool RunIsArena() => RunIs("Arena");
    public static bool RunIsRecording() => RunIs("Recording");

    private static bool RunIs(string level) => RunManager.instance != null && RunManager.instance.levelCurrent == level;

    /// <summary>The stand-in has no text fields, so none is ever being typed in.</summary>
    public static bool NoTextInputsActive() => true;

    /// <summary>Called by the game once a level has been generated.</summary>
    public static void OnLevelGenDone() => RunManager.instance.levelsGenerated++;

    public static void UIShowSpectate()
    {
        SpectateHeadUI.instance?.Show();
        SpectateNameUI.instance?.Show();
    }

    public static void UIHideHealth() { }
    public static void UIHideOvercharge() { }
    public static void UIHideEnergy() { }
    public static void UIHideInventory() { }
    public static void UIHideHaul() { }
    public static void UIHideGoal() { }
    public static void UIHideCurrency() { }
    public static void UIHideAim() { }
    public static void UIHideTumble() { }
    public static void UIHideWorldSpace() { }
    public static void UIHideValuableDiscover() { }
    public static void UIHideShopCost() { }
}

public class RunManager : MonoBehaviour
{
    public static RunManager instance;

    /// <summary>"Level", "Shop", "Arena", "Recording", or a menu such as "Lobby Menu".</summary>
    public string levelCurrent = "Level";
    public bool restarting;
    public int levelsGenerated;

    private void Awake() => instance = this;

    /// <summary>Starts loading the next level; the host loads it.</summary>
    public void ChangeLevel() => restarting = true;

    /// <summary>Starts loading this level again; the host loads it.</summary>
    public void RestartScene() => restarting = true;
}

public class GameDirector : MonoBehaviour
{
    public static GameDirector instance;

    public Camera MainCamera;
    public List<PlayerAvatar> PlayerList = new List<PlayerAvatar>();
    public CameraShake CameraShake;
    public CameraShake CameraImpact;

    private void Awake() => instance = this;
}

public class PlayerController : MonoBehaviour
{
    public static PlayerController instance;

    public PlayerAvatar playerAvatarScript;
    public float inputDisableTimer;
    private Quaternion _overrideTurnRotation;
    private float _overrideTurnTimer;

    private void Awake() => instance = this;

    public void InputDisable(float time) => inputDisableTimer = Mathf.Max(inputDisableTimer, time);

    /// <summary>Turns the player to the given rotation for the given time.</summary>
    public void OverrideTurnRotation(Quaternion rotation, float time)
    {
        _overrideTurnRotation = rotation;
        _overrideTurnTimer = time;
    }

    private void Update()
    {
        if (_overrideTurnTimer > 0f)
            transform.rotation = _overrideTurnRotation;

        _overrideTurnTimer -= Time.deltaTime;
        inputDisableTimer = Mathf.Max(0f, inputDisableTimer - Time.deltaTime);
    }
}

public class PlayerAvatar : MonoBehaviour
{
    /// <summary>The local player's avatar.</summary>
    public static PlayerAvatar instance;

    public bool isLocal;
    public bool isDisabled;
    public string playerName = "";
    public PlayerAvatarVisuals playerAvatarVisuals;
    public bool voiceChatFetched;
    public PlayerVoiceChat voiceChat;

    /// <summary>The player is alive again; the local player's spectate camera goes.</summary>
    public void ReviveRPC()
    {
        isDisabled = false;
        if (isLocal && SpectateCamera.instance != null)
            Destroy(SpectateCamera.instance.gameObject);
    }

    /// <summary>The player dies; for the local player the game starts a spectate camera.</summary>
    public void PlayerDeathRPC()
    {
        isDisabled = true;
        if (isLocal)
            new GameObject("Spectate Camera").AddComponent<SpectateCamera>();
    }
}

public class PlayerAvatarVisuals : MonoBehaviour
{
    public PlayerAvatar playerAvatar;
    public GameObject meshParent;
    public float showSelfTimer;

    public void ShowSelfOverride(float time) => showSelfTimer = time;

    /// <summary>The local player's own body is shown only while ShowSelfOverride holds.</summary>
    private void Update()
    {
        if (playerAvatar != null && playerAvatar.isLocal && meshParent != null)
            meshParent.SetActive(showSelfTimer > 0f);

        showSelfTimer -= Time.deltaTime;
    }
}

public class PlayerAvatarTalkAnimation : MonoBehaviour
{
    public GameObject objectToRotate;
    public float rotationMaxAngle = 45f;
}

public class PlayerVoiceChat : MonoBehaviour
{
    public float clipLoudness;
    public float overrideNoTalkAnimationTimer;
}

public class CameraAim : MonoBehaviour
{
    public static CameraAim Instance;

    public bool overridePlayerAimDisable;

    private void Awake() => Instance = this;

    public void OverridePlayerAimDisable(bool disable) => overridePlayerAimDisable = disable;

    public void OverridePlayerAimDisableReset() => overridePlayerAimDisable = false;
}

/// <summary>Shake raises Strength; Update offsets the transform by it while it wears off.</summary>
public class CameraShake : MonoBehaviour
{
    public float Strength;
    public float StrengthLossDelay;
    public bool InstantShake;

    public void Shake(float strength, float time)
    {
        Strength += strength;
        StrengthLossDelay = Mathf.Max(StrengthLossDelay, time);
    }

    /// <summary>Full strength within distanceMin of the position, none past distanceMax.</summary>
    public void ShakeDistance(float strength, float distanceMin, float distanceMax, Vector3 position, float time)
    {
        float distance = Vector3.Distance(transform.position, position);
        Strength += strength * (1f - Mathf.Clamp01((distance - distanceMin) / (distanceMax - distanceMin)));
        StrengthLossDelay = Mathf.Max(StrengthLossDelay, time);
    }

    /// <summary>One frame at the given strength.</summary>
    public void SetInstant(float strength)
    {
        Strength = Mathf.Max(Strength, strength);
        InstantShake = true;
    }

    private void Update()
    {
        transform.localPosition = new Vector3(0f, Strength * 0.1f, 0f);

        if (InstantShake)
        {
            InstantShake = false;
            Strength = 0f;
        }
        else if (StrengthLossDelay > 0f)
        {
            StrengthLossDelay -= Time.deltaTime;
        }
        else
        {
            Strength = Mathf.Max(0f, Strength - 10f * Time.deltaTime);
        }
    }
}

/// <summary>A steady head bob.</summary>
public class CameraBob : MonoBehaviour
{
    public Vector3 positionResult;
    public Quaternion rotationResult = Quaternion.identity;

    private void Update()
    {
        float phase = Mathf.Sin(Time.time * 10f);
        positionResult = new Vector3(0f, 0.05f * phase, 0f);
        rotationResult = Quaternion.Euler(0f, 0f, phase);
        transform.localPosition = positionResult;
        transform.localRotation = rotationResult;
    }
}

/// <summary>Jump lifts and Land dips the camera for a quarter of a second.</summary>
public class CameraJump : MonoBehaviour
{
    public bool jumpActive;
    private bool landActive;
    private float jumpLerp;
    private float landLerp;

    public void Jump()
    {
        jumpActive = true;
        jumpLerp = 0f;
    }

    public void Land()
    {
        landActive = true;
        landLerp = 0f;
    }

    private void Update()
    {
        float offset = 0f;
        if (jumpActive)
        {
            offset += 0.1f;
            jumpLerp += 4f * Time.deltaTime;
            jumpActive = jumpLerp < 1f;
        }

        if (landActive)
        {
            offset -= 0.1f;
            landLerp += 4f * Time.deltaTime;
            landActive = landLerp < 1f;
        }

        transform.localPosition = new Vector3(0f, offset, 0f);
    }
}

/// <summary>Sets every camera's field of view: the override while it lasts, else the default.</summary>
public class CameraZoom : MonoBehaviour
{
    public float playerZoomDefault = 70f;
    public float zoomFinal;
    public List<Camera> cams = new List<Camera>();
    private float _overrideZoom;
    private float _overrideTimer;

    public void OverrideZoomSet(float zoom, float time)
    {
        _overrideZoom = zoom;
        _overrideTimer = time;
    }

    private void Update()
    {
        zoomFinal = _overrideTimer > 0f ? _overrideZoom : playerZoomDefault;
        _overrideTimer -= Time.deltaTime;
        foreach (Camera cam in cams)
            cam.fieldOfView = zoomFinal;
    }
}

/// <summary>While tumbling, the camera drops and rolls.</summary>
public class CameraPosition : MonoBehaviour
{
    private float _tumbleTimer;

    public void TumbleSet() => _tumbleTimer = 1f;

    private void Update()
    {
        bool tumbling = _tumbleTimer > 0f;
        transform.localPosition = tumbling ? new Vector3(0f, -0.5f, 0f) : Vector3.zero;
        transform.localRotation = tumbling ? Quaternion.Euler(0f, 0f, 30f) : Quaternion.identity;
        _tumbleTimer -= Time.deltaTime;
    }
}

/// <summary>Rolls the camera toward the side the player strafes to.</summary>
public class CameraTilt : MonoBehaviour
{
    public float tiltXresult;
    public float tiltZresult;

    private void Update()
    {
        float strafe = (Input.GetKey(KeyCode.A) ? 1f : 0f) - (Input.GetKey(KeyCode.D) ? 1f : 0f);
        tiltZresult = Mathf.Lerp(tiltZresult, strafe * 5f, 10f * Time.deltaTime);
        transform.localRotation = Quaternion.Euler(tiltXresult, 0f, tiltZresult);
    }
}

public class PostProcessing : MonoBehaviour
{
    public static PostProcessing Instance;

    public float vignetteIntensity;

    private void Awake() => Instance = this;

    public void VignetteOverride(float intensity, float time) => vignetteIntensity = intensity;
}

public class CameraGlitch : MonoBehaviour
{
    public static CameraGlitch Instance;

    public int shortGlitches;

    private void Awake() => Instance = this;

    public void PlayShort() => shortGlitches++;
}

public class CameraNoise : MonoBehaviour
{
    public static CameraNoise Instance;

    public float overrideStrength;

    private void Awake() => Instance = this;

    public void Override(float strength, float time) => overrideStrength = strength;
}

/// <summary>
/// The local player's camera after death: two seconds of the death view (the camera pulled back
/// and tilted, fog on, glitch, shake and noise), then spectating with the spectate UI shown.
/// </summary>
public class SpectateCamera : MonoBehaviour
{
    public enum State
    {
        Death,
        Normal
    }

    public static SpectateCamera instance;

    public State currentState;
    public PlayerAvatar player;
    private float _deathTimer;

    public void Awake()
    {
        instance = this;
        currentState = State.Death;
        _deathTimer = 2f;
    }

    public bool CheckState(State state) => currentState == state;

    /// <summary>Moves on to the next player of the list.</summary>
    public void PlayerSwitch(bool next = true)
    {
        List<PlayerAvatar> players = GameDirector.instance.PlayerList;
        int index = players.IndexOf(player) + (next ? 1 : players.Count - 1);
        player = players[index % players.Count];
    }

    public void StateDeath()
    {
        Camera cam = GameDirector.instance.MainCamera;
        cam.transform.localPosition = new Vector3(0f, 1f, -2f);
        cam.transform.localRotation = Quaternion.Euler(30f, 0f, 0f);
        cam.fieldOfView = 90f;
        cam.nearClipPlane = 0.01f;
        cam.farClipPlane = 30f;
        RenderSettings.fog = true;

        CameraGlitch.Instance.PlayShort();
        GameDirector.instance.CameraShake.Shake(2f, 0.5f);
        GameDirector.instance.CameraImpact.Shake(2f, 0.5f);
        CameraNoise.Instance.Override(1f, 0.5f);

        _deathTimer -= Time.deltaTime;
        if (_deathTimer <= 0f)
            currentState = State.Normal;
    }

    private void Update()
    {
        if (currentState == State.Death)
            StateDeath();
        else
            SemiFunc.UIShowSpectate();
    }
}

/// <summary>A UI element that Hide and Show switch off and on.</summary>
public class UIElement : MonoBehaviour
{
    public bool shown = true;
    protected float hideTime = float.NegativeInfinity;

    public void Hide()
    {
        shown = false;
        hideTime = Time.time;
    }

    public void Show() => shown = true;
}

/// <summary>A UI element that shows itself again once no Hide has come for a tenth of a second.</summary>
public class SelfShowingUIElement : UIElement
{
    private void Update()
    {
        if (Time.time - hideTime > 0.1f)
            Show();
    }
}

public class HUD : UIElement
{
    public static HUD instance;

    private void Awake() => instance = this;
}

public class MissionUI : SelfShowingUIElement
{
    public static MissionUI instance;

    private void Awake() => instance = this;
}

public class BatteryUI : SelfShowingUIElement
{
    public static BatteryUI instance;

    private void Awake() => instance = this;
}

public class SpectateHeadUI : UIElement
{
    public static SpectateHeadUI instance;

    private void Awake() => instance = this;
}

public class SpectateNameUI : UIElement
{
    public static SpectateNameUI instance;

    private void Awake() => instance = this;
}

/// <summary>The list of players to spectate, shown while the local player spectates.</summary>
public class MenuSpectateList : UIElement
{
    public List<GameObject> listObjects = new List<GameObject>();

    private void Update()
    {
        if (SpectateCamera.instance != null)
            Show();
    }
}

/// <summary>The lobby chat shows itself every frame.</summary>
public class LobbyChatUI : UIElement
{
    private void Update() => Show();
}

/// <summary>A player's head in the menu; Update records when it last ran.</summary>
public class MenuPlayerHead : MonoBehaviour
{
    public float lastUpdateTime = -1f;

    private void Update() => lastUpdateTime = Time.time;
}

/// <summary>A player's entry in the menu list; Update records when it last ran.</summary>
public class MenuPlayerListed : MonoBehaviour
{
    public float lastUpdateTime = -1f;

    private void Update() => lastUpdateTime = Time.time;
}

/// <summary>The flashlight is on unless hideFlashlight is set.</summary>
public class FlashlightController : MonoBehaviour
{
    public static FlashlightController Instance;

    public bool hideFlashlight;
    public bool active;
    public bool LightActive;
    public MeshRenderer mesh;
    public Light spotlight;
    public Behaviour halo;

    private void Awake() => Instance = this;

    private void Update()
    {
        bool on = !hideFlashlight;
        active = on;
        LightActive = on;
        mesh.enabled = on;
        spotlight.enabled = on;
        halo.enabled = on;
    }
}

public class WorldSpaceUIParent : MonoBehaviour
{
    public static WorldSpaceUIParent instance;

    public GameObject playerNamePrefab;

    private void Awake() => instance = this;
}

public class WorldSpaceUIPlayerName : MonoBehaviour
{
    public TextMeshPro text;
}
