/*
 * PrimaryExecutableSerializationInfo writes the primary-executable action as a UInt16 type ID
 * followed by the file name and the arguments, writing a null string as "".
 */
namespace SelmeTix.Installation.Manifest
{
    using System;
    using System.IO;
    using SelmeTix.Installation.Actions;
    using SelmeTix.Installation.Conditional;

    public class PrimaryExecutableSerializationInfo : ISerializableAction
    {
        public string FileName { get; private set; }
        public string Arguments { get; private set; }

        public PrimaryExecutableSerializationInfo(string fileName, string arguments)
        {
            FileName = fileName;
            Arguments = arguments;
        }

        public void Serialize(BinaryWriter writer)
        {
            writer.Write((UInt16)ManifestActionTypeID.PrimaryExecutable);
            writer.Write(FileName ?? "");
            writer.Write(Arguments ?? "");
        }
    }
}
