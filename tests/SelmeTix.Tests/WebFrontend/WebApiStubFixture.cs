/*
 * Provides the web API server that the client tests need. It picks a free loopback port and starts
 * WebApiStub.exe with that port and the WebApiData folder. It then waits until the server writes
 * to standard output, and only then sets the environment variable holding the default base URI.
 * Dispose ends the server process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using SelmeTix.WebFrontend;

namespace SelmeTix.Tests.WebFrontend
{
    /// <summary>
    /// Starts the stand-in web API server (stubs/WebApiStub) once, as its own process on a free
    /// loopback port, and points WebAPIClient.DefaultBaseUri at it.
    /// </summary>
    public sealed class WebApiStubFixture : IDisposable
    {
        private readonly Process m_process = new Process();

        public string DataFolder { get; }

        public WebApiStubFixture()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            string exe = Path.Combine(dir, "WebApiStub.exe");
            DataFolder = Path.Combine(dir, "WebApiData");
            // Binding to port 0 makes the system assign a free port, which is read back and
            // released for the server to take.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            // The data folder is quoted so that it stays one argument if its path contains spaces.
            string args = port + " \"" + DataFolder + "\"";
            // The Mono.Runtime type exists only under Mono, where the exe must be run through the
            // mono command with its path as the first argument.
            bool mono = Type.GetType("Mono.Runtime") != null;
            // Output is redirected without the shell so that OutputDataReceived can fire.
            m_process.StartInfo = new ProcessStartInfo(mono ? "mono" : exe, mono ? "\"" + exe + "\" " + args : args) { UseShellExecute = false, RedirectStandardOutput = true };
            var listening = new ManualResetEventSlim();
            // Any output line counts as the ready signal; the event also fires with null data when
            // the stream closes, so an early exit ends the wait too.
            m_process.OutputDataReceived += (sender, e) => listening.Set();
            m_process.Start();
            m_process.BeginOutputReadLine();
            if (!listening.Wait(TimeSpan.FromSeconds(30)))
            {
                throw new TimeoutException("WebApiStub did not start.");
            }

            // Set only after the server has printed, in this process's environment, so clients
            // created later in the tests pick up this address.
            Environment.SetEnvironmentVariable(WebAPIClient.DefaultBaseUriEnvironmentVariable, "http://127.0.0.1:" + port + "/");
        }

        public void Dispose()
        {
            m_process.Kill();
            m_process.Dispose();
        }
    }
}
