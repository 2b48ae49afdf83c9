using SelmeTix.WebFrontend;
using System.IO;

namespace SelmeTix.Installation.Package
{
    /// <summary>
    /// Header at the start of a package: engine version, platform, and the sizes of the product
    /// info and manifest chunks that follow it (each size counts the chunk's 2-byte ID).
    /// </summary>
    public class INDHeader
    {
        public ushort EngineVersion { get; private set; }
        public ProductPlatform Platform { get; private set; }
        public uint ProductInfoSize { get; set; }
        public ulong ManifestSize { get; set; }

        public INDHeader(ushort engineVersion, ProductPlatform platform)
        {
            EngineVersion = engineVersion;
            Platform = platform;
        }

        public INDHeader(BinaryReader rdr)
        {
            EngineVersion = rdr.ReadUInt16();
            Platform = (ProductPlatform)rdr.ReadInt32();
            ProductInfoSize = rdr.ReadUInt32();
            ManifestSize = rdr.ReadUInt64();
        }

        public void Serialize(BinaryWriter writer)
        {
            writer.Write(EngineVersion);
            writer.Write((int)Platform);
            writer.Write(ProductInfoSize);
            writer.Write(ManifestSize);
        }
    }
}
