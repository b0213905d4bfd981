/*
 * Holds the free-camera permission and ghost-visibility switches in one shared instance. The
 * private constructor keeps Instance the only object. Every switch defaults to true except
 * client-alive free camera and ghost visibility to alive players.
 */
namespace AdvancedFreeCam.Config
{
    internal sealed class FreeCamConfig
    {
        internal static FreeCamConfig Instance { get; } = new FreeCamConfig();

        internal bool AllowHostAliveFreeCam { get; set; } = true;

        internal bool AllowClientDeadFreeCam { get; set; } = true;

        internal bool AllowClientAliveFreeCam { get; set; }

        internal bool AllowHostForceDisable { get; set; } = true;

        internal bool GhostVisibleToSpectators { get; set; } = true;

        internal bool GhostVisibleToFreeCamPlayers { get; set; } = true;
        internal bool GhostVisibleToAlivePlayers { get; set; }

        private FreeCamConfig()
        {
        }
    }
}
