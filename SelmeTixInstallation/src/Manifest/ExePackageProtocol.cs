using System.Security.Cryptography;
using SelmeTix.Installation.Actions;
using SelmeTix.Installation.Package;

namespace SelmeTix.Installation.Manifest
{
    /// <summary>
    /// Defines how the result of a bundled executable is interpreted.
    /// </summary>
    public enum ExePackageProtocol
    {
        /// <summary>
        /// The executable is expected to return a non-negative value on success and a negative value from 
        /// an unexpected failure.
        /// </summary>
        ReturnCode = 0,

        /// <summary>
        /// The executable is expected to implement the API defined by the Microsoft Burn engine.
        /// </summary>
        Burn = 1,
    }
}
