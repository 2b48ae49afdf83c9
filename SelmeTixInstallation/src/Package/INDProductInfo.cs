/*
 * Holds a package's product details and moves them to and from a binary stream. Serialize and
 * Deserialize must change together, since a field added to only one of them shifts every later
 * read. Each string is written with BinaryWriter's length prefix, which ReadString uses to find
 * where the string ends.
 */
using SelmeTix.Installation.Manifest;
using System;
using System.IO;

namespace SelmeTix.Installation.Package
{
    /// <summary>
    /// Product details as stored in the ProductInfo chunk of a package. Deserialize reads the
    /// fields in the order Serialize writes them; a missing link is written as an empty string.
    /// </summary>
    public class INDProductInfo : IReadOnlyProductInfo
    {
        public Version Version { get; set; }
        public string DisplayName { get; set; }
        public Uri HelpLink { get; set; }
        public string HelpTelephone { get; set; }
        public Uri InfoAboutLink { get; set; }
        public Uri UpdateInfoLink { get; set; }
        public string Comments { get; set; }
        public string Contact { get; set; }
        public ProductCompressionType Compression { get; set; }
        public InstallationHive DefaultHive { get; set; }
        public string CompanyName { get; set; }

        public void Serialize(BinaryWriter writer)
        {
            // Version has no fallback, so it must be set before Serialize; Version.Parse on the
            // reading side expects text in the form ToString gives, such as 1.2.3.4.
            writer.Write(Version.ToString());
            writer.Write(DisplayName ?? "");
            writer.Write(HelpLink?.ToString() ?? "");
            writer.Write(HelpTelephone ?? "");
            writer.Write(InfoAboutLink?.ToString() ?? "");
            writer.Write(UpdateInfoLink?.ToString() ?? "");
            writer.Write(Comments ?? "");
            writer.Write(Contact ?? "");
            // Both enums are narrowed to one byte each, so their values must stay within 0-255 to
            // round-trip.
            writer.Write((byte)Compression);
            writer.Write((byte)DefaultHive);
            writer.Write(CompanyName ?? "");
        }

        public void Deserialize(BinaryReader rdr)
        {
            // Version.Parse throws on malformed text, so a damaged chunk fails here before any
            // later field is read.
            Version = Version.Parse(rdr.ReadString());
            DisplayName = rdr.ReadString();
            HelpLink = rdr.ReadUriFromString();
            HelpTelephone = rdr.ReadString();
            InfoAboutLink = rdr.ReadUriFromString();
            UpdateInfoLink = rdr.ReadUriFromString();
            Comments = rdr.ReadString();
            Contact = rdr.ReadString();
            Compression = (ProductCompressionType)rdr.ReadByte();
            DefaultHive = (InstallationHive)rdr.ReadByte();
            CompanyName = rdr.ReadString();
        }
    }
}
