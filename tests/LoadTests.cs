/*
 * The plug-in is started once with no config and once with an edited one. The tests check that
 * every entry is written with its default, that an out-of-range value is clamped and saved back,
 * and that a valid key is read. They also check that each type in the plug-in assembly with a
 * Prefix or Postfix method is patched under the plug-in's Harmony id.
 */
using System.IO;
using System.Linq;
using HarmonyLib;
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

            // A sensitivity of 10 is out of range and is clamped to 5 both in memory and in the
            // rewritten file, while F6 is valid and kept.
            Loader.Start(config: "[Controls]\nFreeCamLookSensitivity = 10\nToggleFreeCamKey = F6\n");

            Assert.Equal(5f, FreeCamLocalConfig.GetFreeCamLookSensitivity());
            Assert.Equal(KeyCode.F6, FreeCamLocalConfig.GetToggleFreeCamKey());
            Assert.Contains("FreeCamLookSensitivity = 5", File.ReadAllText(Loader.ConfigPath));
        }

        [Fact]
        public void Awake_AppliesEveryPatchClass()
        {
            Loader.Start();
            // This gathers the declaring type of every prefix and postfix owned by the plug-in's
            // id, across all patched methods.
            var applied = Harmony.GetAllPatchedMethods()
                .Select(Harmony.GetPatchInfo)
                .SelectMany(info => info.Prefixes.Concat(info.Postfixes))
                .Where(patch => patch.owner == Loader.Guid)
                .Select(patch => patch.PatchMethod.DeclaringType)
                .ToHashSet();
            // Any type with a method named Prefix or Postfix, at any access level, counts as a
            // patch class and must be in that set.
            var patchClasses = typeof(global::AdvancedFreeCam.AdvancedFreeCam).Assembly.GetTypes()
                .Where(t => t.GetMethod("Prefix", AccessTools.all) != null || t.GetMethod("Postfix", AccessTools.all) != null);

            Assert.All(patchClasses, t => Assert.Contains(t, applied));
            Assert.Contains("has loaded!", Loader.Log);
        }
    }
}
