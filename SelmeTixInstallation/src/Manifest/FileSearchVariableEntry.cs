/*
 * FileSearchVariableEntry is a variable that describes a file search. Serialize writes the
 * SharedVariables.FileSearchVariable marker, the ID, the path (null as "") and the result type as
 * one byte, and the path also serves as the variable's internal value.
 */
namespace SelmeTix.Installation.Manifest
{
    using System;
    using System.IO;

    public class FileSearchVariableEntry : VariableEntryBase
    {
        public string Path { get; set; }
        public FileSearchVariableResultType Result { get; set; }

        public override void Serialize(BinaryWriter writer)
        {
            writer.Write(SharedVariables.FileSearchVariable);
            writer.Write(ID);
            writer.Write(Path ?? "");
            writer.Write((Byte)Result);
        }

        protected override string GetInternalValue()
        {
            return Path;
        }
    }
}
