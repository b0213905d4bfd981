/*
 * Starts a game through Loader, drives it with RunLine and checks that camera effects leave the
 * camera alone while FreeCam is on. The theory fires each effect row twice: first with F8 on,
 * where the row's measure must stay exactly zero, then after F8 turns FreeCam off, where it must
 * rise above zero. A second test starts several effects before turning FreeCam on and checks that
 * the camera then sits exactly at the aim's pose with a 70 degree field of view. The last test,
 * run as a client, checks that a local death changes nothing while another player lives and that a
 * remote death then lets the game's death view run.
 */
using System;
using HarmonyLib;
using Host;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace AdvancedFreeCam.Tests
{
    /// <summary>Camera effects while FreeCam is on, and the spectate death view (jobs 8 and 9).</summary>
    public class CameraEffectTests
    {
        /// <summary>
        /// Shake and Impact are two separate CameraShake instances on the director, and each row
        /// reads Strength from the one its call fires.
        /// </summary>
        private static CameraShake Shake => GameDirector.instance.CameraShake;
        private static CameraShake Impact => GameDirector.instance.CameraImpact;

        /// <summary>
        /// Each effect: the keys held, how the game fires it, and what it changes (its pending state
        /// and how far it moves its part of the camera chain or the field of view).
        /// </summary>
        public static TheoryData<string, string, Action<Level>, Func<Level, float>> Effects => new()
        {
            { "shake", "", l => Shake.Shake(5f, 0.5f), l => Shake.Strength + Moved(Shake) },
            { "shake distance", "", l => Shake.ShakeDistance(5f, 1f, 10f, l.MainCamera.transform.position, 0.5f), l => Shake.Strength + Moved(Shake) },
            { "instant shake", "", l => Impact.SetInstant(5f), l => Impact.Strength + Moved(Impact) },
            { "bob", "", l => { }, l => Moved(Object.FindObjectOfType<CameraBob>(true)!) },
            { "jump", "", l => l.Jump.Jump(), l => (l.Jump.jumpActive ? 1f : 0f) + Moved(l.Jump) },
            { "land", "", l => l.Jump.Land(), l => Pending(l.Jump, "landActive") + Moved(l.Jump) },
            { "zoom", "", l => l.Zoom.OverrideZoomSet(30f, 1f), l => Pending(l.Zoom, "_overrideTimer")
                + Mathf.Abs(l.MainCamera.fieldOfView - 70f) + Mathf.Abs(l.TopCamera.fieldOfView - 70f) },
            { "tumble", "", l => l.Position.TumbleSet(), l => Pending(l.Position, "_tumbleTimer") + Moved(l.Position) },
            { "tilt", "A", l => { }, l => Moved(Object.FindObjectOfType<CameraTilt>(true)!) },
            { "vignette", "", l => PostProcessing.Instance.VignetteOverride(1f, 1f), l => PostProcessing.Instance.vignetteIntensity },
        };

        /// <summary>How far a part of the camera chain is moved and turned from its parent.</summary>
        private static float Moved(Component part) =>
            part.transform.localPosition.magnitude + 1f - Mathf.Abs(part.transform.localRotation.w);

        /// <summary>A private flag (1 when set) or timer (seconds left) of the game's effect.</summary>
        private static float Pending(object effect, string field) =>
            Mathf.Max(0f, Convert.ToSingle(AccessTools.Field(effect.GetType(), field).GetValue(effect)));

        /// <summary>
        /// Each row's measure adds terms that are never below zero for a unit rotation: Moved is a
        /// length plus 1 − |w|, Pending is clamped at zero, and the zoom row adds distances from
        /// 70. So a total of zero means nothing is pending or moved.
        /// </summary>
        [Theory]
        [MemberData(nameof(Effects))]
        public void Effect_FiredWhileFreeCamIsOn_ChangesNothing_AndActsAgainOnceItIsOff(
            string effect, string keys, Action<Level> fire, Func<Level, float> changed)
        {
            Game game = Loader.Start();
            game.RunLine("F8");
            game.RunLine(keys);
            // The effect is fired after the keys line, so it meets a camera that FreeCam already
            // holds.
            fire(game.Level);
            // An exact zero is required, so even a rounding-sized move or a timer left running
            // fails the row.
            Assert.True(changed(game.Level) == 0f, effect);
            // More lines with the same keys check that nothing fired earlier takes effect later.
            game.RunLine(keys + " *5");
            Assert.True(changed(game.Level) == 0f, effect);

            game.RunLine("F8");
            // With FreeCam off the effect is fired before the keys line, so that line lets the
            // game act on it and the measure must turn positive.
            fire(game.Level);
            game.RunLine(keys);
            Assert.True(changed(game.Level) > 0f, effect);
        }

        [Fact]
        public void EffectsUnderWay_StopOnceFreeCamIsOn()
        {
            Game game = Loader.Start();
            Camera cam = game.Level.MainCamera;
            Transform aim = game.Level.Aim.transform;
            // Four effects are started in one line before FreeCam is turned on.
            game.RunLine("shake jump zoom tumble");
            game.RunLine("F8");
            game.RunLine("");

            // The camera must match the aim in pose and keep a 70 degree field of view, so no
            // shake, jump or tumble offset and no zoom may survive the switch.
            Loader.Near(aim.position, cam.transform.position);
            Loader.Near(aim.rotation, cam.transform.rotation);
            Assert.Equal(70f, cam.fieldOfView);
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

            // These values are set by hand before the lines run, so any write by the game's death
            // view would show as a change.
            RenderSettings.fog = false;
            cam.transform.localPosition = Vector3.zero;
            cam.fieldOfView = 70f;
            cam.farClipPlane = 1000f;
            CameraNoise.Instance.overrideStrength = 0f;
            int glitches = CameraGlitch.Instance.shortGlitches;
            game.RunLine("*5");

            // While another player is alive, every value must come back unchanged and no short
            // glitch may be added.
            Assert.Equal(Vector3.zero, cam.transform.localPosition);
            Assert.Equal(70f, cam.fieldOfView);
            Assert.Equal(1000f, cam.farClipPlane);
            Assert.False(RenderSettings.fog);
            Assert.Equal(glitches, CameraGlitch.Instance.shortGlitches);
            Assert.Equal(0f, CameraNoise.Instance.overrideStrength);

            // Once every player is dead, the game's own death view runs.
            game.RunLine("remotedeath");
            // The death view now runs: it widens the field of view to 90, turns fog on and adds
            // glitches.
            Assert.Equal(90f, cam.fieldOfView);
            Assert.True(RenderSettings.fog);
            Assert.True(CameraGlitch.Instance.shortGlitches > glitches);
        }
    }
}
