/*
 * Bits for the control requests a Windows service accepts. Each member is one distinct bit, so
 * values combine with | and can be tested with HasFlag.
 */
using System;

namespace SelmeTix.Installation.Actions.Windows
{
    [Flags]
    public enum SERVICE_ACCEPT : uint
    {
        STOP                  = 0x00000001,
        PAUSE_CONTINUE        = 0x00000002,
        SHUTDOWN              = 0x00000004,
        PARAMCHANGE           = 0x00000008,
        NETBINDCHANGE         = 0x00000010,
        HARDWAREPROFILECHANGE = 0x00000020,
        POWEREVENT            = 0x00000040,
        SESSIONCHANGE         = 0x00000080
    }
}
