/*
 * Managed form of the Win32 SERVICE_DESCRIPTION structure; the description is marshalled as a
 * wide-character string pointer.
 */
using System;
using System.Runtime.InteropServices;

namespace SelmeTix.Installation.Actions.Windows
{
    public struct SERVICE_DESCRIPTION
    {
        [MarshalAs(UnmanagedType.LPWStr)]
        public String lpDescription;
    };
}
