/*
 * Runs the AdvancedFreeCam plug-in from a script of text lines and prints what a player would see
 * after each frame. Start sets Photon's static room state and the game mode, builds a Level, and
 * only then adds the plug-in component, so the scene already exists when the plug-in is added.
 * Each RunLine call turns one line into held keys, mouse and wheel deltas, a repeat count and
 * one-off events. It then steps that many frames of FrameTime through Input and PlayerLoop. When
 * RunManager reports a restart, LoadLevel replaces Level with a fresh one; Level, Frame and
 * RemotePlayer are the state shared across calls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

namespace Host
{
    /// <summary>
    /// The host's part: the room, the level, the plug-in loaded as BepInEx loads it, and one frame
    /// of 1/60 s for each input line.
    /// </summary>
    public sealed class Game
    {
        /// <summary>
        /// One frame is about 0.0167 s, so a line ending in *60 simulates one second.
        /// </summary>
        public const float FrameTime = 1f / 60f;

        public Level Level;
        public Player? RemotePlayer;
        public int Frame;
        private readonly Player? _localPlayer;

        private Game(Player? localPlayer, Player? remotePlayer)
        {
            _localPlayer = localPlayer;
            RemotePlayer = remotePlayer;
            Level = Level.Build(localPlayer, remotePlayer);
        }

        /// <summary>
        /// room is null (offline), "host" (local actor 1, master client) or "client" (local actor
        /// 2, actor 1 hosts). In a room the other player advertises the mod.
        /// </summary>
        public static Game Start(string? room)
        {
            // gameMode follows the room argument: 0 when offline, 1 for any room.
            Player? local = null;
            Player? remote = null;
            GameManager.gameMode = room == null ? 0 : 1;
            // Both statics are cleared first, so an offline Start after an earlier room Start does
            // not keep the old room or local player.
            PhotonNetwork.CurrentRoom = null;
            PhotonNetwork.LocalPlayer = null;
            if (room != null)
            {
                // Only "host" gets actor 1; every other non-null value, not just "client", makes
                // the local player actor 2 and the remote actor 1.
                local = new Player(room == "host" ? 1 : 2);
                remote = new Player(room == "host" ? 2 : 1);
                PhotonNetwork.LocalPlayer = local;
                // Actor 1 is the master client, so IsMasterClient is true only when room is
                // "host".
                PhotonNetwork.CurrentRoom = new Room(1, local, remote);
                // The remote player's properties are merged at once in this process, and the
                // change is printed.
                remote.SetCustomProperties(new Hashtable { ["afc_mod"] = true, ["afc_ver"] = 101 });
            }

            // The level must exist before the plug-in object is created below.
            Game game = new Game(local, remote);

            // As BepInEx's chainloader does: the plug-in's component on an object of its own.
            new GameObject("BepInEx_Manager").AddComponent<AdvancedFreeCam.AdvancedFreeCam>();
            return game;
        }

        /// <summary>Keys held, mouse=X,Y, wheel=N, *N, events; a line starting with # is skipped.</summary>
        public void RunLine(string line)
        {
            // A '#' after leading spaces still marks a comment. An empty line is not skipped: it
            // runs one frame with no input.
            if (line.TrimStart().StartsWith('#'))
                return;

            List<KeyCode> held = new List<KeyCode>();
            List<string> events = new List<string>();
            float mouseX = 0f, mouseY = 0f, wheel = 0f;
            int repeat = 1;

            foreach (string token in line.Split(' ', StringSplitOptions.RemoveEmptyEntries))
            {
                // A later *N overrides an earlier one. *0 or a negative count runs no frames, so
                // the line's events never run either. A token like *x fails to parse and ends up
                // as an unknown event.
                if (token.StartsWith('*') && int.TryParse(token[1..], out int count))
                    repeat = count;
                else if (token.StartsWith("mouse="))
                {
                    // Both axes are required, and a token without a comma throws. For example,
                    // mouse=2,-1.5 gives mouseX 2 and mouseY -1.5, read with invariant culture so
                    // the decimal point is always '.'.
                    string[] axes = token[6..].Split(',');
                    mouseX = float.Parse(axes[0], CultureInfo.InvariantCulture);
                    mouseY = float.Parse(axes[1], CultureInfo.InvariantCulture);
                }
                else if (token.StartsWith("wheel="))
                    wheel = float.Parse(token[6..], CultureInfo.InvariantCulture);
                else if (Enum.TryParse(token, out KeyCode key) && char.IsLetter(token[0]))
                    held.Add(key);
                else
                    events.Add(token);
            }

            // Every repeated frame gets the same held keys and mouse and wheel values. For
            // example, "W mouse=1,0 *3" holds W and turns by 1 on each of three frames.
            for (int i = 0; i < repeat; i++)
            {
                Input.SetFrame(held, mouseX, mouseY, wheel);
                // Events run once, before the first frame only, after that frame's input is set.
                if (i == 0)
                    events.ForEach(RunEvent);

                PlayerLoop.RunFrame(FrameTime);
                Frame++;
                Console.WriteLine(Describe());

                // The restart check runs after the frame is printed. Any remaining repeats of the
                // line then run on the newly built level.
                if (RunManager.instance.restarting)
                    LoadLevel();
            }
        }

        /// <summary>Done once before the line's frames, the way the game itself would.</summary>
        private void RunEvent(string gameEvent)
        {
            // The split stops at the first '=', so everything after it reaches the event handler
            // intact.
            string[] parts = gameEvent.Split('=', 2);
            switch (parts[0])
            {
                case "death": Level.Local.PlayerDeathRPC(); break;
                case "revive": Level.Local.ReviveRPC(); break;
                case "remotedeath": Level.Remote?.PlayerDeathRPC(); break;
                case "shake": GameDirector.instance.CameraShake.Shake(5f, 0.5f); break;
                case "jump": Level.Jump.Jump(); break;
                case "land": Level.Jump.Land(); break;
                case "zoom": Level.Zoom.OverrideZoomSet(30f, 1f); break;
                case "tumble": Level.Position.TumbleSet(); break;
                case "vignette": PostProcessing.Instance.VignetteOverride(1f, 1f); break;
                case "switch": SpectateCamera.instance?.PlayerSwitch(true); break;
                case "changelevel": RunManager.instance.ChangeLevel(); break;
                case "restart": RunManager.instance.RestartScene(); break;
                case "levelgen": SemiFunc.OnLevelGenDone(); break;
                case "menu": RunManager.instance.levelCurrent = "Lobby Menu"; break;
                // Without a value or outside a room, "room" and "recv" match no case and fall to
                // default, where they are reported as unknown.
                case "room" when parts.Length == 2 && PhotonNetwork.InRoom:
                    Hashtable props = new Hashtable();
                    foreach (string pair in parts[1].Split(','))
                        props[pair.Split(':')[0]] = ParseValue(pair.Split(':', 2)[1]);
                    PhotonNetwork.CurrentRoom!.SetCustomProperties(props);
                    break;
                case "recv" when parts.Length == 2 && PhotonNetwork.InRoom:
                    object[] payload = parts[1].Split(',').Select(ParseValue).ToArray();
                    // Delivers the payload as event 72 sent by the remote actor, through the same
                    // client event that RaiseEvent uses for local targets. InRoom is only true
                    // after a room Start, which also sets RemotePlayer.
                    PhotonNetwork.NetworkingClient.OnEvent(new EventData { Code = 72, CustomData = payload, Sender = RemotePlayer!.ActorNumber });
                    break;
                default: Console.WriteLine($"[Host] unknown token: {gameEvent}"); break;
            }
        }

        /// <summary>true/false are bools, numbers with a '.' floats, other numbers ints, the rest strings.</summary>
        private static object ParseValue(string text)
        {
            // bool.TryParse ignores case, so "True" is a bool too. Order matters: "3" becomes int
            // 3, "3.0" becomes float 3, and "1e5" has no '.' and fails as an int, so it stays a
            // string.
            if (bool.TryParse(text, out bool b))
                return b;
            if (text.Contains('.') && float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float f))
                return f;
            if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i))
                return i;
            return text;
        }

        /// <summary>
        /// The new scene replaces every object of the old one; the plug-in's object, hidden and
        /// kept across scenes, stays. The game then reports the level generated.
        /// </summary>
        private void LoadLevel()
        {
            // FindObjectsOfTypeAll also returns inactive objects. Only root objects are destroyed,
            // and their children go with them. DestroyImmediate removes them before the new level
            // is built.
            foreach (GameObject go in Resources.FindObjectsOfTypeAll<GameObject>())
            {
                if (go.transform.parent == null && go.hideFlags != HideFlags.HideAndDontSave)
                    UnityEngine.Object.DestroyImmediate(go);
            }

            // Build also resets the global fog and ambient light and the avatar statics. The
            // level-generated report follows only once the new objects exist.
            Level = Level.Build(_localPlayer, RemotePlayer);
            SemiFunc.OnLevelGenDone();
            Console.WriteLine("[Host] level loaded");
        }

        /// <summary>What a player would see after the frame.</summary>
        public string Describe()
        {
            Transform cam = Level.MainCamera.transform;
            // Free cam counts as active only while Aim sits under the rig object. It reads "on"
            // while the player's input-disable timer is positive, and "locked" once the timer has
            // run out.
            bool freeCam = Level.Aim.transform.parent?.name == "AdvancedFreeCam_Rig";
            string state = !freeCam ? "off" : PlayerController.instance.inputDisableTimer > 0f ? "on" : "locked";
            string text = string.Format(
                CultureInfo.InvariantCulture,
                "frame {0} | freecam {1} | photo {2} | camera {3} rot {4} | player yaw {5:0} | fog {6} far {7:0} shadow {8:0} ambient {9}",
                Frame, state, HUD.instance.shown ? "off" : "on", cam.position, cam.rotation,
                PlayerController.instance.transform.rotation.eulerAngles.y, RenderSettings.fog,
                Level.MainCamera.farClipPlane, QualitySettings.shadowDistance, RenderSettings.ambientLight);

            var ui = new (string Name, bool Shown)[]
            {
                ("hud", HUD.instance.shown), ("mission", MissionUI.instance.shown), ("battery", BatteryUI.instance.shown),
                ("chat", Level.Chat.shown), ("spectate-list", Level.SpectateList.shown),
                ("spectate-head", SpectateHeadUI.instance.shown), ("spectate-name", SpectateNameUI.instance.shown),
                ("flashlight", FlashlightController.Instance.spotlight.enabled),
            };
            // Only hidden elements are listed; with everything shown, nothing is appended. The
            // flashlight counts as hidden when its spotlight is disabled.
            string hidden = string.Join(",", ui.Where(u => !u.Shown).Select(u => u.Name));
            if (hidden.Length > 0)
                text += " | hidden " + hidden;

            foreach (GameObject ghost in Resources.FindObjectsOfTypeAll<GameObject>().Where(g => g.name.StartsWith("AdvancedFreeCam_Ghost_")))
            {
                foreach (Transform visual in ghost.transform)
                {
                    // [22..] drops the 22-character "AdvancedFreeCam_Ghost_" prefix, leaving the
                    // name's suffix. One segment is printed per direct child visual of each ghost.
                    text += $" | ghost {ghost.name[22..]} {(visual.gameObject.activeSelf ? "shown" : "hidden")} {visual.position} "
                        + (visual.name == "GhostFallbackVisual" ? "fallback" : "avatar");
                }
            }

            return text;
        }
    }
}
