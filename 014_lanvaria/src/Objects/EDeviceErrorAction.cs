namespace lanvaria.Objects
{
    public enum EDeviceErrorAction
    {
        /// <summary>
        /// The action to take after a device error; None is the default 0.
        /// </summary>
        None,
        RestartHAL,
        RestartServer,

        // The names the system settings (013) give them.
        none = None,
        restarthal = RestartHAL,
        restartserver = RestartServer
    }
}
