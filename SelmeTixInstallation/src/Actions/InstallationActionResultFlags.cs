/*
 * Bit flags on an action result; RequiresValidation is the only defined bit.
 */
using System;

namespace SelmeTix.Installation.Actions
{
    [Flags]
    public
    enum InstallationActionResultFlags
    {
        None               = 0,
        RequiresValidation = 1,
    }
}
