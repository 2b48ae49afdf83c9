using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using SelmeTix.WebFrontend;
using Xunit;

namespace SelmeTix.Tests.Installer
{
    /// <summary>
    /// Builds the sample packages of products 0 and 1 with examples/BuildPackage, and starts the
    /// web API stand-in on a copy of its shipped data in which product 0's package is the one built.
    /// </summary>
    public sealed class InstallerFixture : IDisposable
    {
        private static readonly string s_dir = AppDomain.CurrentDomain.BaseDirectory;
        private readonly Process m_stub = new Process();

        public static string Exe { get; } = Path.Combine(s_dir, "SelmeTixInstall.exe");

        public string Folder { get; } = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

        public string BaseUri { get; }

        public string Package(int productID) => Path.Combine(Folder, "product" + productID + ".ind");

        public InstallerFixture()
        {
            // Product 0 is the installer: its files are the ones beside this assembly.
            Assert.Equal(0, Examples.BuildPackage.Program.Main(new[] { Path.Combine(s_dir, "Product0", "Product0.xml"), Package(0), "SourceDir=" + s_dir }));
            Assert.Equal(0, Examples.BuildPackage.Program.Main(new[] { Path.Combine(s_dir, "Product1", "Product1.xml"), Package(1), "SourceDir=" + Path.Combine(s_dir, "Product1") }));

            string data = Path.Combine(Folder, "WebApiData");
            foreach (string file in Directory.GetFiles(Path.Combine(s_dir, "WebApiData"), "*", SearchOption.AllDirectories))
            {
                string copy = data + file.Substring(Path.Combine(s_dir, "WebApiData").Length);
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            File.Copy(Package(0), Path.Combine(data, "files", "install-1.0.0.0.pkg"), true);

            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            m_stub.StartInfo = Start(Path.Combine(s_dir, "WebApiStub.exe"), port.ToString(), data);
            var listening = new ManualResetEventSlim();
            m_stub.OutputDataReceived += (sender, e) => listening.Set();
            m_stub.Start();
            m_stub.BeginOutputReadLine();
            Assert.True(listening.Wait(TimeSpan.FromSeconds(30)), "WebApiStub did not start.");
            BaseUri = "http://127.0.0.1:" + port + "/";
        }

        /// <summary>
        /// Under Mono an exe runs through mono.
        /// </summary>
        internal static ProcessStartInfo Start(string exe, params string[] args)
        {
            string arguments = string.Join(" ", args.Select(a => "\"" + a + "\""));
            bool mono = Type.GetType("Mono.Runtime") != null;
            return new ProcessStartInfo(mono ? "mono" : exe, mono ? "\"" + exe + "\" " + arguments : arguments)
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true
            };
        }

        /// <summary>
        /// Runs SelmeTixInstall.exe with all it writes kept under root (under Mono): the per-user
        /// folders and HKCU under HOME, the machine folders under ProgramFiles, HKLM under
        /// MONO_REGISTRY_PATH. Returns the exit code; output gets what it printed.
        /// </summary>
        public int Run(string root, out string output, params string[] args)
        {
            ProcessStartInfo start = Start(Exe, args);
            start.EnvironmentVariables["HOME"] = root;
            start.EnvironmentVariables["XDG_DATA_HOME"] = Path.Combine(root, "data");
            start.EnvironmentVariables["ProgramFiles"] = Path.Combine(root, "programs");
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(root, "machine");
            start.EnvironmentVariables[WebAPIClient.DefaultBaseUriEnvironmentVariable] = BaseUri;
            using (Process process = Process.Start(start))
            {
                var error = process.StandardError.ReadToEndAsync();
                output = process.StandardOutput.ReadToEnd() + error.Result;
                Assert.True(process.WaitForExit(60000), output);
                return process.ExitCode;
            }
        }

        public void Dispose()
        {
            m_stub.Kill();
            m_stub.Dispose();
            Directory.Delete(Folder, true);
        }
    }
}
