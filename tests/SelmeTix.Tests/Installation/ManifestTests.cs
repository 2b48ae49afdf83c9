/*
 * Tests the installation manifest pipeline: product XML with preprocessor definitions is loaded
 * into a platform manifest, checked for validation errors, its variable strings are expanded, and
 * it is built into a deployment package that is then read back. xUnit creates a new class instance
 * for each test, so every test gets its own temporary directory from the field initializer, and
 * Dispose deletes it. That directory is also the value of the SourceDir definition, so file
 * sources resolve inside it. Several tests change the shared product XML by string replacement to
 * inject specific faults, and the build tests write the source files first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using SelmeTix.Installation;
using SelmeTix.Installation.Manifest;
using SelmeTix.Installation.Package;
using SelmeTix.WebFrontend;
using Xunit;

namespace SelmeTix.Tests.Installation
{
    public class ManifestTests : IDisposable
    {
        /// <summary>
        /// The same GUID is used by the component and by the feature's ComponentRef, which is what
        /// links the two; the build-error test also builds its expected message from it.
        /// </summary>
        private const string ComponentGuid = "de67fc40-4f1a-4ad0-8e9a-a752b46c60f3";
        /// <summary>
        /// The @(Version) and @(SourceDir) references are filled from the definitions in Load;
        /// other tests' Replace calls depend on exact substrings of this text, such as
        /// "DisplayName='Sample' " with its trailing space.
        /// </summary>
        private const string ProductXml = @"<Product Platform='WindowsPC' Version='@(Version)' DisplayName='Sample' CompanyName='SelmeTix'
      Compression='GZip' HelpLink='https://help.example.invalid/'>
  <Variables>
    <FileSearchVariable ID='ShellFound' Path='/bin/sh' Result='Exists' />
    <RegistrySearchVariable ID='Previous' Hive='HKCU' Key='Software\SelmeTix' Value='InstallLocation' Result='Value' />
  </Variables>
  <Directories><DirectoryRef ID='InstallDir'><Directory ID='ProductDir' Name='Product1' /></DirectoryRef></Directories>
  <Components>
    <Component Guid='" + ComponentGuid + @"' Directory='ProductDir'>
      <File ID='App' Source='@(SourceDir)/app.sh' IsPrimaryExecutable='true' />
      <File ID='Readme' Source='@(SourceDir)/readme.txt' />
    </Component>
  </Components>
  <Features>
    <Feature ID='Main' DisplayName='Main feature' Guid='540a1aa9-c2a7-4e20-a388-27c7a96ad942'><ComponentRef Guid='" + ComponentGuid + @"' /></Feature>
  </Features>
  <Dependencies><INDPackage ID='Runtime' ProductID='0' /></Dependencies>
</Product>";

        /// <summary>
        /// A random name under the temp path keeps each test instance's files apart from every
        /// other instance's.
        /// </summary>
        private readonly string m_dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

        public void Dispose()
        {
            // The recursive delete also removes the source files the build tests wrote.
            Directory.Delete(m_dir, true);
        }

        private static KeyValuePair<string, string> Def(string name, string value)
        {
            return new KeyValuePair<string, string>(name, value);
        }

        private IPlatformManifest Load(string xml)
        {
            // Version "1.2" is expected to load as Version(1, 2, 0, 0); SourceDir set to m_dir
            // turns "@(SourceDir)/app.sh" into a path inside the temporary directory.
            var options = new ManifestOptions { PreprocessorDefinitions = new[] { Def("Version", "1.2"), Def("SourceDir", m_dir) } };
            return InstallationManifest.Load(new[] { XDocument.Parse(xml) }, options);
        }

        [Fact]
        public void LoadsProductVariablesDirectoriesComponentsFeaturesAndDependencies()
        {
            IPlatformManifest manifest = Load(ProductXml);

            Assert.Empty(manifest.ManifestErrors);
            ProductEntry product = manifest.Product;
            Assert.Equal(ProductPlatform.WindowsPC, product.Platform);
            Assert.Equal(new Version(1, 2, 0, 0), product.Info.Version);
            // Variables are expected in declaration order, whatever their element type.
            Assert.Equal(new[] { "ShellFound", "Previous" }, product.Variables.Select(v => v.ID));
            Assert.True(product.Directories.TryGetDirectory("ProductDir", out DirectoryEntry dir));
            // The enclosing DirectoryRef supplies the parent ID of the Directory nested in it.
            Assert.Equal("InstallDir", dir.ParentID);
            ComponentEntry component = Assert.Single(product.Components);
            FileEntry[] files = component.Actions.Cast<FileEntry>().ToArray();
            Assert.Equal(new[] { "App", "Readme" }, files.Select(f => f.ID));
            // The expected value is built with Path.Combine, so the loaded source must be in that
            // form rather than the raw "/"-joined text.
            Assert.Equal(Path.Combine(m_dir, "app.sh"), files[0].Source);
            Assert.True(files[0].IsPrimaryExecutable);
            Assert.Equal(component.Guid, Assert.Single(Assert.Single(product.Features).Components));
            // The INDPackage element is expected to load as a package entry that keeps ProductID
            // 0.
            Assert.Equal(0, Assert.IsType<SelmeTixPackageEntry>(Assert.Single(product.Dependencies)).ProductID);
        }

        [Fact]
        public void ReportsTheErrorsOfABrokenManifest()
        {
            // Each Replace injects one fault. Replacing the Readme file's ID with Colour causes
            // two errors: an unknown attribute and a file with no ID.
            string xml = ProductXml.Replace("DisplayName='Sample' ", "")
                .Replace("<File ID='Readme'", "<File Colour='red'")
                .Replace("Name='Product1'", "Name='Product1' ID2='x'")
                .Replace("@(SourceDir)/app.sh", "@(Missing)/app.sh")
                .Replace("<Feature ID='Main' ", "<Feature ");

            string[] errors = Load(xml).ManifestErrors.Select(e => e.Message).ToArray();

            // All errors are collected rather than stopping at the first, and they follow document
            // order: product, directory, the App source, the Readme file, then the feature.
            Assert.Equal(new[]
            {
                "A product must have a valid display name.",
                "Unknown attribute 'ID2'.",
                "Invalid preprocessor definition '@(Missing)/app.sh':\nUndefined variable 'Missing'.",
                "Unknown attribute 'Colour'.",
                "Files must have an ID.",
                "Features must have an ID.",
            }, errors);
        }

        [Fact]
        public void PreprocessesDefinitionsAndReportsAnUndefinedOne()
        {
            // Full refers to Name and Ver, which are defined after it, so references are resolved
            // by lookup and not in definition order.
            var options = new ManifestOptions { PreprocessorDefinitions = new[] { Def("Full", "@(Name) @(Ver)"), Def("Name", "Sample"), Def("Ver", "2.0") } };
            ManifestPreprocessor preprocessor = options.CreatePreprocessor();

            // Only @(...) references are expanded; $(InstallDir) passes through untouched for the
            // variable parser.
            Assert.Equal("Sample 2.0 in $(InstallDir)", preprocessor.Preprocess("@(Full) in $(InstallDir)"));
            // An undefined reference throws instead of returning a partly expanded string.
            ManifestException ex = Assert.Throws<ManifestException>(() => preprocessor.Preprocess("@(Name)-@(Nope)"));
            Assert.Contains("Undefined variable 'Nope'.", ex.Message);
        }

        /// <summary>
        /// "$(Bin)/app" expands in steps: $(Root)/bin/app, then /opt/$(Name)/bin/app, then
        /// /opt/Sample/bin/app. A "$" not followed by "(" is kept literally. Loop and Again refer
        /// to each other, which is reported as a cycle.
        /// </summary>
        [Theory]
        [InlineData("$(Bin)/app", true, "/opt/Sample/bin/app")]
        [InlineData("5$ or $x", true, "5$ or $x")]
        [InlineData("$(Loop)", false, "Variable 'Loop' refers to itself.")]
        [InlineData("$(Bin", false, "Missing ')' after '$(' in '$(Bin'.")]
        [InlineData("$(2nd)", false, "Invalid variable name '2nd' in '$(2nd)'.")]
        public void ExpandsVariablesRecursivelyAndReportsBadReferences(string s, bool parsed, string expected)
        {
            var variables = new Dictionary<string, IReadOnlyInstallationVariable>();
            foreach (var v in new[] { Def("Bin", "$(Root)/bin"), Def("Root", "/opt/$(Name)"), Def("Name", "Sample"), Def("Loop", "$(Again)"), Def("Again", "x$(Loop)") })
            {
                variables[v.Key] = new ReadOnlyStringInstallationVariableValue(v.Key, v.Value);
            }
            string error = null;

            // The error callback keeps the last message; result is checked only when TryParse
            // succeeds, and error only when it fails.
            Assert.Equal(parsed, new VariableStringParser(variables).TryParse(s, '$', out string result, (name, message) => error = message));
            Assert.Equal(expected, parsed ? result : error);
        }

        [Fact]
        public void ReportsBuildErrorsAndWritesNoPackage()
        {
            File.WriteAllText(Path.Combine(m_dir, "app.sh"), "app");
            // The component points at an undefined directory, and readme.txt has not been written,
            // so two errors are expected.
            IPlatformManifest manifest = Load(ProductXml.Replace("Directory='ProductDir'", "Directory='NoSuchDir'"));
            var package = new MemoryStream();

            BuildState state = manifest.BuildDeployment(package);

            Assert.False(state.Succeeded);
            // A failed build leaves the output stream empty.
            Assert.Equal(0, package.Length);
            // Sorted because the order of build errors is not part of what this test checks.
            Assert.Equal(new[]
            {
                "Component " + ComponentGuid + " has an invalid directory 'NoSuchDir'.",
                "File '" + Path.Combine(m_dir, "readme.txt") + "' could not be found.",
            }, state.Errors.Select(e => e.Message).OrderBy(m => m));

            // Directories whose parents loop back are reported, not walked forever.
            File.WriteAllText(Path.Combine(m_dir, "readme.txt"), "readme");
            // LoopA's parent is LoopB and LoopB's parent is LoopA; readme.txt now exists, so the
            // cycle is the only error.
            state = Load(ProductXml.Replace("<Directories>", "<Directories><DirectoryRef ID='LoopB'><Directory ID='LoopA' Name='a' /></DirectoryRef><DirectoryRef ID='LoopA'><Directory ID='LoopB' Name='b' /></DirectoryRef>")).BuildDeployment(package);
            Assert.Equal("Directory 'LoopB' has a circular parent chain through 'LoopA'.", Assert.Single(state.Errors).Message);
            Assert.Equal(0, package.Length);
        }

        [Fact]
        public void BuildsAPackageWhoseHeaderProductInfoAndFileTableReadBack()
        {
            File.WriteAllText(Path.Combine(m_dir, "app.sh"), "#!/bin/sh\necho app\n");
            File.WriteAllText(Path.Combine(m_dir, "readme.txt"), "Sample readme");
            IPlatformManifest manifest = Load(ProductXml);
            var package = new MemoryStream();

            BuildState state = manifest.BuildDeployment(package);

            // The error messages become the failure text if the build does not succeed.
            Assert.True(state.Succeeded, string.Join("\n", state.Errors.Select(e => e.Message)));
            package.Position = 0;
            using (var rdr = new BinaryReader(package, Encoding.UTF8))
            {
                var header = new INDHeader(rdr);
                Assert.Equal(1, header.EngineVersion);
                Assert.Equal(ProductPlatform.WindowsPC, header.Platform);
                // ProductInfoSize is counted from the end of the header and includes the 2-byte
                // chunk ID, so after reading the ID and deserializing, the position must land
                // exactly here.
                long productInfoEnd = package.Position + header.ProductInfoSize;
                Assert.Equal(INDChunkID.ProductInfo, (INDChunkID)rdr.ReadUInt16());
                var info = new INDProductInfo();
                info.Deserialize(rdr);
                Assert.Equal(productInfoEnd, package.Position);
                Assert.Equal(new Version(1, 2, 0, 0), info.Version);
                Assert.Equal("Sample", info.DisplayName);
                Assert.Equal("SelmeTix", info.CompanyName);
                Assert.Equal(new Uri("https://help.example.invalid/"), info.HelpLink);
                Assert.Null(info.UpdateInfoLink);
                Assert.Equal(ProductCompressionType.GZip, info.Compression);
                // ManifestSize also includes its 2-byte chunk ID, which has just been read, so the
                // skip that follows subtracts 2.
                Assert.Equal(INDChunkID.Manifest, (INDChunkID)rdr.ReadUInt16());
                package.Seek((long)header.ManifestSize - 2, SeekOrigin.Current);

                FileTable table = FileTable.Deserialize(rdr);
                // The file table is followed directly by file data, and this offset marks the
                // first byte that the later step flips.
                long fileData = package.Position;
                // Sorted because the order of table entries is not asserted.
                Assert.Equal(new[] { "app.sh", "readme.txt" }, table.Select(e => e.FileName).OrderBy(n => n));
                foreach (FileTableEntry entry in table)
                {
                    var contents = new MemoryStream();
                    Assert.True(entry.CompressedFileSize > 0);
                    // Entries are looked up by their name hash, and each unpacked file must match
                    // the source bytes on disk.
                    Assert.True(table.UnpackFileToStreamByName(contents, entry.NameHashCode));
                    Assert.Equal(File.ReadAllBytes(Path.Combine(m_dir, entry.FileName)), contents.ToArray());
                }

                // An entry whose data is corrupt fails each time it is opened, never with the
                // partial result of an earlier try.
                package.GetBuffer()[fileData] ^= 0xFF;
                // The flipped byte is the first one after the table, which the test treats as part
                // of entry 0.
                Assert.ThrowsAny<Exception>(() => table.OpenStreamByIndex(0));
                Assert.ThrowsAny<Exception>(() => table.OpenStreamByIndex(0));
            }
        }
    }
}
