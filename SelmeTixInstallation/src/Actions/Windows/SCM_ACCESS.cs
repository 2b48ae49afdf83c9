/*
 * Access-right bits for the Windows Service Control Manager, as a uint flags enum that can be
 * combined with |. The GENERIC_* entries are combined masks rather than single bits. GENERIC_ALL
 * has the same value as SC_MANAGER_ALL_ACCESS, so ToString may print either name.
 */
using System;

namespace SelmeTix.Installation.Actions.Windows
{
    [Flags]
    public enum SCM_ACCESS : uint
    {
        SC_MANAGER_CONNECT              = 0x00001u,
        SC_MANAGER_CREATE_SERVICE       = 0x00002u,
        SC_MANAGER_ENUMERATE_SERVICE    = 0x00004u,
        SC_MANAGER_LOCK                 = 0x00008u,
        SC_MANAGER_QUERY_LOCK_STATUS    = 0x00010u,
        SC_MANAGER_MODIFY_BOOT_CONFIG   = 0x00020u,
        SC_MANAGER_ALL_ACCESS           = 0xF003Fu,

        GENERIC_READ                    = 0x20014u,
        GENERIC_WRITE                   = 0x20022u,
        GENERIC_EXECUTE                 = 0x20009u,
        GENERIC_ALL                     = 0xF003Fu,
    }
}
