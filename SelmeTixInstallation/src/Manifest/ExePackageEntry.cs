/*
 * ExePackageEntry describes an executable package from the manifest and turns it into one
 * serializable action. ToSerializableActions parses the install and detect conditions and requires
 * an uninstall command unless the package is Permanent. It then packages the source file and
 * returns a SerializationInfo that carries the entry and the file's hash code. Every failure,
 * thrown exceptions included, is recorded in BuildState and yields an empty array.
 * SerializationInfo writes the package fields in a fixed binary order.
 */
namespace SelmeTix.Installation.Manifest
{
    using System;
    using System.IO;
    using System.Text;
    using SelmeTix.Installation.Actions;

    public class ExePackageEntry : IManifestAction
    {
        public string SourceFile { get; set; }
        public string DisplayName { get; set; } = "";
        public ExePackageProtocol Protocol { get; set; }
        public bool Vital { get; set; } = true;
        /// <summary>
        /// By default this refers to the same array instance as
        /// ExePackageAction.DefaultSuccessReturnCodes.
        /// </summary>
        public int[] SuccessReturnCodes { get; set; } = SelmeTix.Installation.Actions.ExePackageAction.DefaultSuccessReturnCodes;
        public bool Permanent { get; set; }
        public bool RunElevated { get; set; }
        public string InstallCondition { get; set; }
        public string DetectCondition { get; set; }
        public string InstallCommand { get; set; }
        public string UninstallCommand { get; set; }
        public string RepairCommand { get; set; }
        public string ID { get; set; }

        public ISerializableAction[] ToSerializableActions(IPlatformManifest manifest, BuildState state)
        {
            try
            {
                // The conditions and the uninstall rule are checked before the file is packaged,
                // so invalid input skips the packaging work.
                if (!VerifyCondition(manifest, InstallCondition, state))
                {
                    state.AddError(new BuildError(manifest, this, "Invalid installation condition."));
                    return new ISerializableAction[0];
                }

                if (!VerifyCondition(manifest, DetectCondition, state))
                {
                    state.AddError(new BuildError(manifest, this, "Invalid detect condition."));
                    return new ISerializableAction[0];
                }

                if(string.IsNullOrWhiteSpace(UninstallCommand) && !Permanent)
                {
                    state.AddError(new BuildError(manifest, this, "A non-permanent ExePackage must contain an uninstall command."));
                    return new ISerializableAction[0];
                }

                // When PackageFile returns false, no error is added here and control falls through
                // to the empty result.
                if (FileEntry.PackageFile(manifest, this, SourceFile, state, out int fileHashCode))
                {
                    return new ISerializableAction[] { new SerializationInfo(this, fileHashCode) };
                }
            }
            catch (Exception ex)
            {
                // An exception is reported as two errors: a generic packaging message and then the
                // full exception text.
                state.AddError(new BuildError(manifest, this, $"File '{SourceFile}' could not be packaged. Make sure it exists."));
                state.AddError(new BuildError(manifest, this, ex.ToString()));
            }
            return new ISerializableAction[0];
        }

        private bool VerifyCondition(IPlatformManifest manifest, string condition, BuildState state)
        {
            // A missing or whitespace-only condition counts as valid and is not parsed.
            if (string.IsNullOrWhiteSpace(condition))
            {
                return true;
            }

            var parser = new Conditional.ExpressionParser();
            // The condition text is fed to the parser as UTF-8 bytes; each parse error is copied
            // into the build state before IsValidExpression decides the result.
            var expr = parser.Parse(new MemoryStream(Encoding.UTF8.GetBytes(condition)));
            foreach (var err in expr.Errors)
            {
                state.AddError(new BuildError(manifest, this, err.Message));
            }
            return expr.IsValidExpression;
        }

        /// <summary>
        /// Contains all the serialized information for a single custom action.
        /// </summary>
        private class SerializationInfo : ISerializableAction
        {
            private ExePackageEntry PackageInfo { get; set; }
            private int FileHashCode { get; set; }

            public SerializationInfo(ExePackageEntry pkgInfo, int fileIDHashCode)
            {
                PackageInfo = pkgInfo;
                FileHashCode = fileIDHashCode;
            }

            /// <summary>
            /// Outputs all the information necessary for a single ExePackageAction.
            /// </summary>
            public void Serialize(BinaryWriter writer)
            {
                // The field order and types below form the binary layout: UInt16 type ID, ID, int
                // hash, int protocol, five strings, three bools, then the return codes.
                writer.Write((UInt16)ManifestActionTypeID.ExePackage);
                // ID must be non-null here, because BinaryWriter.Write(string) throws on null,
                // unlike the optional strings below that fall back to "".
                writer.Write(PackageInfo.ID);
                writer.Write(FileHashCode);
                writer.Write((int)PackageInfo.Protocol);
                writer.Write(PackageInfo.DetectCondition ?? "");
                writer.Write(PackageInfo.InstallCommand ?? "");
                writer.Write(PackageInfo.InstallCondition ?? "");
                writer.Write(PackageInfo.RepairCommand ?? "");
                writer.Write(PackageInfo.UninstallCommand ?? "");
                writer.Write(PackageInfo.DisplayName ?? "");
                writer.Write(PackageInfo.RunElevated);
                writer.Write(PackageInfo.Permanent);
                writer.Write(PackageInfo.Vital);
                // A null code array falls back to the defaults, so the count prefix always has an
                // array to describe.
                var successCodes = PackageInfo.SuccessReturnCodes ?? SelmeTix.Installation.Actions.ExePackageAction.DefaultSuccessReturnCodes;
                // Written as an int count followed by each code as an int; the defaults, for
                // example, are written as their length and then their values.
                writer.Write(successCodes.Length);
                foreach (var code in successCodes)
                {
                    writer.Write(code);
                }
            }
        }
    }
}
