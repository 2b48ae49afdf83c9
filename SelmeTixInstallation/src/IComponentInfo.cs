/*
 * Describes a component by its GUID and a directory string.
 */
using System;

namespace SelmeTix.Installation
{
    public
    interface IComponentInfo
    {
        Guid Guid { get; }
        string Directory { get; }
    }
}
