namespace SelmeTix.Installation.Actions.Windows
{
    /// <summary>
    /// Current state of a Windows service, as reported in SERVICE_STATUS.dwCurrentState.
    /// </summary>
    public enum SERVICE_STATE : uint
    {
        STOPPED          = 0x00000001,
        START_PENDING    = 0x00000002,
        STOP_PENDING     = 0x00000003,
        RUNNING          = 0x00000004,
        CONTINUE_PENDING = 0x00000005,
        PAUSE_PENDING    = 0x00000006,
        PAUSED           = 0x00000007,
    }
}
