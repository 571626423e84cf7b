/*
 * Shared test support: a fixed computer id, a local HTTP server set as the default proxy that
 * records each request, and helpers that reset installer folders, write files, run processes and
 * wire the installer's objects as the bootstrapper does. The static constructor puts a stub
 * msiexec folder first on PATH and sets FAKE_INSTALLER_LOG, so child processes started later write
 * their runs to the log that FakeInstallerRuns reads. Tests run one at a time because the proxy,
 * folders and registry are process-wide.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Installer.Core;
using Installer.Core.Affid;
using Installer.Core.BundleProviders;
using Installer.Core.Helpers;
using Installer.Core.Helpers.ComputerId;
using Installer.Core.Helpers.DI;
using Installer.Core.Helpers.FileSystem;
using Installer.Core.InstallerConfiguration;
using Installer.Core.InstallerFlow;
using Installer.Core.InstallerPatching;
using Installer.Core.StatReporter;
using Installer.Core.XmlContracts;
using Xunit;

// The tests share the installer's fixed folders, the registry and the default proxy.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Installer.Tests
{
    public class TestComputerIdProvider : IComputerIdProvider
    {
        /// <summary>
        /// Returns a constant, so every run reports the same id.
        /// </summary>
        public string GetComputerId() => "test-computer";
    }

    /// <summary>
    /// Stands for every host the code names: an HttpListener on 127.0.0.1 that the default proxy
    /// points at, so it sees each request's full URL.
    /// </summary>
    public sealed class TestServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        /// <summary>
        /// Gets the request and its already-read body bytes and returns the status and body to
        /// send.
        /// </summary>
        private readonly Func<HttpListenerRequest, byte[], (int status, byte[] body)> _handler;
        /// <summary>
        /// Captured at construction so Dispose can put back whatever proxy was active before this
        /// server.
        /// </summary>
        private readonly IWebProxy _previousProxy = WebRequest.DefaultWebProxy;

        /// <summary>
        /// Filled in arrival order on the server thread while tests read them, hence the concurrent
        /// queues.
        /// </summary>
        public ConcurrentQueue<string> Urls { get; } = new ConcurrentQueue<string>();
        public ConcurrentQueue<string> Bodies { get; } = new ConcurrentQueue<string>();

        public TestServer(Func<HttpListenerRequest, byte[], (int status, byte[] body)> handler)
        {
            _handler = handler;
            int port = FreePort();
            // The wildcard host accepts proxied requests whose Host header names the target site
            // rather than 127.0.0.1.
            _listener.Prefixes.Add($"http://*:{port}/");
            _listener.Start();
            // Set only after Start, so the proxy always points at a port that is already
            // listening.
            WebRequest.DefaultWebProxy = new WebProxy($"http://127.0.0.1:{port}");
            // A background thread does not keep the test process alive after the tests finish.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Answers each URL by the first route whose key it contains (a route that gives null fails
        /// with 500); trackers get 200, all else 404.
        /// </summary>
        public static TestServer WithRoutes(Dictionary<string, Func<byte[]>> routes)
        {
            return new TestServer((request, body) =>
            {
                string url = request.RawUrl;
                // When no key matches, FirstOrDefault yields a default pair whose Value is null.
                // If several keys match, the first one enumerated wins.
                var route = routes.FirstOrDefault(r => url.Contains(r.Key));
                if (route.Value != null) return route.Value() is byte[] answer ? (200, answer) : (500, new byte[0]);
                return url.Contains("/tracker/") ? (200, new byte[0]) : (404, new byte[0]);
            });
        }

        /// <summary>
        /// Takes each tracker URL's text after the first "substep=" up to the next '&amp;' and
        /// URL-decodes it, so "...&amp;substep=a%20b&amp;x=1" gives "a b". Every tracker URL must
        /// contain substep=, or indexing [1] throws.
        /// </summary>
        public string[] Substeps => Urls.Where(u => u.Contains("/tracker/"))
            .Select(u => WebUtility.UrlDecode(u.Split(new[] { "substep=" }, StringSplitOptions.None)[1].Split('&')[0]))
            .ToArray();

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                // GetContext throws once Dispose closes the listener, and returning here ends the
                // serving thread.
                try { context = _listener.GetContext(); }
                catch (Exception) { return; }
                // The body is read into memory once, so it can be both recorded and passed to the
                // handler.
                var input = new MemoryStream();
                context.Request.InputStream.CopyTo(input);
                // Recorded before the handler runs, so requests answered with 404 or 500 still
                // appear in Urls.
                Urls.Enqueue(context.Request.RawUrl);
                Bodies.Enqueue(Encoding.UTF8.GetString(input.ToArray()));
                var (status, body) = _handler(context.Request, input.ToArray());
                context.Response.StatusCode = status;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        /// <summary>
        /// Binding to port 0 lets the OS choose a free port, which is then released for the
        /// HttpListener to take.
        /// </summary>
        private static int FreePort()
        {
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            int port = ((IPEndPoint)socket.LocalEndpoint).Port;
            socket.Stop();
            return port;
        }

        public void Dispose()
        {
            // The previous proxy is restored before closing, so later code no longer routes
            // through a closed port.
            WebRequest.DefaultWebProxy = _previousProxy;
            _listener.Close();
        }
    }

    public static class TestSupport
    {
        /// <summary>
        /// The test assembly's own folder, where WriteFile writes and the fake installer and its
        /// log live.
        /// </summary>
        public static readonly string TestDir = Path.GetDirectoryName(typeof(TestSupport).Assembly.Location);
        public static string FakeInstaller => Path.Combine(TestDir, "FakeInstaller.exe");
        public static string FakeInstallerLog => Path.Combine(TestDir, "fake_installer.log");

        static TestSupport()
        {
            // Climbs four levels from the build output to stubs/msiexec. Prepending it to PATH
            // means the stub msiexec is found before any other.
            string stubs = Path.GetFullPath(Path.Combine(TestDir, "..", "..", "..", "..", "stubs", "msiexec"));
            Environment.SetEnvironmentVariable("PATH", stubs + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
            // Only processes started after this line inherit the variable.
            Environment.SetEnvironmentVariable("FAKE_INSTALLER_LOG", FakeInstallerLog);
        }

        /// <summary>
        /// Empties the installer's own folders, as on a machine where it never ran.
        /// </summary>
        public static void ResetInstallerData()
        {
            // Each folder is deleted recursively and then recreated, so it exists but is empty.
            foreach (var folder in new[] { ApplicationPathes.InstallerDataFolder, ApplicationPathes.TempFolder })
            {
                if (Directory.Exists(folder)) Directory.Delete(folder, true);
                Directory.CreateDirectory(folder);
            }
            // File.Delete does not throw when the log is already gone.
            File.Delete(FakeInstallerLog);
        }

        /// <summary>
        /// An empty array means no fake installer has run since the last reset.
        /// </summary>
        public static string[] FakeInstallerRuns =>
            File.Exists(FakeInstallerLog) ? File.ReadAllLines(FakeInstallerLog) : new string[0];

        /// <summary>
        /// Overwrites any existing file of that name and returns its full path.
        /// </summary>
        public static string WriteFile(string name, string content)
        {
            string path = Path.Combine(TestDir, name);
            File.WriteAllText(path, content);
            return path;
        }

        /// <summary>
        /// Builds what InstallerBootstrapper.Bootstrap builds, joined as it joins them, with a test
        /// computer id and the patch info of the given file.
        /// </summary>
        public static BootstrapResult Bootstrap(string startupArgs, string patchedFile = null)
        {
            // Uses the shared process-wide container, so each call re-registers types and replaces
            // registrations from earlier calls.
            var container = TinyIoC.TinyIoCContainer.Current;
            container.Register<IComputerIdProvider>(new TestComputerIdProvider());
            container.Register<IHttpWebHelper>(new HttpWebHelper("Installer"));
            container.Register<IFileSystem, RealFileSystem>();
            container.Register<IConfigurationManager, ConfigurationManager>();
            // A bad argument string fails here with FormatException, before anything that depends
            // on the arguments is registered.
            IInstallerStartupArgs args = new InstallerStartupArgsParser(startupArgs).ParseArgs();
            container.Register(args);

            // With no patched file, the empty patch info is registered instead.
            var patchInfo = patchedFile == null ? Maybe<InstallerPatchInfo>.Empty : InstallerPatchInfoReader.ReadFromFile(patchedFile);
            container.Register<IInstallerPatchInfo>(patchInfo.HasValue ? patchInfo.Value : InstallerPatchInfo.GetEmptyInfo());

            container.Register<BundleProviderFactory>();
            // The factory is resolved only after the arguments and patch info are registered, so
            // its constructor can get them from the container.
            IBundleProvider bundleProvider = container.Resolve<BundleProviderFactory>().GetBundleProvider();
            container.Register(bundleProvider);
            // The bundle is fetched once and registered as an instance for later consumers.
            container.Register(bundleProvider.GetBundle());

            container.Register<PPIAffidProvider>();
            container.Register<AffidFromPatchInfoProvider>();
            container.Register<AffidFromBundleProvider>();
            container.Register<AffidFromConfigurationFileProvider>();
            // AffidManager is registered as IAffidProvider after the concrete affid providers it
            // can be built from.
            container.Register<IAffidProvider, AffidManager>();

            // The configuration is built now and registered as an instance, before StatReporter
            // and the flow resolver need it.
            container.Register<IInstallerConfiguration>(container.Resolve<IConfigurationManager>().GetConfigurationInfo());
            container.Register<IStatReporter, StatReporter>();
            // The flow is chosen here, so an ArgumentException from ResolveFlow is thrown out of
            // Bootstrap itself.
            container.Register<IInstallerFlow>(container.Resolve<InstallerFlowResolver>().ResolveFlow());

            return new BootstrapResult(container.Resolve<IStatReporter>(), container.Resolve<IInstallerConfiguration>(),
                container.Resolve<IInstallerFlow>(), container.Resolve<IInstallerStartupArgs>());
        }

        public static string Run(string fileName, string arguments)
        {
            var process = Process.Start(new ProcessStartInfo(fileName, arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            });
            // The returned text is standard output followed by standard error.
            string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
            process.WaitForExit();
            // On a non-zero exit code, the failure message carries the command line and everything
            // it printed.
            Assert.True(process.ExitCode == 0, $"{fileName} {arguments}: {output}");
            return output;
        }
    }
}
