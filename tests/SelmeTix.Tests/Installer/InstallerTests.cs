/*
 * Drives SelmeTixInstall.exe through InstallerFixture, which keeps each run's files and registry
 * under the test's root folder, then checks the results on disk. Install, repair and uninstall of
 * product 1 are checked through its files, the installer-registry state read back with
 * ProductInstallationRegistry, and Mono's uninstall key files. A bad command line is checked by
 * exit code and output. The elevated test instead runs the installation engine in this process and
 * lets ElevatedInstallationServer start the executable as a child.
 */
using System;
using System.IO;
using System.Threading;
using SelmeTix.Installation;
using Xunit;

namespace SelmeTix.Tests.Installer
{
    /// <summary>
    /// Runs SelmeTixInstall.exe as its own process, each test in a fresh folder. The elevated test
    /// sets this process's environment, so the class shares the engine tests' collection.
    /// </summary>
    [Collection("Engine")]
    public class InstallerTests : IClassFixture<InstallerFixture>, IDisposable
    {
        private readonly InstallerFixture m_installer;
        /// <summary>
        /// A new random folder per test instance; it is passed to every run as the root and deleted
        /// recursively in Dispose.
        /// </summary>
        private readonly string m_root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

        public InstallerTests(InstallerFixture installer)
        {
            m_installer = installer;
        }

        public void Dispose()
        {
            Directory.Delete(m_root, true);
        }

        /// <summary>
        /// The fixture points XDG_DATA_HOME at root/data, which is where per-user products land.
        /// </summary>
        private string Product1Dir => Path.Combine(m_root, "data", "SelmeTix", "Product1");

        /// <summary>
        /// Mono keeps each registry key in a values.xml under the store's folder.
        /// </summary>
        private string UninstallKeyFile(string store, int productID) =>
            Path.Combine(m_root, store, @"software/microsoft/windows/currentversion/uninstall/selmetix_" + productID, "values.xml");

        /// <summary>
        /// Reads the product's state from the folder the given hive was redirected to, under
        /// SelmeTixInstallerRegistry/Products/&lt;id&gt;.
        /// </summary>
        private ProductRegistryInstallationState State(string hiveFolder, int productID) =>
            ProductInstallationRegistry.GetProductInstallationInfo(Path.Combine(m_root, hiveFolder, "SelmeTixInstallerRegistry", "Products", productID.ToString())).State;

        private void Run(params string[] args)
        {
            // A non-zero exit fails the test with everything the installer printed.
            Assert.True(m_installer.Run(m_root, out string output, args) == 0, output);
        }

        [Fact]
        public void InstallsProduct1AndProduct0FromTheWebApi()
        {
            // Only product 1's package is passed; product 0 can only come from the web API stub,
            // whose data the fixture seeded with product 0's package.
            Run("-pkg:" + m_installer.Package(1));

            Assert.True(File.Exists(Path.Combine(Product1Dir, "product1.sh")));
            Assert.True(File.Exists(Path.Combine(Product1Dir, "readme.txt")));
            Assert.Equal(ProductRegistryInstallationState.Installed, State("data", 1));
            // Product 1's uninstall key sits in the per-user Mono registry under HOME, while
            // product 0's lands in the machine store under MONO_REGISTRY_PATH.
            Assert.Contains("SelmeTix Sample Product", File.ReadAllText(UninstallKeyFile(".mono/registry/CurrentUser", 1)));
            Assert.True(File.Exists(Path.Combine(m_root, "programs", "SelmeTix", "Installer", "SelmeTixInstall.exe")));
            Assert.Equal(ProductRegistryInstallationState.Installed, State("programs", 0));
            Assert.True(File.Exists(UninstallKeyFile("machine/LocalMachine", 0)));
        }

        [Fact]
        public void RepairsFromThePackageCache()
        {
            Run("-pkg:" + m_installer.Package(1));
            File.Delete(Path.Combine(Product1Dir, "readme.txt"));

            // No package is given, so the repair can only take the deleted file from what the
            // first run cached.
            Run("/pid:1", "/repair");

            Assert.True(File.Exists(Path.Combine(Product1Dir, "readme.txt")));
        }

        [Fact]
        public void UninstallsFromThePackageCache()
        {
            Run("-pkg:" + m_installer.Package(1));

            Run("/pid:1", "/uninstall");

            // The whole SelmeTix data folder goes, not just the product's files, and the product's
            // registry state falls back to None.
            Assert.False(Directory.Exists(Path.Combine(m_root, "data", "SelmeTix")));
            Assert.Equal(ProductRegistryInstallationState.None, State("data", 1));
            Assert.False(File.Exists(UninstallKeyFile(".mono/registry/CurrentUser", 1)));
        }

        [Fact]
        public void RefusesABadCommandLine()
        {
            int exitCode = m_installer.Run(m_root, out string output, "-level:x", "-bogus");

            // Only the low byte is compared, since a process exit status on Unix-like systems
            // keeps just 8 bits.
            Assert.Equal((int)MSIErrorCodes.InvalidCommandLine & 0xFF, exitCode & 0xFF);
            // Both mistakes are reported: the bad level is named and the usage text follows.
            Assert.Contains("Invalid installation level: x", output);
            Assert.Contains("Usage: SelmeTixInstall.exe", output);
        }

        /// <summary>
        /// Product 0 goes to the machine hive, which needs elevation: the server starts
        /// SelmeTixInstall.exe -chain:&lt;pipe&gt;, whose client installs and reports back.
        /// </summary>
        [Fact]
        public void ElevatedChildInstallsAndReportsProgress()
        {
            string[] variables = { "XDG_DATA_HOME", "ProgramFiles", "MONO_REGISTRY_PATH" };
            string[] folders = { "data", "programs", "machine" };
            // The current values are saved, nulls included, so the finally block can restore them.
            string[] saved = Array.ConvertAll(variables, Environment.GetEnvironmentVariable);
            var logger = new FileLogger(Path.Combine(m_root, "server.log"));
            try
            {
                for (int i = 0; i < variables.Length; i++)
                {
                    // The engine runs in this process and the child it starts inherits this
                    // environment, so the redirections are set on this process itself.
                    Environment.SetEnvironmentVariable(variables[i], Path.Combine(m_root, folders[i]));
                }
                Assert.True(InstallationEngine.Create(0, m_installer.Package(0), logger, out IInstallationEngine engine));
                MSIErrorCodes rc;
                long progress = 0;
                // The engine is disposed through IDisposable; rc is declared outside the block so
                // the result outlives the engine.
                using ((IDisposable)engine)
                {
                    engine.InstallationType = InstallationType.Install;
                    engine.SetDefaultHiveDirectories();
                    Assert.True(engine.RequiresElevation);
                    var arguments = new InstallerArguments { ProductID = 0, PackagePath = m_installer.Package(0), InstallationType = InstallationType.Install };
                    arguments.SetPipeNameToDefault();
                    // The server gets the executable to start, the engine, the pipe name the child
                    // connects on, and the arguments rendered for the child.
                    var server = new ElevatedInstallationServer(InstallerFixture.Exe, engine, arguments.PipeName, arguments.ToString(true));
                    // Keeps the latest progress value so the test can check that some progress
                    // arrived.
                    server.UpdateOverallProgress += (current, max) => progress = current;
                    rc = server.RunInstallation(CancellationToken.None);
                }
                // The logger is closed before its file is read; the finally block disposes it
                // again for runs that fail before this point.
                logger.Dispose();
                Assert.True(rc == MSIErrorCodes.Success, File.ReadAllText(logger.Location));
                Assert.True(progress > 0);
                // This line is written by the child, so its presence shows the child's reports
                // reached the server's log.
                Assert.Contains("[Elevated Child] Installation operation completed with state 'Success'.", File.ReadAllText(logger.Location));
                Assert.True(File.Exists(Path.Combine(m_root, "programs", "SelmeTix", "Installer", "SelmeTixInstall.exe")));
                Assert.Equal(ProductRegistryInstallationState.Installed, State("programs", 0));
            }
            finally
            {
                logger.Dispose();
                for (int i = 0; i < variables.Length; i++)
                {
                    // Restoring a saved null removes the variable again.
                    Environment.SetEnvironmentVariable(variables[i], saved[i]);
                }
                // The child also logs to a file of its own in the temp folder.
                foreach (string log in Directory.GetFiles(Path.GetTempPath(), "SelmeTixInstaller_ElevatedChildProcessConnection_*.log"))
                {
                    // Only logs that mention this test's root are deleted, leaving those of other
                    // runs alone.
                    if (File.ReadAllText(log).Contains(m_root))
                    {
                        File.Delete(log);
                    }
                }
            }
        }
    }
}
