/*
 * Shared test helpers: a loopback HTTP server that answers and records requests, settings that
 * point the document store at a temp repository, and temp folders. The assembly-level attribute
 * runs tests one at a time, so tests that reset the singletons never overlap.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Unity;
using Xunit;
using Zalvomex.Common;
using Zalvomex.Common.Feature.Downloads;
using Zalvomex.Shared;

// The singletons (ServiceLocator, DocumentStore.Current, the Shared instances) are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// A web server on 127.0.0.1 that serves Files by path and answers Statuses, 404 for the rest,
    /// and records the requests.
    /// </summary>
    public sealed class LocalServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        public LocalServer()
        {
            // Port 0 lets the OS pick a free port. The probe is stopped before HttpListener starts
            // on that same port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            BaseUrl = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
            probe.Stop();
            _listener.Prefixes.Add(BaseUrl);
            _listener.Start();
            // The serving loop runs on a pool thread so the constructor returns at once, and it
            // handles one request at a time.
            Task.Run(Serve);
        }

        public string BaseUrl { get; }
        public ConcurrentDictionary<string, string> Files { get; } = new ConcurrentDictionary<string, string>();
        public ConcurrentDictionary<string, int> Statuses { get; } = new ConcurrentDictionary<string, int>();
        public ConcurrentQueue<(string Path, string Authorization)> Requests { get; } = new ConcurrentQueue<(string, string)>();

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    // GetContextAsync throws once the listener is closed, which ends the loop
                    // after Dispose.
                    return;
                }

                // Paths are matched without their leading slash, so a request for /api/ar/1 looks
                // up api/ar/1.
                var path = context.Request.Url.AbsolutePath.TrimStart('/');
                // Each request is recorded before it is answered, failed ones included, which lets
                // tests count retries.
                Requests.Enqueue((path, context.Request.Headers["Authorization"]));
                if (Files.TryGetValue(path, out var body))
                {
                    var bytes = Encoding.UTF8.GetBytes(body);
                    context.Response.ContentLength64 = bytes.Length;
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                }
                else
                {
                    // A path found in Files takes precedence over Statuses; a path in neither gets
                    // 404.
                    context.Response.StatusCode = Statuses.TryGetValue(path, out var status) ? status : 404;
                }

                context.Response.Close();
            }
        }

        public void Dispose() => _listener.Close();
    }

    /// <summary>
    /// One object serves as both settings and system services, and each property only stores what
    /// it is given.
    /// </summary>
    public class TestSettings : ISettings, ISystemServices
    {
        public string RepositoryPath { get; set; }
        public string RepositoryPathForFiles { get; set; }
        public string TempPathForDownloads { get; set; }
        public string ApiBaseUrl { get; set; }
        public bool NetworkActivityIndicatorVisible { get; set; }
    }

    public static class Temp
    {
        public static string Folder()
        {
            // Each call makes a folder with a new GUID name under a shared folder in the system
            // temp path, so folders from separate calls never coincide.
            var path = Path.Combine(Path.GetTempPath(), "branerix-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// Registers IOServices and settings for a new, empty repository, as the libraries' caller
        /// does.
        /// </summary>
        public static TestSettings Repository(string apiBaseUrl = "http://127.0.0.1:9/")
        {
            var folder = Folder();
            var settings = new TestSettings
            {
                RepositoryPath = Path.Combine(folder, "repository"),
                RepositoryPathForFiles = Path.Combine(folder, "files"),
                TempPathForDownloads = Path.Combine(folder, "temp"),
                ApiBaseUrl = apiBaseUrl
            };
            // The same object is registered for both interfaces, together with a new IOServices,
            // replacing the registrations of any earlier test.
            ServiceLocator.Current.RegisterInstance<ISettings>(settings);
            ServiceLocator.Current.RegisterInstance<ISystemServices>(settings);
            ServiceLocator.Current.RegisterInstance<IIOServices>(new IOServices());
            // The three folders exist before DocumentStore.Current initializes its categories and
            // documents under the new settings.
            Directory.CreateDirectory(settings.RepositoryPath);
            Directory.CreateDirectory(settings.RepositoryPathForFiles);
            Directory.CreateDirectory(settings.TempPathForDownloads);
            DocumentStore.Current.InitCategories();
            DocumentStore.Current.InitDocuments();
            return settings;
        }
    }
}
