namespace AdvancedFreeCam.Core
{
    /// <summary>
    /// Disabled is the default. Both other states keep the rig and the reparented camera alive.
    /// </summary>
    internal enum FreeCamState
    {
        Disabled,
        Active,
        CameraLockedPlayerControl
    }
}
