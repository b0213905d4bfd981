/*
 * Builds the scene the plug-in works in, with the singletons, avatars, camera chain, UI and
 * flashlight it looks for, all under one Level root so that Game.LoadLevel removes them together.
 * Build wires the pieces up by setting fields and static instances directly. BuildAvatar makes
 * each player's body with its named meshes, lights, animator and talk animation. Add and Child
 * create every named child object. The fonts are static, so they are shared across level swaps,
 * while RenderSettings are global and are set again on each Build.
 */
using System.Collections.Generic;
using Photon.Pun;
using Photon.Realtime;
using TMPro;
using UnityEngine;

namespace Host
{
    /// <summary>
    /// The smallest level in which the plug-in's jobs can run, as the game's scene would hold it,
    /// all under one root object.
    /// </summary>
    public sealed class Level
    {
        /// <summary>Fonts are assets: they outlive levels. The game's font has Latin letters only.</summary>
        public static readonly TMP_FontAsset GameFont = new TMP_FontAsset("Game Font", Latin);
        /// <summary>
        /// WideFont holds the Latin set plus some Japanese characters; GameFont holds only the
        /// Latin set.
        /// </summary>
        public static readonly TMP_FontAsset WideFont = new TMP_FontAsset("Wide Font", Latin + "プレイヤー幽霊名前");

        /// <summary>
        /// Because Latin is const, its value is inlined, so the static initializers above can use
        /// it despite the textual order; a static readonly field would still be null when they run.
        /// </summary>
        private const string Latin = " abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789_-.";

        public GameObject Root;
        public PlayerAvatar Local;
        public PlayerAvatar? Remote;
        public Transform AimParent;
        public CameraAim Aim;
        public Camera MainCamera;
        public Camera TopCamera;
        public CameraJump Jump;
        public CameraZoom Zoom;
        public CameraPosition Position;
        public MenuSpectateList SpectateList;
        public LobbyChatUI Chat;

        public static Level Build(Player? localPlayer, Player? remotePlayer)
        {
            // A dark, foggy level, as the game's levels are.
            RenderSettings.fog = true;
            RenderSettings.ambientLight = new Color(0.1f, 0.1f, 0.1f);

            Level level = new Level();
            level.Root = new GameObject("Level");
            Add<RunManager>(level.Root, "Run Manager");
            // The director is created before the avatars because its PlayerList is filled right
            // after.
            GameDirector director = Add<GameDirector>(level.Root, "Game Director");

            level.Local = level.BuildAvatar("Local", localPlayer, new Vector3(0f, 0f, 0f));
            // The local avatar is always first in PlayerList. The remote avatar is added only when
            // a remote player exists, which means in a room.
            PlayerAvatar.instance = level.Local;
            director.PlayerList.Add(level.Local);
            if (remotePlayer != null)
            {
                // Placing the remote avatar away from the origin keeps its printed positions
                // distinct from the local one.
                level.Remote = level.BuildAvatar("Remote", remotePlayer, new Vector3(3f, 0f, 5f));
                director.PlayerList.Add(level.Remote);
            }

            PlayerController controller = Add<PlayerController>(level.Root, "Player Controller");
            controller.playerAvatarScript = level.Local;

            // The camera chain: each effect moves its own object, the cameras sit at the end.
            level.AimParent = Child(level.Root, "Camera Parent", new Vector3(0f, 1.5f, 0f)).transform;
            level.Aim = Add<CameraAim>(level.AimParent.gameObject, "Camera Aim");
            level.Position = Add<CameraPosition>(level.Aim.gameObject, "Camera Position");
            CameraTilt tilt = Add<CameraTilt>(level.Position.gameObject, "Camera Tilt");
            CameraBob bob = Add<CameraBob>(tilt.gameObject, "Camera Bob");
            level.Jump = Add<CameraJump>(bob.gameObject, "Camera Jump");
            director.CameraShake = Add<CameraShake>(level.Jump.gameObject, "Camera Shake");
            director.CameraImpact = Add<CameraShake>(director.CameraShake.gameObject, "Camera Impact");
            level.MainCamera = Add<Camera>(director.CameraImpact.gameObject, "Main Camera");
            // MainCamera is the tag that Unity's Camera.main looks up.
            level.MainCamera.gameObject.tag = "MainCamera";
            director.MainCamera = level.MainCamera;
            level.TopCamera = Add<Camera>(level.MainCamera.gameObject, "Top Camera");
            level.Zoom = level.MainCamera.gameObject.AddComponent<CameraZoom>();
            // The zoom acts on both cameras, so the top camera keeps the main camera's field of
            // view.
            level.Zoom.cams = new List<Camera> { level.MainCamera, level.TopCamera };
            level.MainCamera.gameObject.AddComponent<PostProcessing>();
            level.MainCamera.gameObject.AddComponent<CameraGlitch>();
            level.MainCamera.gameObject.AddComponent<CameraNoise>();

            Add<HUD>(level.Root, "HUD");
            Add<MissionUI>(level.Root, "Mission UI");
            Add<BatteryUI>(level.Root, "Battery UI");
            Add<SpectateHeadUI>(level.Root, "Spectate Head UI");
            Add<SpectateNameUI>(level.Root, "Spectate Name UI");
            MenuSpectateList list = level.SpectateList = Add<MenuSpectateList>(level.Root, "Spectate List");
            // Two list entries are made even offline, one for each possible player.
            list.listObjects.Add(Child(list.gameObject, "Local", Vector3.zero));
            list.listObjects.Add(Child(list.gameObject, "Remote", Vector3.zero));
            level.Chat = Add<LobbyChatUI>(level.Root, "Lobby Chat");
            Add<MenuPlayerHead>(level.Root, "Menu Player Head");
            Add<MenuPlayerListed>(level.Root, "Menu Player Listed");

            FlashlightController flashlight = Add<FlashlightController>(level.Root, "Flashlight");
            flashlight.mesh = Add<MeshRenderer>(flashlight.gameObject, "Flashlight Mesh");
            flashlight.spotlight = Add<Light>(flashlight.gameObject, "Spotlight");
            flashlight.halo = Add<Light>(flashlight.gameObject, "Halo");

            WorldSpaceUIParent worldSpace = Add<WorldSpaceUIParent>(level.Root, "World Space UI");
            GameObject namePrefab = Child(worldSpace.gameObject, "Player Name Prefab", Vector3.zero);
            // The name prefab stays inactive as a template, and its text uses GameFont.
            namePrefab.SetActive(false);
            namePrefab.AddComponent<WorldSpaceUIPlayerName>().text = namePrefab.AddComponent<TextMeshPro>();
            namePrefab.GetComponent<TextMeshPro>()!.font = GameFont;
            worldSpace.playerNamePrefab = namePrefab;

            return level;
        }

        /// <summary>
        /// An avatar whose visuals hold the named meshes, the eye light and another light, an
        /// animator with a Crawl state and a talk animation on the head top.
        /// </summary>
        private PlayerAvatar BuildAvatar(string name, Player? owner, Vector3 position)
        {
            PlayerAvatar avatar = Add<PlayerAvatar>(Root, name);
            avatar.transform.position = position;
            avatar.playerName = name;
            // An avatar is local when offline (null owner) or when its owner is
            // PhotonNetwork.LocalPlayer.
            avatar.isLocal = owner == null || owner.IsLocal;
            avatar.gameObject.AddComponent<PhotonView>().Owner = owner;
            avatar.voiceChat = avatar.gameObject.AddComponent<PlayerVoiceChat>();
            avatar.voiceChatFetched = true;

            PlayerAvatarVisuals visuals = Add<PlayerAvatarVisuals>(avatar.gameObject, "Player Visuals");
            visuals.playerAvatar = avatar;
            avatar.playerAvatarVisuals = visuals;
            visuals.gameObject.AddComponent<Animator>().stateNames = new List<string> { "Idle", "Crawl" };
            visuals.meshParent = Child(visuals.gameObject, "Mesh", Vector3.zero);

            // One material is shared by all meshes of this avatar, so a change to it shows on
            // every mesh at once.
            Material material = new Material { name = "Player" };
            material.SetColor("_Color", new Color(0.2f, 0.6f, 0.2f));
            material.SetColor("_EmissionColor", Color.black);
            material.SetFloat("_Surface", 0f);

            GameObject body = Child(visuals.meshParent, "ANIM BODY", new Vector3(0f, 0.5f, 0f));
            // The body meshes sit 0.5 and the head meshes 1.2 units above the avatar, under
            // separate parent objects.
            foreach (string mesh in new[] { "mesh_body_bot", "mesh_body_top_sphere", "mesh_arm_l", "mesh_arm_r", "mesh_leg_l", "mesh_leg_r", "mesh_health" })
                Add<MeshRenderer>(body, mesh).materials = new[] { material };

            GameObject headTop = Child(visuals.meshParent, "ANIM HEAD TOP", new Vector3(0f, 1.2f, 0f));
            foreach (string mesh in new[] { "mesh_head_top", "mesh_eye_l", "mesh_eye_r", "mesh_pupil_l", "mesh_pupil_r" })
                Add<MeshRenderer>(headTop, mesh).materials = new[] { material };

            Add<Light>(headTop, "eye light");
            Add<Light>(body, "point light");

            PlayerAvatarTalkAnimation talk = visuals.gameObject.AddComponent<PlayerAvatarTalkAnimation>();
            // The talk animation rotates the whole head-top object, including its eye meshes and
            // eye light.
            talk.objectToRotate = headTop;
            return avatar;
        }

        /// <summary>
        /// The component goes on a new child at local zero; its gameObject is that child, not the
        /// parent.
        /// </summary>
        private static T Add<T>(GameObject parent, string name) where T : Component =>
            Child(parent, name, Vector3.zero).AddComponent<T>();

        private static GameObject Child(GameObject parent, string name, Vector3 localPosition)
        {
            GameObject go = new GameObject(name);
            // Passing false keeps the local values, so the localPosition set next is relative to
            // the parent.
            go.transform.SetParent(parent.transform, false);
            go.transform.localPosition = localPosition;
            return go;
        }
    }
}
