using Host;
using UnityEngine;
using Xunit;

namespace AdvancedFreeCam.Tests
{
    /// <summary>Camera effects while FreeCam is on, and the spectate death view (jobs 8 and 9).</summary>
    public class CameraEffectTests
    {
        private const string Effects = "shake jump land zoom tumble vignette A";

        [Fact]
        public void Effects_LeaveTheCameraAlone_WhileFreeCamIsOn_AndActAgainOnceItIsOff()
        {
            Game game = Loader.Start();
            Camera cam = game.Level.MainCamera;
            Transform aim = game.Level.Aim.transform;
            game.RunLine("F8");
            game.RunLine(Effects);
            game.RunLine("A *5");

            Loader.Near(aim.position, cam.transform.position);
            Loader.Near(aim.rotation, cam.transform.rotation);
            Assert.Equal(70f, cam.fieldOfView);
            Assert.Equal(70f, game.Level.TopCamera.fieldOfView);
            Assert.Equal(0f, PostProcessing.Instance.vignetteIntensity);

            game.RunLine("F8");
            game.RunLine(Effects);
            Assert.True((cam.transform.position - aim.position).magnitude > 0.1f);
            Assert.Equal(30f, cam.fieldOfView);
            Assert.Equal(1f, PostProcessing.Instance.vignetteIntensity);
        }

        [Fact]
        public void DeathView_KeepsTheCameraAsItWas_WhileAnotherPlayerLives()
        {
            Game game = Loader.Start("client");
            Camera cam = game.Level.MainCamera;
            game.RunLine("room=afc_cfg_ver:1");
            game.RunLine("death");
            game.RunLine("F8");
            Assert.Contains("FreeCam Enabled", Loader.Log);

            RenderSettings.fog = false;
            cam.transform.localPosition = Vector3.zero;
            cam.fieldOfView = 70f;
            cam.farClipPlane = 1000f;
            CameraNoise.Instance.overrideStrength = 0f;
            int glitches = CameraGlitch.Instance.shortGlitches;
            game.RunLine("*5");

            Assert.Equal(Vector3.zero, cam.transform.localPosition);
            Assert.Equal(70f, cam.fieldOfView);
            Assert.Equal(1000f, cam.farClipPlane);
            Assert.False(RenderSettings.fog);
            Assert.Equal(glitches, CameraGlitch.Instance.shortGlitches);
            Assert.Equal(0f, CameraNoise.Instance.overrideStrength);

            // Once every player is dead, the game's own death view runs.
            game.RunLine("remotedeath");
            Assert.Equal(90f, cam.fieldOfView);
            Assert.True(RenderSettings.fog);
            Assert.True(CameraGlitch.Instance.shortGlitches > glitches);
        }
    }
}
