/*
 * Starts a game through Loader and checks the FreeCam controls by running lines of keys, mouse and
 * wheel input through RunLine and reading the aim transform. F8 must move the aim under a rig
 * named AdvancedFreeCam_Rig without changing its world pose, and the second press must put it
 * back; leaving the level must undo it too. Flying, the fast key and the wheel are checked by
 * distances flown, which start from rest, hence the F8, empty line, F8 sequence before a measure.
 * The last test checks that a configured key locks the camera in place while the player turns.
 */
using Host;
using UnityEngine;
using Xunit;

namespace AdvancedFreeCam.Tests
{
    /// <summary>Toggling, flying, the wheel speed and the locked camera (jobs 2 to 5).</summary>
    public class FreeCamTests
    {
        [Fact]
        public void F8_PutsCameraAimUnderRigAtSamePose_AndF8AgainPutsItBack()
        {
            Game game = Loader.Start();
            Transform aim = game.Level.Aim.transform;
            // A turned parent and an offset, tilted local pose make the world pose differ from the
            // local one, so a reparent that kept only local values would fail the checks below.
            game.Level.AimParent.rotation = Quaternion.Euler(0f, 45f, 0f);
            aim.localPosition = new Vector3(0.1f, 0.2f, 0.3f);
            aim.localRotation = Quaternion.Euler(10f, 20f, 0f);
            Vector3 worldPosition = aim.position;
            Quaternion worldRotation = aim.rotation;

            game.RunLine("F8");
            Assert.Equal("AdvancedFreeCam_Rig", aim.parent!.name);
            Loader.Near(worldPosition, aim.position);
            Loader.Near(worldRotation, aim.rotation);

            game.RunLine("W mouse=3,2 *10");
            game.RunLine("F8");
            // The second F8 must restore the original parent and the exact local pose, even after
            // flying and turning, and must remove the rig.
            Assert.Same(game.Level.AimParent, aim.parent);
            Loader.Near(new Vector3(0.1f, 0.2f, 0.3f), aim.localPosition);
            Loader.Near(Quaternion.Euler(10f, 20f, 0f), aim.localRotation);
            Assert.False(Loader.RigExists());
        }

        [Fact]
        public void LeavingTheLevel_CleansUp()
        {
            Game game = Loader.Start();
            game.RunLine("F8");
            // The menu line leaves the level while FreeCam is on, so cleanup must log and restore
            // the aim's parent.
            game.RunLine("menu");

            Assert.Contains("FreeCam cleanup: Invalid game state", Loader.Log);
            Assert.Same(game.Level.AimParent, game.Level.Aim.transform.parent);
            Assert.False(Loader.RigExists());

            // Outside a level the key does nothing.
            game.RunLine("");
            game.RunLine("F8");
            // Pressing F8 outside a level leaves the aim under its original parent.
            Assert.Same(game.Level.AimParent, game.Level.Aim.transform.parent);
        }

        [Fact]
        public void Flying_MovesAlongYawOnly_TurnsWithCappedMouse_AndKeepsPlayerInputOff()
        {
            Game game = Loader.Start();
            // The aim itself is what flies; the name rig refers to it here.
            Transform rig = game.Level.Aim.transform;
            game.RunLine("F8");

            // One frame of a huge mouse move turns at most 8 × 1.5 degrees.
            game.RunLine("mouse=100,-100");
            game.RunLine("*60");
            // With the cap, 8 × 1.5 = 12, so the negative vertical move gives a pitch of 12 and
            // the horizontal move a yaw of 12, although the mouse asked for far more.
            Loader.Near(Quaternion.Euler(12f, 12f, 0f), rig.rotation);

            Vector3 start = rig.position;
            game.RunLine("W *30");
            Vector3 moved = rig.position - start;
            // The view is pitched 12 degrees, yet W must not change height, because moves follow
            // yaw only.
            Assert.Equal(0f, moved.y, 3);
            Loader.Near(Quaternion.Euler(0f, 12f, 0f) * Vector3.forward, moved.normalized);

            game.RunLine("*60");
            start = rig.position;
            game.RunLine("Space *10");
            Assert.True(rig.position.y > start.y + 0.5f);
            // Space raises the rig by more than 0.5 while x and z stay within 0.05.
            Loader.Near(new Vector3(start.x, rig.position.y, start.z), rig.position, 0.05f);

            // While flying, the player's input stays disabled by a positive timer, and the avatar
            // mesh is still shown.
            Assert.True(PlayerController.instance.inputDisableTimer > 0f);
            Assert.True(game.Level.Local.playerAvatarVisuals.meshParent.activeSelf);

            // Pitch stops at 89 degrees.
            game.RunLine("mouse=0,-8 *20");
            game.RunLine("*120");
            // After twenty lines of vertical input in the same direction as before and a settling
            // line, the pitch reads back as 89 to one decimal.
            Assert.Equal(89f, rig.rotation.eulerAngles.x, 1);
        }

        [Fact]
        public void FastMoveKey_MultipliesTheSpeed()
        {
            Game game = Loader.Start();
            Transform rig = game.Level.Aim.transform;
            game.RunLine("F8");
            Vector3 start = rig.position;
            game.RunLine("W *20");
            // This is the distance at normal speed over the same number of lines.
            float normal = (rig.position - start).magnitude;

            // Turning F8 off, running an empty line and turning F8 on again makes the second run
            // start from rest.
            game.RunLine("F8");
            game.RunLine("");
            game.RunLine("F8");
            start = rig.position;
            game.RunLine("W LeftShift *20");

            // LeftShift must make the distance exactly three times the normal one, to three
            // decimals.
            Assert.Equal(3f * normal, (rig.position - start).magnitude, 3);
        }

        [Fact]
        public void Wheel_StepsTheSpeed_WithinMinAndMax()
        {
            // The config sets a wheel step of 2 and a maximum of 11; one notch logs 10.0 and the
            // next logs 11.0, the configured maximum.
            Game game = Loader.Start(config: "[Controls]\nFreeCamMouseWheelSpeedStep = 2\nFreeCamMaxMoveSpeed = 11\n");
            Transform rig = game.Level.Aim.transform;
            game.RunLine("F8");
            game.RunLine("wheel=1");
            Assert.Contains("FreeCam speed: 10.0", Loader.Log);
            game.RunLine("wheel=1");
            Assert.Contains("FreeCam speed: 11.0", Loader.Log);
            float fast = Fly();
            // A large negative wheel value drives the speed down to its floor, which logs 1.0.
            game.RunLine("wheel=-20");
            Assert.Contains("FreeCam speed: 1.0", Loader.Log);
            // Distance scales with speed, so the flight at speed 1 must equal the flight at speed
            // 11 divided by 11.
            Assert.Equal(fast / 11f, Fly(), 3);

            // From rest, 20 frames forward.
            float Fly()
            {
                game.RunLine("F8");
                game.RunLine("");
                game.RunLine("F8");
                Vector3 start = rig.position;
                game.RunLine("W *20");
                return (rig.position - start).magnitude;
            }
        }

        [Fact]
        public void TogglePlayerControlKey_LocksTheCamera_WhileThePlayerTurns_ThenFlyingResumes()
        {
            // The config sets L as the lock key.
            Game game = Loader.Start(config: "[Controls]\nTogglePlayerControlKey = L\n");
            Transform aim = game.Level.Aim.transform;
            Transform player = PlayerController.instance.transform;
            game.RunLine("F8");
            game.RunLine("W *10");
            // After some flying, L locks the camera where it is.
            game.RunLine("L");
            Vector3 locked = aim.position;

            // With the camera locked, W and the mouse move reach the player instead.
            game.RunLine("W mouse=5,0 *2");
            game.RunLine("*10");
            // The aim must stay put, the player must turn to a yaw of 30 and its input timer must
            // be zero.
            Loader.Near(locked, aim.position);
            Loader.Near(Quaternion.Euler(0f, 30f, 0f), player.rotation);
            Assert.Equal(0f, PlayerController.instance.inputDisableTimer);

            // Pressing L again resumes flying: W moves the aim more than 0.3 along z, and the aim
            // is still under the rig.
            game.RunLine("L");
            game.RunLine("W *10");
            Assert.True(aim.position.z > locked.z + 0.3f);
            Assert.Equal("AdvancedFreeCam_Rig", aim.parent!.name);
        }
    }
}
