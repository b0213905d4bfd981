/*
 * Photo mode is driven with the Z key, which only takes effect while FreeCam is on. It overrides
 * fog, far clip, shadow distance, LOD and ambient light, hides the HUD and menus, and turns off
 * the flashlight. Z again or ending FreeCam restores the saved values. Other cases cover a scene
 * with no camera tagged main, the Alt-wheel night-vision setting with its ambient light, and the
 * menu updates photo mode suppresses.
 */
using System.IO;
using Host;
using UnityEngine;
using Xunit;

namespace AdvancedFreeCam.Tests
{
    /// <summary>Photo mode and what it blocks (jobs 6 and 7).</summary>
    public class PhotoModeTests
    {
        [Fact]
        public void Z_OverridesRenderValuesAndHidesUI_AndZAgainRestoresThem()
        {
            Game game = Loader.Start();
            // Non-default values are set before the override, so the restore is checked against
            // them and not against level defaults.
            QualitySettings.lodBias = 1f;
            QualitySettings.maximumLODLevel = 2;
            // Z while FreeCam is off does nothing, so the HUD stays shown.
            game.RunLine("Z");
            Assert.True(HUD.instance.shown);

            game.RunLine("F8");
            game.RunLine("Z");
            Assert.False(RenderSettings.fog);
            Assert.Equal(500f, game.Level.MainCamera.farClipPlane);
            Assert.Equal(300f, QualitySettings.shadowDistance);
            Assert.Equal(3f, QualitySettings.lodBias);
            Assert.Equal(0, QualitySettings.maximumLODLevel);
            Assert.True(RenderSettings.ambientLight.r > 0.5f);
            Assert.False(HUD.instance.shown || MissionUI.instance.shown || BatteryUI.instance.shown);
            Assert.False(FlashlightController.Instance.spotlight.enabled);

            game.RunLine("");
            game.RunLine("Z");
            game.RunLine("");
            Assert.True(RenderSettings.fog);
            Assert.Equal(1000f, game.Level.MainCamera.farClipPlane);
            Assert.Equal(150f, QualitySettings.shadowDistance);
            Assert.Equal(1f, QualitySettings.lodBias);
            Assert.Equal(2, QualitySettings.maximumLODLevel);
            Assert.Equal(new Color(0.1f, 0.1f, 0.1f), RenderSettings.ambientLight);
            Assert.True(HUD.instance.shown);
            Assert.True(FlashlightController.Instance.spotlight.enabled);
        }

        [Fact]
        public void WithNoCameraTaggedMain_PhotoModeStillOverridesAndRestores_OnTheDirectorsCamera()
        {
            Game game = Loader.Start();
            // Untagged, the camera still gets the 500 far clip and later its 1000 back, so it is
            // found without the main tag.
            game.Level.MainCamera.gameObject.tag = "Untagged";
            game.RunLine("F8");
            game.RunLine("Z");
            Assert.False(RenderSettings.fog);
            Assert.Equal(300f, QualitySettings.shadowDistance);
            Assert.Equal(500f, game.Level.MainCamera.farClipPlane);

            game.RunLine("");
            game.RunLine("Z");
            Assert.Equal(1000f, game.Level.MainCamera.farClipPlane);
        }

        [Fact]
        public void TurningFreeCamOff_EndsPhotoMode()
        {
            Game game = Loader.Start();
            game.RunLine("F8");
            game.RunLine("Z");
            game.RunLine("F8");

            Assert.True(RenderSettings.fog);
            Assert.Equal(1000f, game.Level.MainCamera.farClipPlane);
            Assert.True(HUD.instance.shown);
        }

        [Fact]
        public void AltWheel_ChangesNightVisionBy5_WithinRange_AndSavesIt()
        {
            Game game = Loader.Start(config: "[Client]\nPhotoModeNightVision = 98\n");
            game.RunLine("F8");
            game.RunLine("Z");
            // Each wheel step moves night vision by 5. From 98, one step down gives 93, which is
            // also saved; two steps up from 93 would give 103 but stop at 100.
            game.RunLine("LeftAlt wheel=-1");
            Assert.Contains("PhotoMode NightVision: 93", Loader.Log);
            Assert.Contains("PhotoModeNightVision = 93", File.ReadAllText(Loader.ConfigPath));

            game.RunLine("LeftAlt wheel=2");
            Assert.Contains("PhotoMode NightVision: 100", Loader.Log);
            // With Alt held the wheel only changes night vision, so the FreeCam speed must not
            // change.
            Assert.DoesNotContain("FreeCam speed", Loader.Log);
        }

        [Fact]
        public void NightVision_GivesOneAmbientLightPerStrength_AndAltWheelDownDimsIt()
        {
            Game game = Loader.Start(config: "[Client]\nPhotoModeNightVision = 50\n");
            game.RunLine("F8");
            game.RunLine("Z");
            // Both steady values fit 0.1 plus 0.019 per strength point. At 50 that is 0.1 + 0.95 =
            // 1.05, and after five steps down to 25 it is 0.1 + 0.475 = 0.575; 0.1 is the level's
            // own ambient.
            Assert.Equal(1.05f, Steady().r, 3);

            game.RunLine("LeftAlt wheel=-5");
            Assert.Equal(0.575f, Steady().r, 3);

            // The ambient light after half a second, unchanged half a second later.
            Color Steady()
            {
                game.RunLine("*30");
                Color ambient = RenderSettings.ambientLight;
                game.RunLine("*30");
                Assert.Equal(ambient, RenderSettings.ambientLight);
                return ambient;
            }
        }

        [Fact]
        public void PhotoMode_HidesChatAndSpectateUI_AndSkipsMenuUpdates()
        {
            Game game = Loader.Start();
            game.RunLine("death");
            game.RunLine("F8");
            game.RunLine("Z");
            // Inactive objects are included in the lookup, since photo mode may already have
            // hidden them.
            MenuSpectateList list = Object.FindObjectOfType<MenuSpectateList>(true)!;
            MenuPlayerHead head = Object.FindObjectOfType<MenuPlayerHead>(true)!;
            MenuPlayerListed listed = Object.FindObjectOfType<MenuPlayerListed>(true)!;
            float headUpdated = head.lastUpdateTime;
            float listedUpdated = listed.lastUpdateTime;
            // Updated after the plug-in, so only the patch keeps it hidden.
            MenuSpectateList lateList = new GameObject("Late List").AddComponent<MenuSpectateList>();
            game.RunLine("*5");
            // Calling the game's show function directly checks that the spectate UI stays hidden
            // even when asked to show.
            SemiFunc.UIShowSpectate();

            Assert.False(Object.FindObjectOfType<LobbyChatUI>(true)!.shown);
            Assert.Equal(headUpdated, head.lastUpdateTime);
            Assert.Equal(listedUpdated, listed.lastUpdateTime);
            Assert.False(SpectateHeadUI.instance.shown || SpectateNameUI.instance.shown);
            Assert.False(list.shown || lateList.shown);
            Assert.All(list.listObjects, o => Assert.False(o.activeSelf));

            game.RunLine("Z");
            game.RunLine("");
            Assert.True(Object.FindObjectOfType<LobbyChatUI>(true)!.shown);
            Assert.True(head.lastUpdateTime > headUpdated);
            Assert.True(list.shown && SpectateHeadUI.instance.shown);
            Assert.All(list.listObjects, o => Assert.True(o.activeSelf));
        }
    }
}
