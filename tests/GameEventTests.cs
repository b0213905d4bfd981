/*
 * Scripted input lines drive the loaded game to check that a local death or revive, a new spectate
 * camera, and a level change or restart each end FreeCam or carry it over. FreeCam counts as on
 * while the aim object's parent is the rig named AdvancedFreeCam_Rig, and as off once the parent
 * is the level's AimParent again. Log text shows which path ran.
 */
using Host;
using UnityEngine;
using Xunit;

namespace AdvancedFreeCam.Tests
{
    /// <summary>Game events that end or hold FreeCam (job 10).</summary>
    public class GameEventTests
    {
        [Theory]
        [InlineData("death")]
        [InlineData("revive")]
        public void LocalDeathOrRevive_TurnsFreeCamOff(string gameEvent)
        {
            Game game = Loader.Start();
            // A revive only happens to a dead player, so the death runs first and F8 is pressed
            // while dead.
            if (gameEvent == "revive")
                game.RunLine("death");
            game.RunLine("F8");
            Assert.Equal("AdvancedFreeCam_Rig", game.Level.Aim.transform.parent!.name);

            game.RunLine(gameEvent);
            Assert.Same(game.Level.AimParent, game.Level.Aim.transform.parent);
            Assert.Contains("FreeCam Disabled", Loader.Log);
        }

        [Fact]
        public void NewSpectateCamera_CleansUp()
        {
            Game game = Loader.Start();
            game.RunLine("F8");
            new GameObject("Spectate Camera").AddComponent<SpectateCamera>();

            Assert.Contains("FreeCam cleanup: SpectateCamera.Awake", Loader.Log);
            Assert.Same(game.Level.AimParent, game.Level.Aim.transform.parent);
        }

        [Fact]
        public void SpectateSwitch_IsBlockedForFreeCamKeys_WhileFreeCamIsOn()
        {
            Game game = Loader.Start("client");
            game.RunLine("room=afc_cfg_ver:1");
            game.RunLine("death");
            game.RunLine("F8");
            // Each key that FreeCam uses is paired with a switch and must leave the spectated
            // player null; a bare switch afterwards does pick one.
            foreach (string key in new[] { "Space", "Mouse0", "Mouse1" })
            {
                game.RunLine($"{key} switch");
                game.RunLine("");
                Assert.Null(SpectateCamera.instance.player);
            }

            game.RunLine("switch");
            Assert.NotNull(SpectateCamera.instance.player);
        }

        [Theory]
        [InlineData("changelevel", "RunManager.ChangeLevel")]
        [InlineData("restart", "RunManager.RestartScene")]
        public void LevelTransition_IsPrepared_AndFinishedInTheNextLevel(string gameEvent, string reason)
        {
            Game game = Loader.Start();
            // FreeCam and photo mode are both on before the transition. In the next level one F8
            // brings the rig back, and the HUD stays shown, so photo mode is not carried over.
            game.RunLine("F8 Z");
            game.RunLine(gameEvent);
            Assert.Contains($"FreeCam prepare level transition: {reason}", Loader.Log);

            game.RunLine("");
            game.RunLine("F8");
            Assert.Equal("AdvancedFreeCam_Rig", game.Level.Aim.transform.parent!.name);
            Assert.True(HUD.instance.shown);
        }
    }
}
