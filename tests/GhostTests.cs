/*
 * Hand-built pose messages go into a hosted game, and the tests inspect the ghost object made for
 * each remote actor. They cover how it restyles a copy of the remote avatar, its name tag font, a
 * fallback visual while no avatar exists, hiding, the host's viewer rules, and level generation. A
 * ghost is found by a root named with its actor number, and that root's single child is the visual
 * under test.
 */
using System.Linq;
using AdvancedFreeCam.Ghost;
using Host;
using Photon.Pun;
using Photon.Realtime;
using TMPro;
using UnityEngine;
using Xunit;

namespace AdvancedFreeCam.Tests
{
    /// <summary>Ghosts of other players' free cameras (job 14).</summary>
    public class GhostTests
    {
        /// <summary>
        /// Fields in order: tag, a 1 that must match for storage, actor, active flag, then seven
        /// numbers of which the first three are the position. Floats are written with a decimal
        /// point because a bare integer is rejected.
        /// </summary>
        private static string Pose(int actor, bool active = true) =>
            $"recv={NetworkTests.Tag},1,{actor},{active},1.0,2.0,3.0,0.0,0.0,0.0,1.0";

        /// <summary>
        /// Inactive objects are searched too, so a hidden ghost is still found. The result is null
        /// when no root exists, and Single throws if the root holds more than one child.
        /// </summary>
        private static GameObject? Visual(int actor) =>
            Resources.FindObjectsOfTypeAll<GameObject>().FirstOrDefault(g => g.name == $"AdvancedFreeCam_Ghost_{actor}")?
                .transform.Cast<Transform>().Single().gameObject;

        [Fact]
        public void Ghost_IsBuiltFromTheRemoteAvatar()
        {
            Game game = Loader.Start("host");
            // A nonzero loudness on the remote voice drives the head-top tilt checked at the end.
            game.Level.Remote!.voiceChat.clipLoudness = 0.25f;
            game.RunLine("F8 " + Pose(2));
            game.RunLine(Pose(2));
            GameObject ghost = Visual(2)!;

            Assert.True(ghost.activeSelf);
            // The pose gives y = 2 and the visual sits 0.25 lower at 1.75, the same offset the
            // prewarm test measures from the avatar.
            Loader.Near(new Vector3(1f, 1.75f, 3f), ghost.transform.position);
            Animator animator = ghost.GetComponent<Animator>()!;
            Assert.Equal(Animator.StringToHash("Crawl"), animator.currentStateHash);
            Assert.Equal(0f, animator.speed);
            Assert.False(ghost.GetComponent<PlayerAvatarVisuals>()!.enabled);
            Assert.Equal(new[] { "eye light" }, ghost.GetComponentsInChildren<Light>(true).Where(l => l.enabled).Select(l => l.name));

            var shown = ghost.GetComponentsInChildren<Renderer>(true).Where(r => r.enabled).ToArray();
            Assert.Equal(
                new[] { "mesh_body_bot", "mesh_body_top_sphere", "mesh_head_top", "mesh_eye_l", "mesh_eye_r", "mesh_pupil_l", "mesh_pupil_r" },
                shown.Select(r => r.name));
            // The ghost gets a see-through, emissive, shadowless material, while the last check
            // shows the remote avatar's own material keeps its colour.
            Material material = shown[0].materials[0];
            Assert.Equal(0.72f, material.GetColor("_Color").a);
            Assert.Equal(new Color(0.25f, 0.55f, 0.90f, 1.00f), material.GetColor("_EmissionColor"));
            Assert.All(shown, r => Assert.Equal(new Color(0.25f, 0.55f, 0.90f, 1.00f), r.realtimeEmissive));
            Assert.Equal(3000, material.renderQueue);
            Assert.All(shown, r => Assert.Equal(UnityEngine.Rendering.ShadowCastingMode.Off, r.shadowCastingMode));
            Assert.Equal(new Color(0.2f, 0.6f, 0.2f), game.Level.Remote.playerAvatarVisuals.GetComponentsInChildren<Renderer>()[0].materials[0].GetColor("_Color"));

            TextMeshPro tag = ghost.GetComponentInChildren<TextMeshPro>(true)!;
            Assert.Equal("Remote", tag.text);
            Assert.Same(Level.GameFont, tag.font);

            // The talk animation tilts the ghost's own head top with the remote player's voice.
            Transform headTop = ghost.GetComponentsInChildren<Transform>().Single(t => t.name == "ANIM HEAD TOP");
            Loader.Near(Quaternion.Euler(-45f, 0f, 0f), headTop.localRotation);
        }

        [Fact]
        public void NameTag_UsesALoadedFontThatCoversTheName()
        {
            Game game = Loader.Start("host");
            // The default font may not cover a non-Latin name, so the tag must switch to the wide
            // font.
            game.Level.Remote!.playerName = "幽霊";
            game.RunLine(Pose(2));

            Assert.Same(Level.WideFont, Visual(2)!.GetComponentInChildren<TextMeshPro>(true)!.font);
        }

        [Fact]
        public void PlayerWithoutAvatar_GetsTheFallback_UntilTheAvatarExists()
        {
            Game game = Loader.Start("host");
            game.RunLine(Pose(3));
            Assert.Equal("GhostFallbackVisual", Visual(3)!.name);

            // The cloned avatar is owned by actor 3 and listed with the players, so the poses sent
            // afterwards let the ghost swap the fallback for the real visuals.
            PlayerAvatar third = Object.Instantiate(game.Level.Remote!);
            third.GetComponent<PhotonView>()!.Owner = new Player(3);
            GameDirector.instance.PlayerList.Add(third);
            game.RunLine(Pose(3));
            game.RunLine(Pose(3));

            Assert.StartsWith("Player Visuals", Visual(3)!.name);
        }

        [Fact]
        public void Ghost_IsHidden_AfterHalfASecondWithoutPose_OrOnAnInactivePose()
        {
            Game game = Loader.Start("host");
            game.RunLine("F8 " + Pose(2));
            // With *30 as half a second, 29 frames after a pose keep the ghost shown and 3 more
            // pass the timeout.
            game.RunLine(Pose(2) + " *29");
            Assert.True(Visual(2)!.activeSelf);
            game.RunLine("*3");
            Assert.False(Visual(2)!.activeSelf);

            game.RunLine(Pose(2));
            Assert.True(Visual(2)!.activeSelf);
            game.RunLine(Pose(2, active: false));
            Assert.False(Visual(2)!.activeSelf);
        }

        /// <summary>Each case's rule differs from the other two, so only the right rule passes.</summary>
        [Theory]
        [InlineData("", false, false, false)]
        [InlineData("GhostVisibleToFreeCamPlayers = false\nGhostVisibleToAlivePlayers = true", true, false, false)]
        [InlineData("GhostVisibleToFreeCamPlayers = false\nGhostVisibleToAlivePlayers = true", true, true, false)]
        [InlineData("GhostVisibleToSpectators = false\nGhostVisibleToAlivePlayers = true", false, true, false)]
        public void Ghost_FollowsTheViewerRules(string hostConfig, bool freeCam, bool dead, bool visible)
        {
            // Each case sets the matching rule to false while another rule is true, and the ghost
            // must stay hidden. The cases are an alive viewer, an alive viewer in FreeCam, a dead
            // viewer in FreeCam and a dead viewer without it. So the rule for the viewer's own
            // state decides.
            Game game = Loader.Start("host", "[Host]\n" + hostConfig + "\n");
            game.RunLine(dead ? "death" : "");
            game.RunLine((freeCam ? "F8 " : "") + Pose(2));

            Assert.Equal(visible, Visual(2)!.activeSelf);
        }

        [Fact]
        public void LocalActor_NeverGetsAGhost()
        {
            Game game = Loader.Start("host");
            // Actor 1 is the local player, so its own pose is neither shown nor stored.
            game.RunLine("F8 " + Pose(1));

            Assert.Null(Visual(1));
            Assert.False(FreeCamGhostRegistry.TryGet(1, out _));
        }

        [Fact]
        public void LevelGeneration_ClearsGhosts_AndPrewarmsOneForEachRemoteAvatar()
        {
            Game game = Loader.Start("host");
            game.RunLine(Pose(3));
            game.RunLine("levelgen");

            Assert.Null(Visual(3));
            Assert.False(FreeCamGhostRegistry.TryGet(3, out _));
            Assert.False(Visual(2)!.activeSelf);
            // Actor 3 had no avatar and its ghost is removed. The prewarmed ghost for actor 2 is
            // hidden and sits 0.25 below the remote avatar.
            Loader.Near(game.Level.Remote!.transform.position + new Vector3(0f, -0.25f, 0f), Visual(2)!.transform.position);
        }
    }
}
