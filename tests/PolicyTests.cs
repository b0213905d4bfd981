/*
 * F8 is run against pairings of role, life state, host config and room properties. FreeCam must
 * turn on exactly when allowed, and every refusal must be logged. Offline, the host config
 * decides, so AllowHostAliveFreeCam = false blocks only the alive player. A client is refused in
 * the cases shown when the room has no config, a version other than 1, or a value that is not a
 * boolean.
 */
using Host;
using Xunit;

namespace AdvancedFreeCam.Tests
{
    /// <summary>Who may turn FreeCam on: host or client, alive or dead, and the room's rules.</summary>
    public class PolicyTests
    {
        [Theory]
        [InlineData(null, "", "AllowHostAliveFreeCam = false", false, false)]
        [InlineData(null, "", "AllowHostAliveFreeCam = false", true, true)]
        [InlineData("host", "", "", false, true)]
        [InlineData("client", "", "", true, false)]
        [InlineData("client", "room=afc_cfg_ver:1", "", false, false)]
        [InlineData("client", "room=afc_cfg_ver:1,afc_c_alive:true", "", false, true)]
        [InlineData("client", "room=afc_cfg_ver:1,afc_c_dead:false", "", true, false)]
        [InlineData("client", "room=afc_cfg_ver:2,afc_c_alive:true", "", false, false)]
        [InlineData("client", "room=afc_c_alive:true", "", false, false)]
        [InlineData("client", "room=afc_cfg_ver:1,afc_c_alive:yes", "", false, false)]
        public void F8_FollowsThePolicy(string? room, string roomRules, string hostConfig, bool dead, bool allowed)
        {
            Game game = Loader.Start(room, "[Host]\n" + hostConfig + "\n");
            game.RunLine(roomRules);
            if (dead)
                game.RunLine("death");
            game.RunLine("F8");

            Assert.Equal(allowed, game.Level.Aim.transform.parent!.name == "AdvancedFreeCam_Rig");
            Assert.Equal(!allowed, Loader.Log.Contains("FreeCam denied by policy"));
        }
    }
}
