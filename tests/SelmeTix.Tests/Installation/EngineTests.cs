using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Microsoft.Win32;
using SelmeTix.Installation;
using SelmeTix.Installation.Manifest;
using Xunit;

namespace SelmeTix.Tests.Installation
{
    /// <summary>
    /// Runs packages built from small manifests through the engine as product 0, which needs no
    /// other product. Each test gets its own data folder (the per-user registry lives there under
    /// Mono) and install folder; the tests share the per-user Add/Remove Programs key, so they run
    /// one at a time.
    /// </summary>
    [Collection("Engine")]
    public class EngineTests : IDisposable
    {
        private const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\SelmeTix_0";
        private const string ComponentGuid = "de67fc40-4f1a-4ad0-8e9a-a752b46c60f3";
        private const string FeatureGuid = "540a1aa9-c2a7-4e20-a388-27c7a96ad942";

        private readonly string m_dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        private readonly string m_installDir;
        private readonly List<FileLogger> m_loggers = new List<FileLogger>();

        public EngineTests()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateDirectory(Path.Combine(m_dir, "data")).FullName);
            m_installDir = Directory.CreateDirectory(Path.Combine(m_dir, "install")).FullName;
            Directory.CreateDirectory(Path.Combine(m_dir, "src"));
            File.WriteAllText(Path.Combine(m_dir, "src", "app.sh"), "#!/bin/sh\necho app\n");
            File.WriteAllText(Path.Combine(m_dir, "src", "readme.txt"), "Read me.");
            Registry.CurrentUser.DeleteSubKeyTree(UninstallKey, false);
        }

        public void Dispose()
        {
            m_loggers.ForEach(l => l.Dispose());
            Registry.CurrentUser.DeleteSubKeyTree(UninstallKey, false);
            Directory.Delete(m_dir, true);
        }

        private static string Product(string version = "1.0", string variables = "", string dependencies = "", string files = "")
        {
            return @"<Product Platform='WindowsPC' Version='" + version + @"' DisplayName='Sample' CompanyName='SelmeTix' Compression='GZip' DefaultHive='CurrentUser'>
  <Variables>" + variables + @"</Variables>
  <Directories><DirectoryRef ID='InstallDir'><Directory ID='CompanyDir' Name='SelmeTix'><Directory ID='ProductDir' Name='Sample' /></Directory></DirectoryRef></Directories>
  <Components>
    <Component Guid='" + ComponentGuid + @"' Directory='ProductDir'>
      <File ID='App' Source='@(SourceDir)/app.sh' IsPrimaryExecutable='true' />
      <File ID='Readme' Source='@(SourceDir)/readme.txt' />" + files + @"
    </Component>
  </Components>
  <Features>
    <Feature ID='Main' DisplayName='Main feature' Guid='" + FeatureGuid + @"' InstallationLevel='1'><ComponentRef Guid='" + ComponentGuid + @"' /></Feature>
  </Features>
  <Dependencies>" + dependencies + @"</Dependencies>
</Product>";
        }

        /// <summary>
        /// Builds the manifest into a package file with the build side, as BuildPackage does.
        /// </summary>
        private string Build(string productXml, string name = "sample.ind")
        {
            var options = new ManifestOptions { PreprocessorDefinitions = new[] { new KeyValuePair<string, string>("SourceDir", Path.Combine(m_dir, "src")) } };
            IPlatformManifest manifest = InstallationManifest.Load(new[] { XDocument.Parse(productXml) }, options);
            Assert.Empty(manifest.ManifestErrors.Select(e => e.ToString()));
            string path = Path.Combine(m_dir, name);
            using (FileStream dest = File.Create(path))
            {
                BuildState state = manifest.BuildDeployment(dest);
                Assert.True(state.Succeeded, string.Join(Environment.NewLine, state.Errors.Select(e => e.Message)));
            }
            return path;
        }

        private IInstallationEngine Open(string packagePath, int productID = 0)
        {
            var logger = new FileLogger(Path.Combine(m_dir, "engine" + m_loggers.Count + ".log"));
            m_loggers.Add(logger);
            if (!InstallationEngine.Create(productID, packagePath, new NonDisposableLoggerWrapper(logger), out IInstallationEngine engine))
            {
                Assert.Fail(Log());
            }
            return engine;
        }

        private MSIErrorCodes Run(string packagePath, InstallationType type)
        {
            IInstallationEngine engine = Open(packagePath);
            try
            {
                engine.InstallationType = type;
                if (type == InstallationType.Install)
                {
                    engine.InstallationDirectory = m_installDir;
                }
                return engine.RunInstallation(CancellationToken.None);
            }
            finally
            {
                ((IDisposable)engine).Dispose();
            }
        }

        private string Log()
        {
            m_loggers.ForEach(l => l.Dispose());
            return string.Join(Environment.NewLine, Directory.GetFiles(m_dir, "engine*.log").Select(File.ReadAllText));
        }

        private string ProductDir => Path.Combine(m_installDir, "SelmeTix", "Sample");

        [Fact]
        public void OpensAPackage()
        {
            IInstallationEngine engine = Open(Build(Product(dependencies: "<INDPackage ID='Runtime' ProductID='0' />")), 1);
            using ((IDisposable)engine)
            {
                // The dependency on the installer, not yet installed for the machine, asks for elevation.
                Assert.True(engine.RequiresElevation);
                Assert.Equal("Sample", engine.ProductInfo.DisplayName);
                Assert.Equal(new Version(1, 0, 0, 0), engine.ProductInfo.Version);
                Assert.Equal(InstallationHive.CurrentUser, engine.Hive);
                Assert.Equal(Path.Combine(m_dir, "data"), engine.InstallationDirectory);
                Assert.Equal(Path.Combine(m_dir, "data", "SelmeTix", "Sample"), engine.Directories["ProductDir"].FullPath);
                Assert.True(engine.Variables.ContainsKey("App"));
                // The two files, and one for the primary executable's registration.
                Assert.Equal(new FileInfo(Path.Combine(m_dir, "src", "app.sh")).Length + "Read me.".Length + 1, engine.GetEstimatedInstallationSize(CancellationToken.None));
            }
        }

        [Fact]
        public void InstallsIntoTheInstallDirectory()
        {
            string package = Build(Product());

            Assert.True(MSIErrorCodes.Success == Run(package, InstallationType.Install), Log());

            Assert.Equal("Read me.", File.ReadAllText(Path.Combine(ProductDir, "readme.txt")));
            Assert.True(File.Exists(Path.Combine(ProductDir, "app.sh")));
            var registry = new SelmeTix.Installation.Windows.WindowsInstallationRegistry(InstallationHive.CurrentUser);
            ProductInstallationInfo info = registry.GetProductInstallationInfo(0, InstallationHive.CurrentUser).ProductInfo;
            Assert.Equal(ProductRegistryInstallationState.Installed, info.State);
            Assert.Equal(new Version(1, 0, 0, 0), info.Version);
            Assert.Equal(new Guid(FeatureGuid), Assert.Single(info.Features));
            Assert.Equal(new Guid(ComponentGuid), Assert.Single(info.Components));
            Assert.Equal(m_installDir, info.InstallationDirectory);
            Assert.Equal(Path.Combine(ProductDir, "app.sh"), info.PrimaryExeStartInfo.FileName);
            using (ProductInstallationRegistry product = registry.OpenProductRegistry(0, FileAccess.Read))
            {
                Assert.Equal(File.ReadAllBytes(package), File.ReadAllBytes(product.GetPathToPackageInCache(new Version(1, 0))));
            }
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(UninstallKey))
            {
                Assert.Equal("Sample", key.GetValue("DisplayName"));
                Assert.Equal("1.0.0.0", key.GetValue("DisplayVersion"));
                Assert.Equal(m_installDir, key.GetValue("InstallLocation"));
                Assert.Equal(Path.Combine(ProductDir, "app.sh") + " /pid:0 /uninstall", key.GetValue("UninstallString"));
            }
        }

        [Fact]
        public void RepairRestoresADeletedFile()
        {
            string package = Build(Product());
            Assert.Equal(MSIErrorCodes.Success, Run(package, InstallationType.Install));
            File.Delete(Path.Combine(ProductDir, "readme.txt"));

            Assert.True(MSIErrorCodes.Success == Run(package, InstallationType.Repair), Log());

            Assert.Equal("Read me.", File.ReadAllText(Path.Combine(ProductDir, "readme.txt")));
        }

        [Fact]
        public void UninstallRemovesWhatTheInstallMade()
        {
            string package = Build(Product());
            Assert.Equal(MSIErrorCodes.Success, Run(package, InstallationType.Install));

            Assert.True(MSIErrorCodes.Success == Run(package, InstallationType.Uninstall), Log());

            Assert.False(Directory.Exists(Path.Combine(m_installDir, "SelmeTix")));
            var registry = new SelmeTix.Installation.Windows.WindowsInstallationRegistry(InstallationHive.CurrentUser);
            Assert.Equal(ProductRegistryInstallationState.None, registry.GetProductInstallationInfo(0).ProductInfo.State);
            using (ProductInstallationRegistry product = registry.OpenProductRegistry(0, FileAccess.Read))
            {
                Assert.Empty(product.GetPackagesInCache());
            }
            Assert.Null(Registry.CurrentUser.OpenSubKey(UninstallKey));
        }
    }
}
