using System;
using System.Diagnostics;
using System.IO;
using BraneRix.Android;
using BraneRix.SharedWikitube;
using Launcher;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The app started on the launcher's device, with a device data folder of its own and the AR
    /// backend on a local server.
    /// </summary>
    public sealed class AppSession : IDisposable
    {
        public const string Catalogue = "{ \"Images\": { \"File\": { \"MediaId\": \"100\", \"Checksum\": \"t1\" } }, \"Models\": ["
            + "{ \"SitecoreId\": \"m1\", \"ImageId\": \"target-1\", \"ModelFile\": { \"MediaId\": \"101\", \"Checksum\": \"CHECKSUM\" } },"
            + "{ \"SitecoreId\": \"m2\", \"ImageId\": \"target-2\", \"ModelFile\": { \"MediaId\": \"102\", \"Checksum\": \"c1\" } }] }";

        public AppSession()
        {
            Server.Files["api/ar/1"] = Catalogue.Replace("CHECKSUM", "b1");
            foreach (var mediaId in new[] { "100", "101", "102" })
            {
                Server.Files["api/armediafile/" + mediaId] = "placeholder " + mediaId;
            }

            var data = Temp.Folder();
            Documents = Path.Combine(data, "Documents");
            Directory.CreateDirectory(Documents);
            Environment.SetEnvironmentVariable("HOME", data);
            Environment.SetEnvironmentVariable("AR_BACKEND_HOST", Server.BaseUrl);
            ArFileStore.Shared.DocumentsPath = Documents;
            ArDataStore.Shared.DeleteAllFiles();
            ArFileStore.Shared.DocumentsPath = null;
            ArFileStore.WikitudeWebFilesIndex = 0;
            Start();
        }

        public LocalServer Server { get; } = new LocalServer();

        public string Documents { get; }

        public Device Device { get; private set; }

        public MainActivity Activity => (MainActivity)Device.Activity;

        public string Screen => Device.Screen();

        /// <summary>
        /// Starts the app, as Android does, on the same device data.
        /// </summary>
        public void Start() => Device = new Device(typeof(MainActivity).Assembly);

        public string Input(params string[] lines)
        {
            var screen = "";
            foreach (var line in lines)
            {
                screen = Device.Input(line);
            }

            return screen;
        }

        /// <summary>
        /// Lets the UI thread run until the screen shows the text.
        /// </summary>
        public string WaitFor(string text)
        {
            var clock = Stopwatch.StartNew();
            var screen = Screen;
            while (!screen.Contains(text) && clock.ElapsedMilliseconds < 10000)
            {
                screen = Device.Input("wait 50");
            }

            Assert.Contains(text, screen);
            return screen;
        }

        /// <summary>
        /// Opens the AR screen and downloads every file, up to the all-downloaded dialog's OK.
        /// </summary>
        public string DownloadAll()
        {
            Input("drawer", "tap nav_ar");
            WaitFor("download_button Button \"Download\"\n");
            Input("tap download_button");
            WaitFor("The models have been successfully downloaded.");
            return Input("ok");
        }

        /// <summary>
        /// Installs the files, changes a model's checksum in the catalogue, starts the app again
        /// and opens the AR screen, which offers the update.
        /// </summary>
        public string RestartWithUpdate()
        {
            DownloadAll();
            Device.Stop();
            Server.Files["api/ar/1"] = Catalogue.Replace("CHECKSUM", "b2");
            Start();
            Input("drawer", "tap nav_ar");
            return WaitFor("info_label TextView \"An update for the models is available.\"");
        }

        public void Dispose()
        {
            Device.Stop();
            Server.Dispose();
        }
    }
}
