/*
 * Holds the seven host-set permission and ghost-visibility flags as one value. ApplyToRuntime
 * copies all of them onto a FreeCamConfig together, so the runtime config never mixes old and new
 * flags.
 */
namespace AdvancedFreeCam.Config
{
    /// <summary>
    /// The room's rules as read from the room properties, applied to the runtime config in one
    /// step.
    /// </summary>
    internal sealed class FreeCamConfigSnapshot
    {
        internal bool AllowHostAliveFreeCam { get; set; }
        internal bool AllowClientAliveFreeCam { get; set; }
        internal bool AllowClientDeadFreeCam { get; set; }
        internal bool AllowHostForceDisable { get; set; }
        internal bool GhostVisibleToAlivePlayers { get; set; }
        internal bool GhostVisibleToSpectators { get; set; }
        internal bool GhostVisibleToFreeCamPlayers { get; set; }

        /// <summary>
        /// Every flag is overwritten, including those still false, so a snapshot with a setter left
        /// unset switches that option off.
        /// </summary>
        internal void ApplyToRuntime(FreeCamConfig config)
        {
            config.AllowHostAliveFreeCam = AllowHostAliveFreeCam;
            config.AllowClientAliveFreeCam = AllowClientAliveFreeCam;
            config.AllowClientDeadFreeCam = AllowClientDeadFreeCam;
            config.AllowHostForceDisable = AllowHostForceDisable;
            config.GhostVisibleToAlivePlayers = GhostVisibleToAlivePlayers;
            config.GhostVisibleToSpectators = GhostVisibleToSpectators;
            config.GhostVisibleToFreeCamPlayers = GhostVisibleToFreeCamPlayers;
        }
    }
}
