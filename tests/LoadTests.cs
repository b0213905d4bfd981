using System.IO;
using AdvancedFreeCam.Config;
using UnityEngine;
using Xunit;

namespace AdvancedFreeCam.Tests
{
    public class LoadTests
    {
        [Fact]
        public void Awake_WritesEveryEntryWithItsDefault_AndClampsEditedValues()
        {
            Loader.Start();
            string file = File.ReadAllText(Loader.ConfigPath);
            foreach (string line in new[]
            {
                "[Host]", "AllowHostAliveFreeCam = true", "AllowClientAliveFreeCam = false", "AllowClientDeadFreeCam = true",
                "GhostVisibleToAlivePlayers = false", "GhostVisibleToSpectators = true", "GhostVisibleToFreeCamPlayers = true",
                "[Controls]", "ToggleFreeCamKey = F8", "TogglePhotoModeKey = Z", "TogglePlayerControlKey = None",
                "FreeCamLookSensitivity = 1.5", "FreeCamMaxMouseDelta = 8", "FastMoveKey = LeftShift", "MoveUpKey = Space",
                "MoveDownKey = LeftControl", "FreeCamBaseMoveSpeed = 8", "FreeCamFastMoveMultiplier = 3",
                "FreeCamMinMoveSpeed = 1", "FreeCamMaxMoveSpeed = 50", "FreeCamMouseWheelSpeedStep = 1",
                "[Camera Locked Player Control]", "LockedPlayerTurnSensitivity = 3", "[Client]", "PhotoModeNightVision = 25"
            })
                Assert.Contains(line, file);

            Loader.Start(config: "[Controls]\nFreeCamLookSensitivity = 10\nToggleFreeCamKey = F6\n");

            Assert.Equal(5f, FreeCamLocalConfig.GetFreeCamLookSensitivity());
            Assert.Equal(KeyCode.F6, FreeCamLocalConfig.GetToggleFreeCamKey());
            Assert.Contains("FreeCamLookSensitivity = 5", File.ReadAllText(Loader.ConfigPath));
        }
    }
}
