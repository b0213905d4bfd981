/*
 * These tests cover the Photon player and room properties the plug-in exchanges, and the pose
 * event it sends and accepts. A client marks itself with afc_mod and afc_ver once per room stay,
 * and a host writes its config into afc_ room keys. Room rules with a new config version leave the
 * client's stored rules as they were, yet F8 is denied. Poses go out as event 72 only to players
 * flagged with the mod, and they are stored only when every field parses.
 */
using System.Linq;
using AdvancedFreeCam.Config;
using AdvancedFreeCam.Ghost;
using Host;
using Photon.Pun;
using Xunit;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace AdvancedFreeCam.Tests
{
    /// <summary>Handshake, room rules and the ghost event (jobs 11 to 13).</summary>
    public class NetworkTests
    {
        /// <summary>
        /// Every pose payload starts with this prefix, and GhostTests builds its payloads from it
        /// too.
        /// </summary>
        internal const string Tag = "Brimenix.AdvancedFreeCam:GhostState";

        [Fact]
        public void Handshake_IsSetOncePerRoomStay()
        {
            Game game = Loader.Start("client");
            game.RunLine("");
            Assert.Equal(true, PhotonNetwork.LocalPlayer!.CustomProperties["afc_mod"]);
            Assert.Equal(101, PhotonNetwork.LocalPlayer.CustomProperties["afc_ver"]);

            // Clearing the properties in the same room must not make them be written again;
            // leaving the room and coming back does.
            PhotonNetwork.LocalPlayer.CustomProperties.Clear();
            game.RunLine("");
            Assert.Empty(PhotonNetwork.LocalPlayer.CustomProperties);

            var room = PhotonNetwork.CurrentRoom;
            PhotonNetwork.CurrentRoom = null;
            game.RunLine("");
            PhotonNetwork.CurrentRoom = room;
            game.RunLine("");
            Assert.Equal(101, PhotonNetwork.LocalPlayer.CustomProperties["afc_ver"]);
        }

        [Fact]
        public void Host_PushesItsConfigToTheRoom()
        {
            Game game = Loader.Start("host", "[Host]\nAllowClientAliveFreeCam = true\nGhostVisibleToSpectators = false\n");
            game.RunLine("");
            Hashtable props = PhotonNetwork.CurrentRoom!.CustomProperties;

            // Keys absent from the config keep their defaults, so only afc_c_alive and afc_g_spec
            // differ from a fresh config's values.
            Assert.Equal(1, props["afc_cfg_ver"]);
            Assert.Equal(true, props["afc_h_alive"]);
            Assert.Equal(true, props["afc_c_alive"]);
            Assert.Equal(true, props["afc_c_dead"]);
            Assert.Equal(true, props["afc_force"]);
            Assert.Equal(false, props["afc_g_alive"]);
            Assert.Equal(false, props["afc_g_spec"]);
            Assert.Equal(true, props["afc_g_fc"]);
        }

        [Fact]
        public void Client_KeepsItsRules_WhenTheRoomConfigVersionChanges()
        {
            Game game = Loader.Start("client");
            game.RunLine("room=afc_cfg_ver:1,afc_c_alive:true");
            game.RunLine("room=afc_cfg_ver:2,afc_c_alive:false");
            Assert.True(FreeCamConfig.Instance.AllowClientAliveFreeCam);

            game.RunLine("F8");
            Assert.Contains("FreeCam denied by policy", Loader.Log);
        }

        [Fact]
        public void Pose_GoesToPlayersWithTheMod_AndOffSendsInactive()
        {
            Game game = Loader.Start("host");
            game.RunLine("F8");
            // Turning FreeCam on sends an active pose from actor 1 at height 1.5; turning it off
            // sends an inactive pose at the origin.
            Assert.Contains($"[Photon] event 72 to actor 2: {Tag},1,1,True,0,1.5,0,0,0,0,1", Loader.Log);

            game.RunLine("");
            game.RunLine("F8");
            Assert.Contains($"[Photon] event 72 to actor 2: {Tag},1,1,False,0,0,0,0,0,0,1", Loader.Log);

            // Counts event 72 entries so far; after the remote player drops the mod flag, toggling
            // and moving must add none.
            int sent = Loader.Log.Split("event 72").Length;
            game.RemotePlayer!.CustomProperties["afc_mod"] = false;
            game.RunLine("");
            game.RunLine("F8");
            game.RunLine("W *3");
            Assert.Equal(sent, Loader.Log.Split("event 72").Length);
        }

        [Theory]
        [InlineData(Tag + ",1,2,true,1.0,2.0,3.0,0.0,0.0,0.0,1.0", true)]
        [InlineData(Tag + ",1,2,true,1.0,2.0,3.0,0.0,0.0,0.0", false)]
        [InlineData("Other:GhostState,1,2,true,1.0,2.0,3.0,0.0,0.0,0.0,1.0", false)]
        [InlineData(Tag + ",2,2,true,1.0,2.0,3.0,0.0,0.0,0.0,1.0", false)]
        [InlineData(Tag + ",1,2,true,1,2.0,3.0,0.0,0.0,0.0,1.0", false)]
        [InlineData(Tag + ",1,2,1,1.0,2.0,3.0,0.0,0.0,0.0,1.0", false)]
        public void ReceivedPose_IsStoredOnlyWhenWellFormed(string payload, bool stored)
        {
            // Only the first payload is well formed. The others lack the last number, use another
            // tag, put 2 where 1 is required, write 1 for a float, or give 1 as the active flag.
            Game game = Loader.Start("host");
            game.RunLine("recv=" + payload);

            Assert.Equal(stored, FreeCamGhostRegistry.TryGet(2, out FreeCamGhostState state));
            Assert.True(!stored || state.Position.x == 1f && state.IsActive);
        }
    }
}
