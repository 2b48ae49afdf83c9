/*
 * Contract for objects that write themselves to a BinaryWriter.
 */
using System.IO;

namespace SelmeTix.Installation.Manifest
{
    public interface ISerializableAction
    {
        void Serialize( BinaryWriter writer );
    }
}
