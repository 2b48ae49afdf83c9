/*
 * Builds installer packages from a small product manifest and runs them through the installation
 * engine. The tests cover opening, condition evaluation, install, repair, uninstall, rollback,
 * cancellation, dependency executables, search variables, resuming from an action log and the
 * package cache. A test builds its package with Build, then either opens an engine with Open or
 * lets Run open, configure, run and dispose one. Each engine writes its own log file, and Log
 * closes those files and joins them for failure messages. The constructor points XDG_DATA_HOME at
 * a fresh temporary folder and clears the product's uninstall key; Dispose restores the variable
 * and deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Xml.Linq;
using Microsoft.CSharp;
using Microsoft.Win32;
using SelmeTix.Installation;
using SelmeTix.Installation.Actions;
using SelmeTix.Installation.Actions.Windows;
using SelmeTix.Installation.Conditional;
using SelmeTix.Installation.Manifest;
using SelmeTix.Installation.Manifest.Windows;
using SelmeTix.Installation.Windows;
using SelmeTix.Tests.Installer;
using SelmeTix.WebFrontend.Models;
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
        /// <summary>
        /// The Add/Remove Programs entry of product 0 in the current user's registry. It is cleared
        /// before and after each test so a leftover entry cannot decide the next test.
        /// </summary>
        private const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\SelmeTix_0";
        /// <summary>
        /// The key written by the search-variable and action-log tests; Dispose removes it.
        /// </summary>
        private const string SearchKey = @"Software\SelmeTixEngineTests";
        /// <summary>
        /// Declared in the manifest and expected back, together with the feature GUID, from the
        /// product registry after an install.
        /// </summary>
        private const string ComponentGuid = "de67fc40-4f1a-4ad0-8e9a-a752b46c60f3";
        private const string FeatureGuid = "540a1aa9-c2a7-4e20-a388-27c7a96ad942";

        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own random folder
        /// under the temp path.
        /// </summary>
        private readonly string m_dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        private readonly string m_installDir;
        private readonly List<FileLogger> m_loggers = new List<FileLogger>();
        /// <summary>
        /// The caller's value, which Dispose puts back.
        /// </summary>
        private readonly string m_dataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");

        public EngineTests()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateDirectory(Path.Combine(m_dir, "data")).FullName);
            m_installDir = Directory.CreateDirectory(Path.Combine(m_dir, "install")).FullName;
            Directory.CreateDirectory(Path.Combine(m_dir, "src"));
            // The sources the manifest picks up through @(SourceDir). The readme's eight
            // characters enter the size estimate checked in OpensAPackage.
            File.WriteAllText(Path.Combine(m_dir, "src", "app.sh"), "#!/bin/sh\necho app\n");
            File.WriteAllText(Path.Combine(m_dir, "src", "readme.txt"), "Read me.");
            // Passing false lets the delete go through quietly when the key is absent.
            Registry.CurrentUser.DeleteSubKeyTree(UninstallKey, false);
        }

        public void Dispose()
        {
            // The loggers close first so their files can be deleted with the folder.
            m_loggers.ForEach(l => l.Dispose());
            Registry.CurrentUser.DeleteSubKeyTree(UninstallKey, false);
            Registry.CurrentUser.DeleteSubKeyTree(SearchKey, false);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", m_dataHome);
            // The recursive delete takes the install tree, the logs and the built package with the
            // folder.
            Directory.Delete(m_dir, true);
        }

        /// <summary>
        /// A manifest template: InstallDir/SelmeTix/Sample holds one component with the two source
        /// files, in one feature at level 1. Variables and dependencies are raw XML pasted into
        /// their elements, so callers escape it themselves, as with &amp;amp; below.
        /// </summary>
        private static string Product(string variables = "", string dependencies = "")
        {
            return @"<Product Platform='WindowsPC' Version='1.0' DisplayName='Sample' CompanyName='SelmeTix' Compression='GZip' DefaultHive='CurrentUser'>
  <Variables>" + variables + @"</Variables>
  <Directories><DirectoryRef ID='InstallDir'><Directory ID='CompanyDir' Name='SelmeTix'><Directory ID='ProductDir' Name='Sample' /></Directory></DirectoryRef></Directories>
  <Components>
    <Component Guid='" + ComponentGuid + @"' Directory='ProductDir'>
      <File ID='App' Source='@(SourceDir)/app.sh' IsPrimaryExecutable='true' />
      <File ID='Readme' Source='@(SourceDir)/readme.txt' />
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
        private string Build(string productXml)
        {
            // SourceDir is a preprocessor definition, so @(SourceDir) in the manifest resolves to
            // this test's src folder when the manifest loads.
            var options = new ManifestOptions { PreprocessorDefinitions = new[] { new KeyValuePair<string, string>("SourceDir", Path.Combine(m_dir, "src")) } };
            IPlatformManifest manifest = InstallationManifest.Load(new[] { XDocument.Parse(productXml) }, options);
            // The errors are turned into strings so a failure shows their text.
            Assert.Empty(manifest.ManifestErrors.Select(e => e.ToString()));
            // Every build writes the same file, so a later build replaces the earlier package.
            string path = Path.Combine(m_dir, "sample.ind");
            using (FileStream dest = File.Create(path))
            {
                BuildState state = manifest.BuildDeployment(dest);
                Assert.True(state.Succeeded, string.Join(Environment.NewLine, state.Errors.Select(e => e.Message)));
            }
            return path;
        }

        private IInstallationEngine Open(string packagePath, int productID = 0)
        {
            // Naming the log by the logger count gives each engine in a test its own file.
            var logger = new FileLogger(Path.Combine(m_dir, "engine" + m_loggers.Count + ".log"));
            m_loggers.Add(logger);
            // The engine receives a wrapper; the test keeps the FileLogger itself in m_loggers and
            // disposes it there.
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
                // Only an install sets the directory; repair and uninstall runs leave the engine's
                // own value.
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
            // Disposing closes every log file so it can be read; engines opened afterwards get new
            // loggers.
            m_loggers.ForEach(l => l.Dispose());
            return string.Join(Environment.NewLine, Directory.GetFiles(m_dir, "engine*.log").Select(File.ReadAllText));
        }

        /// <summary>
        /// Mirrors the CompanyDir and ProductDir names from the manifest under the install folder.
        /// </summary>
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
                // Version 1.0 in the manifest reads back with four parts, 1.0.0.0.
                Assert.Equal(new Version(1, 0, 0, 0), engine.ProductInfo.Version);
                Assert.Equal(InstallationHive.CurrentUser, engine.Hive);
                // With no directory set, the engine reports the data folder as its installation
                // directory and resolves ProductDir beneath it.
                Assert.Equal(Path.Combine(m_dir, "data"), engine.InstallationDirectory);
                Assert.Equal(Path.Combine(m_dir, "data", "SelmeTix", "Sample"), engine.Directories["ProductDir"].FullPath);
                // Each file ID also becomes an engine variable.
                Assert.True(engine.Variables.ContainsKey("App"));
                // The two files, and one for the primary executable's registration.
                Assert.Equal(new FileInfo(Path.Combine(m_dir, "src", "app.sh")).Length + "Read me.".Length + 1, engine.GetEstimatedInstallationSize(CancellationToken.None));
            }
        }

        /// <summary>
        /// With Level 3, 3 &lt; 2.5 is false. ~== matches 'SAMPLE' to 'Sample', and the hive is not
        /// Machine. Both sides of || are false. 3 &gt; 5 picks the branch after ':', which gives
        /// true in one row and false in the other.
        /// </summary>
        [Theory]
        [InlineData("$(Level) >= 3", true)]
        [InlineData("$(Level) < 2.5", false)]
        [InlineData("$(Name) == 'Sample' && $(InstallationHive) == 'CurrentUser'", true)]
        [InlineData("$(Name) ~== 'SAMPLE' && !($(InstallationHive) == 'Machine')", true)]
        [InlineData("$(Name) == 'Other' || $(Level) != 3", false)]
        [InlineData("$(Level) > 5 ? 1 : $(Name) == 'Sample'", true)]
        [InlineData("$(Level) > 5 ? 1 : 0", false)]
        public void EvaluatesAConditionAgainstTheEngineVariables(string condition, bool expected)
        {
            IInstallationEngine engine = Open(Build(Product()));
            using ((IDisposable)engine)
            {
                // Variables added to an opened engine, as the elevated client adds the server's.
                engine.AddVariable(new InstallationVariable("Level", "$(BaseLevel)"));
                engine.AddVariable(new InstallationVariable("BaseLevel", "3"));
                engine.AddVariable(new InstallationVariable("Name", "Sample"));
                ConditionalExpression expression = ConditionTests.Parse(condition);

                Assert.True(expression.IsValidExpression, string.Join("\n", expression.Errors.Select(e => e.Message)));
                Assert.Equal(expected, expression.Execute(engine));
            }
        }

        [Fact]
        public void InstallsIntoTheInstallDirectory()
        {
            string package = Build(Product());

            // Assert.True with Log() as its message puts the engine logs in the failure output.
            Assert.True(MSIErrorCodes.Success == Run(package, InstallationType.Install), Log());

            Assert.Equal("Read me.", File.ReadAllText(Path.Combine(ProductDir, "readme.txt")));
            Assert.True(File.Exists(Path.Combine(ProductDir, "app.sh")));
            var registry = new WindowsInstallationRegistry(InstallationHive.CurrentUser);
            // The registry records the installed state, the version, the one feature and
            // component, the install folder and the primary executable's full path.
            ProductInstallationInfo info = registry.GetProductInstallationInfo(0, InstallationHive.CurrentUser).ProductInfo;
            Assert.Equal(ProductRegistryInstallationState.Installed, info.State);
            Assert.Equal(new Version(1, 0, 0, 0), info.Version);
            Assert.Equal(new Guid(FeatureGuid), Assert.Single(info.Features));
            Assert.Equal(new Guid(ComponentGuid), Assert.Single(info.Components));
            Assert.Equal(m_installDir, info.InstallationDirectory);
            Assert.Equal(Path.Combine(ProductDir, "app.sh"), info.PrimaryExeStartInfo.FileName);
            using (ProductInstallationRegistry product = registry.OpenProductRegistry(0, FileAccess.Read))
            {
                // The cache holds a byte-for-byte copy of the package, filed under version 1.0.
                Assert.Equal(File.ReadAllBytes(package), File.ReadAllBytes(product.GetPathToPackageInCache(new Version(1, 0))));

                // The installed tool's path also goes into a multi-string value, as its one string.
                IInstallationEngine engine = Open(package);
                using ((IDisposable)engine)
                {
                    // The value name "Paths" and the arguments "/pid:0 /repair" come back at the
                    // end of the test, after the executable's path and a space.
                    var action = new UninstallPathRegistryKeyValue(RegistryHive.CurrentUser, UninstallKey, "Paths", RegistryValueKind.MultiString, "/pid:0 /repair");
                    Assert.Equal(MSIErrorCodes.Success, action.Execute(new InstallationContext(engine, product, null, CancellationToken.None)).Result);
                }
            }
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(UninstallKey))
            {
                Assert.Equal("Sample", key.GetValue("DisplayName"));
                Assert.Equal("1.0.0.0", key.GetValue("DisplayVersion"));
                Assert.Equal(m_installDir, key.GetValue("InstallLocation"));
                // The uninstall command is the primary executable with " /pid:0 /uninstall"
                // appended.
                Assert.Equal(Path.Combine(ProductDir, "app.sh") + " /pid:0 /uninstall", key.GetValue("UninstallString"));
                Assert.Equal(new[] { Path.Combine(ProductDir, "app.sh") + " /pid:0 /repair" }, key.GetValue("Paths"));
            }
        }

        [Fact]
        public void RepairRestoresADeletedFile()
        {
            string package = Build(Product());
            Assert.Equal(MSIErrorCodes.Success, Run(package, InstallationType.Install));
            File.Delete(Path.Combine(ProductDir, "readme.txt"));

            // Repairing with the same package puts back the file that was deleted after the
            // install.
            Assert.True(MSIErrorCodes.Success == Run(package, InstallationType.Repair), Log());

            Assert.Equal("Read me.", File.ReadAllText(Path.Combine(ProductDir, "readme.txt")));
        }

        [Fact]
        public void UninstallRemovesWhatTheInstallMade()
        {
            string package = Build(Product());
            Assert.Equal(MSIErrorCodes.Success, Run(package, InstallationType.Install));

            Assert.True(MSIErrorCodes.Success == Run(package, InstallationType.Uninstall), Log());

            // The emptied SelmeTix company folder goes too, not only the Sample folder.
            Assert.False(Directory.Exists(Path.Combine(m_installDir, "SelmeTix")));
            var registry = new WindowsInstallationRegistry(InstallationHive.CurrentUser);
            // No installed state, no cached package and no Add/Remove Programs entry remain.
            Assert.Equal(ProductRegistryInstallationState.None, registry.GetProductInstallationInfo(0).ProductInfo.State);
            using (ProductInstallationRegistry product = registry.OpenProductRegistry(0, FileAccess.Read))
            {
                Assert.Empty(product.GetPackagesInCache());
            }
            Assert.Null(Registry.CurrentUser.OpenSubKey(UninstallKey));
        }

        [Fact]
        public void AFailingActionRollsBackWhatWasDone()
        {
            // A file already in the way of the second extraction makes it fail.
            Directory.CreateDirectory(ProductDir);
            File.WriteAllText(Path.Combine(ProductDir, "readme.txt"), "Mine.");

            // app.sh is extracted before the blocked readme. The rollback removes app.sh, leaves
            // the existing readme's content as it was, and registers nothing.
            Assert.Equal(MSIErrorCodes.TransformFailure, Run(Build(Product()), InstallationType.Install));

            Assert.False(File.Exists(Path.Combine(ProductDir, "app.sh")), Log());
            Assert.Equal("Mine.", File.ReadAllText(Path.Combine(ProductDir, "readme.txt")));
            var registry = new WindowsInstallationRegistry(InstallationHive.CurrentUser);
            Assert.Equal(ProductRegistryInstallationState.None, registry.GetProductInstallationInfo(0).ProductInfo.State);
            Assert.Null(Registry.CurrentUser.OpenSubKey(UninstallKey));
        }

        [Fact]
        public void ACancelledInstallRollsBack()
        {
            IInstallationEngine engine = Open(Build(Product()));
            using ((IDisposable)engine)
            using (var cancel = new CancellationTokenSource())
            {
                engine.InstallationDirectory = m_installDir;
                // Cancelling the token once the Main feature begins stops the run with UserExit;
                // the rollback then removes the product folder and its registration.
                engine.BeginFeatureInstallationOperation += (id, name, current, max) => { if (id == "Main") cancel.Cancel(); };

                MSIErrorCodes rc = engine.RunInstallation(cancel.Token);
                Assert.True(rc == MSIErrorCodes.UserExit, rc + Log());
            }

            Assert.False(Directory.Exists(ProductDir), Log());
            var registry = new WindowsInstallationRegistry(InstallationHive.CurrentUser);
            Assert.Equal(ProductRegistryInstallationState.None, registry.GetProductInstallationInfo(0).ProductInfo.State);
        }

        /// <summary>
        /// Compiles a small program that records its run in the file named by its first argument,
        /// waits while that name with ".hold" added exists, and exits with the code given as its second.
        /// </summary>
        private void CompileExe()
        {
            // Compiled into src so the manifest finds it as @(SourceDir)/setup.exe.
            var parameters = new CompilerParameters { GenerateExecutable = true, OutputAssembly = Path.Combine(m_dir, "src", "setup.exe") };
            CompilerResults results = new CSharpCodeProvider().CompileAssemblyFromSource(parameters,
                "static class P { static int Main(string[] a) { System.IO.File.WriteAllText(a[0], \"ran\"); "
                + "while (System.IO.File.Exists(a[0] + \".hold\")) System.Threading.Thread.Sleep(100); return int.Parse(a[1]); } }");
            Assert.Empty(results.Errors);
        }

        private string ExePackage(string attributes, int exitCode)
        {
            // The install command passes the ran.txt path and the exit code as the program's two
            // arguments; the extra attributes are pasted in raw.
            return "<ExePackage ID='Setup' DisplayName='Setup' SourceFile='@(SourceDir)/setup.exe' Protocol='ReturnCode' Permanent='true' InstallCommand='"
                + Path.Combine(m_dir, "ran.txt") + " " + exitCode + "' " + attributes + " />";
        }

        /// <summary>
        /// Exit code 3 fails unless SuccessReturnCodes lists it or Vital is false. A true
        /// DetectCondition or a false InstallCondition skips the run, so ran.txt stays missing. The
        /// product files exist only when the whole install succeeds.
        /// </summary>
        [Theory]
        [InlineData("", 0, MSIErrorCodes.Success, true)]
        [InlineData("SuccessReturnCodes='0,3'", 3, MSIErrorCodes.Success, true)]
        [InlineData("", 3, MSIErrorCodes.Failure, true)]
        [InlineData("Vital='false'", 3, MSIErrorCodes.Success, true)]
        [InlineData("DetectCondition='1 == 1'", 0, MSIErrorCodes.Success, false)]
        [InlineData("InstallCondition='1 == 2'", 0, MSIErrorCodes.Success, false)]
        public void RunsAnExePackageDependency(string attributes, int exitCode, MSIErrorCodes expected, bool runs)
        {
            CompileExe();

            MSIErrorCodes rc = Run(Build(Product(dependencies: ExePackage(attributes, exitCode))), InstallationType.Install);

            Assert.True(expected == rc, rc + Log());
            Assert.Equal(runs, File.Exists(Path.Combine(m_dir, "ran.txt")));
            Assert.Equal(expected == MSIErrorCodes.Success, File.Exists(Path.Combine(ProductDir, "app.sh")));
        }

        /// <summary>
        /// Only the first row has both the marker file and Channel 'beta'. A missing file or a
        /// missing registry value makes the condition false and skips the executable without
        /// failing the install.
        /// </summary>
        [Theory]
        [InlineData(true, "beta", true)]
        [InlineData(false, "beta", false)]
        [InlineData(true, null, false)]
        public void SearchVariablesFeedACondition(bool fileExists, string channel, bool runs)
        {
            CompileExe();
            if (fileExists)
            {
                File.WriteAllText(Path.Combine(m_dir, "marker"), "");
            }
            if (channel != null)
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(SearchKey))
                {
                    key.SetValue("Channel", channel);
                }
            }
            // A found file yields the string 'True', and &amp;&amp; is && escaped for the XML
            // attribute.
            string variables = "<FileSearchVariable ID='MarkerFound' Path='" + Path.Combine(m_dir, "marker") + "' Result='Exists' />"
                + "<RegistrySearchVariable ID='Channel' Hive='HKCU' Key='" + SearchKey + "' Value='Channel' Result='Value' />";
            string condition = "InstallCondition=\"$(MarkerFound) == 'True' &amp;&amp; $(Channel) == 'beta'\"";

            MSIErrorCodes rc = Run(Build(Product(variables: variables, dependencies: ExePackage(condition, 0))), InstallationType.Install);

            Assert.True(rc == MSIErrorCodes.Success, rc + Log());
            Assert.Equal(runs, File.Exists(Path.Combine(m_dir, "ran.txt")));
        }

        [Fact]
        public void ARegistrySearchRunAgainLooksUpTheSameValueName()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(SearchKey))
            {
                key.SetValue("Channel", "beta");
            }
            // The search runs twice against one engine, and the second run must still find the
            // Channel value and yield 'beta'.
            var search = new RegistrySearchVariable("Channel", RegistryHive.CurrentUser, SearchKey, "Channel", false, RegistrySearchVariableResultType.Value, false);
            IInstallationEngine engine = Open(Build(Product()));
            using ((IDisposable)engine)
            {
                Assert.True(search.Execute(engine));
                Assert.True(search.Execute(engine));
            }

            Assert.Equal("beta", ((IReadOnlyInstallationVariable)search).Value);
        }

        /// <summary>
        /// SelmeTixInstall.exe killed while the ExePackage runs leaves its action log; the repair
        /// resumes from it with the logged variables, a registry search's value among them.
        /// </summary>
        [Fact]
        public void AResumedInstallEvaluatesConditionsWithTheLoggedVariables()
        {
            CompileExe();
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(SearchKey))
            {
                key.SetValue("Mode", "full");
            }
            string variables = "<RegistrySearchVariable ID='RegMode' Hive='HKCU' Key='" + SearchKey + "' Value='Mode' Result='Value' />";
            string package = Build(Product(variables: variables, dependencies: ExePackage("InstallCondition=\"$(RegMode) == 'full'\"", 0)));
            string ran = Path.Combine(m_dir, "ran.txt");
            // The hold file makes setup.exe wait after writing ran.txt, so the installer process
            // can be killed while that action runs.
            File.WriteAllText(ran + ".hold", "");
            using (Process install = Process.Start(InstallerFixture.Start(InstallerFixture.Exe, "-pid:0", "-pkg:" + package)))
            {
                // Waits up to 60 seconds for the executable to start.
                Assert.True(SpinWait.SpinUntil(() => File.Exists(ran), TimeSpan.FromSeconds(60)));
                install.Kill();
            }
            // Removing both files lets the repair's run of setup.exe finish at once, and makes
            // ran.txt show whether the repair ran it again.
            File.Delete(ran + ".hold");
            File.Delete(ran);

            Assert.True(MSIErrorCodes.Success == Run(package, InstallationType.Repair), Log());

            // ran.txt appears again only if the InstallCondition on RegMode held in the resumed
            // run.
            Assert.True(File.Exists(ran), Log());
        }

        [Fact]
        public void TheActionLogIsWrittenAndReadBack()
        {
            string path = Path.Combine(m_dir, "actionlog");
            string nested = Path.Combine(m_dir, "b", "c");
            // Initialize later receives the same array, so the loaded log can match its entries
            // against these actions.
            IInstallationAction[] actions = { new CreateDirectoryAction(Path.Combine(m_dir, "a")), new CreateDirectoryAction(nested), new CreateDirectoryAction(Path.Combine(m_dir, "d")) };
            Guid[] features = { new Guid(FeatureGuid) };
            Guid[] components = { new Guid(ComponentGuid) };
            IInstallationEngine engine = Open(Build(Product()));
            using ((IDisposable)engine)
            {
                var context = new InstallationContext(engine, null, null, CancellationToken.None);
                var variables = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("InstallDir", m_installDir) };
                // The log stores the type, version 1.2, the InstallDir variable, the features and
                // the components, all of which are read back after Load.
                using (ActionLog log = ActionLog.Create(InstallationType.Install, path, new Version(1, 2), variables, features, components))
                {
                    Assert.Equal(MSIErrorCodes.Success, log.PerformAction(true, actions[0], context).Result);
                    // The second directory's parent is missing, so the run stops there.
                    Assert.NotEqual(MSIErrorCodes.Success, log.PerformAction(true, actions[1], context).Result);
                }
                // Creating the missing parent lets the resumed run complete the action that
                // failed.
                Directory.CreateDirectory(Path.GetDirectoryName(nested));

                using (ActionLog log = ActionLog.Load(path))
                {
                    Assert.Equal(InstallationType.Install, log.InstallationType);
                    Assert.Equal(new Version(1, 2, 0, 0), log.Version);
                    Assert.Equal(m_installDir, log.Variables["InstallDir"]);
                    Assert.Equal(features, log.Features);
                    Assert.Equal(components, log.Components);
                    Assert.True(log.Initialize(features, components, actions, true));
                    // Index 0 points at the one action that completed, so the resume carries on
                    // with actions[1].
                    Assert.Equal(0, log.CurrentActionIndex);
                    Assert.Equal(MSIErrorCodes.Success, log.PerformAction(true, actions[1], context).Result);
                    Assert.Equal(MSIErrorCodes.Success, log.PerformAction(true, actions[2], context).Result);
                }

                using (ActionLog log = ActionLog.Load(path))
                {
                    Assert.True(log.Initialize(features, components, actions, true));
                    // After all three actions complete, the index is 2, the last one.
                    Assert.Equal(2, log.CurrentActionIndex);
                }

                // Rolling back an uninstall executes the action again. While that fails, the
                // pointer stays on the action, so a later attempt retries it.
                var value = new SetRegistryKeyValueAction(RegistryHive.CurrentUser, SearchKey, "Mode", "full", RegistryValueKind.String);
                using (ActionLog log = ActionLog.Create(InstallationType.Uninstall, path + ".uninstall", new Version(1, 2), variables, features, components))
                {
                    Assert.Equal(MSIErrorCodes.Success, log.PerformAction(false, value, context).Result);
                    // The undo fails while SearchKey is absent. Once the key is created, the retry
                    // succeeds and the index drops to -1, with no action left to undo.
                    Assert.NotEqual(MSIErrorCodes.Success, log.UndoCurrentAction(context).Result);
                    Assert.Equal(0, log.CurrentActionIndex);
                    Registry.CurrentUser.CreateSubKey(SearchKey).Dispose();
                    Assert.Equal(MSIErrorCodes.Success, log.UndoCurrentAction(context).Result);
                    Assert.Equal(-1, log.CurrentActionIndex);
                }
            }
        }

        [Fact]
        public void OpenPackageInCacheAcceptsAMatchingPackageAndDropsATamperedOne()
        {
            string package = Build(Product());
            Assert.Equal(MSIErrorCodes.Success, Run(package, InstallationType.Install));
            byte[] bytes = File.ReadAllBytes(package);
            // The patch entry carries the package's SHA-256 hash in base64, and the cached copy is
            // checked against it.
            var patch = new PatchEntry { Version = new Version(1, 0), PackageFileHash = Convert.ToBase64String(SHA256.Create().ComputeHash(bytes)) };
            ProductRegistryInstallationInfo info = new WindowsInstallationRegistry(InstallationHive.CurrentUser).GetProductInstallationInfo(0);

            Assert.True(InstallationEngine.OpenPackageInCache(0, patch, InstallationHive.CurrentUser, info, out string cached));
            Assert.Equal(bytes, File.ReadAllBytes(cached));

            // Appending bytes changes the hash, so the cached file is rejected, the out path is
            // null and the file is deleted.
            File.AppendAllText(cached, "tampered");
            Assert.False(InstallationEngine.OpenPackageInCache(0, patch, InstallationHive.CurrentUser, info, out string dropped));
            Assert.Null(dropped);
            Assert.False(File.Exists(cached));

            // A copy whose source fails leaves no package behind.
            using (ProductInstallationRegistry product = new WindowsInstallationRegistry(InstallationHive.CurrentUser).OpenProductRegistry(0, FileAccess.ReadWrite))
            {
                // A disposed stream throws on reading, so the copy fails, and HasPackageInCache
                // then shows no package was kept.
                var broken = new MemoryStream();
                broken.Dispose();
                Assert.Throws<ObjectDisposedException>(() => product.PutPackageInCache(broken, patch.Version));
                Assert.False(product.HasPackageInCache(patch.Version));
            }
        }
    }
}
