/*
 * Drives the AR screen end to end through AppSession and the local server: the catalogue check,
 * downloading, camera permission, the running world view, updates, deletion and failures. WaitFor
 * covers steps whose screen changes after a background check or download, and plain Input covers
 * steps that render at once. Several tests also inspect the files under the session's Documents
 * folder or count the requests the server recorded.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace Tests
{
    public class ArScreenTests
    {
        [Fact]
        public void CheckAndDownloadEnterArModeWithTheFilesInstalled()
        {
            using var app = new AppSession();
            app.Input("drawer", "tap nav_ar");

            var check = app.WaitFor("download_button Button \"Download\"\n");
            Assert.Contains("To use Mixed Reality, please download the models.", check);
            // The 3 counts the tracker and both models in the catalogue.
            Assert.Contains("Models downloading...\n0 / 3", app.Input("tap download_button"));
            app.WaitFor("dialog: The models have been successfully downloaded. [OK]");
            // Confirming the success dialog asks for the camera, and AR mode starts only after
            // "allow".
            Assert.Contains("permission request: android.permission.CAMERA", app.Input("ok"));

            var ar = app.Input("allow");
            // The session resets the world file index to 0, so the first world files use index 1;
            // the script stays empty until the device is tilted.
            Assert.Contains($"ArchitectView world={Path.Combine(app.Documents, "ar", "index1.html")} script=\n", ar);
            Assert.Contains("options: info delete_all\n", ar);
            Assert.DoesNotContain("info_panel", ar);
            // The tracker is stored as tracker.wtc and each model as its media id plus .wt3,
            // holding the bodies the server sent.
            Assert.Equal("placeholder 100", File.ReadAllText(Path.Combine(app.Documents, "ar", "tracker.wtc")));
            Assert.Equal(new[] { "101.wt3", "102.wt3" }, Directory.GetFiles(Path.Combine(app.Documents, "ar", "models")).Select(Path.GetFileName).OrderBy(n => n));
            Assert.Contains("scene1.js", File.ReadAllText(Path.Combine(app.Documents, "ar", "index1.html")));
            Assert.Contains("'101.wt3'", File.ReadAllText(Path.Combine(app.Documents, "ar", "scene1.js")));

            // Gravity (-9, 2) sends the right-orientation script to the world view.
            Assert.Contains("script=deviceOrientation = 'right';", app.Input("tilt -9 2"));
            // JSON messages from the world drive the loading label and the activity indicator,
            // which disappears once the model has finished loading.
            var loading = app.Input("world {\"modelDidStartLoading\":\"101.wt3\"}");
            Assert.Contains("info_label TextView \"Loading models...\"", loading);
            Assert.Contains("activity_indicator", loading);
            Assert.DoesNotContain("activity_indicator", app.Input("world {\"modelDidFinishLoading\":\"101.wt3\"}"));
            Assert.Contains("dialog: Point the camera at a marked image", app.Input("tap info"));
            app.Input("ok");

            // Pausing removes the world view and resuming restores it; leaving through the drawer
            // removes both the view and the AR options.
            Assert.DoesNotContain("ArchitectView", app.Input("pause"));
            Assert.Contains("ArchitectView world=", app.Input("resume"));
            var left = app.Input("drawer", "tap nav_contact", "wait 400");
            Assert.DoesNotContain("ArchitectView", left);
            Assert.Contains("options: \n", left);
        }

        [Fact]
        public void AFailedDownloadShowsTheErrorAndTheNextTryResumes()
        {
            using var app = new AppSession();
            // Without 102 the download fails partway. After 102 is restored, 101 has been fetched
            // once and 102 twice, so the retry keeps the files it already downloaded.
            app.Server.Files.TryRemove("api/armediafile/102", out _);
            app.Input("drawer", "tap nav_ar");
            app.WaitFor("download_button Button \"Download\"\n");

            app.Input("tap download_button");
            app.WaitFor("dialog: An error occurred during downloading. [OK]");
            app.Server.Files["api/armediafile/102"] = "placeholder 102";
            app.Input("ok");
            app.WaitFor("download_button Button \"Download\"\n");
            app.Input("tap download_button");

            app.WaitFor("The models have been successfully downloaded.");
            Assert.Equal(1, app.Server.Requests.Count(r => r.Path == "api/armediafile/101"));
            Assert.Equal(2, app.Server.Requests.Count(r => r.Path == "api/armediafile/102"));
        }

        [Fact]
        public void WithoutABackendTheCheckShowsTheDownloadError()
        {
            using var app = new AppSession();
            // With nothing served, the catalogue request itself fails, the error dialog appears
            // and the download button stays disabled.
            app.Server.Files.Clear();

            app.Input("drawer", "tap nav_ar");

            app.WaitFor("dialog: An error occurred during downloading. [OK]");
            Assert.Contains("download_button Button \"Download\" (disabled)", app.Screen);
        }

        [Fact]
        public void AnUpdateOffersSkipWhichEntersArWithTheInstalledFiles()
        {
            using var app = new AppSession();

            // After the restart, m1's checksum is b2 instead of b1, so the screen offers both Skip
            // and Download.
            var update = app.RestartWithUpdate();
            Assert.Contains("skip_button Button \"Skip\"", update);
            Assert.Contains("download_button Button \"Download\"\n", update);

            app.Input("tap skip_button", "allow");
            Assert.Contains("ArchitectView world=", app.Screen);
            // Skipping keeps the model file downloaded before the restart.
            Assert.Equal("placeholder 101", File.ReadAllText(Path.Combine(app.Documents, "ar", "models", "101.wt3")));
        }

        [Fact]
        public void AFailedUpdateDownloadShowsOnlyTheError()
        {
            using var app = new AppSession();
            app.RestartWithUpdate();
            // 101 is the changed model, so removing it makes the update download fail; the extra
            // wait checks that no success dialog follows the error.
            app.Server.Files.TryRemove("api/armediafile/101", out _);

            app.Input("tap download_button");

            app.WaitFor("dialog: An error occurred during downloading. [OK]");
            Assert.DoesNotContain("successfully downloaded", app.Input("wait 200"));
        }

        [Fact]
        public void DeleteAllStopsArDeletesTheFilesAndChecksAgain()
        {
            using var app = new AppSession();
            app.DownloadAll();
            app.Input("allow");

            // Confirming leaves AR mode, deletes the tracker and models, and checks the catalogue
            // again, which is the second request for api/ar/1.
            Assert.Contains("dialog: All downloaded models are being deleted to free up memory. [Delete Files] [Cancel]", app.Input("tap delete_all"));
            var deleted = app.Input("ok");

            Assert.DoesNotContain("ArchitectView", deleted);
            Assert.False(File.Exists(Path.Combine(app.Documents, "ar", "tracker.wtc")));
            Assert.Empty(Directory.GetFiles(Path.Combine(app.Documents, "ar", "models")));
            app.WaitFor("download_button Button \"Download\"\n");
            Assert.Equal(2, app.Server.Requests.Count(r => r.Path == "api/ar/1"));
        }

        [Fact]
        public void ADeniedCameraOffersTheAppSettings()
        {
            using var app = new AppSession();
            app.DownloadAll();

            // Denying the camera shows a dialog instead of AR mode, and confirming that dialog
            // opens the app-details settings for the package.
            var denied = app.Input("deny");

            Assert.Contains("dialog: Please grant access to the camera for Mixed Reality. [Open Settings] [Cancel]", denied);
            Assert.DoesNotContain("ArchitectView", denied);
            Assert.Contains("intent: android.settings.APPLICATION_DETAILS_SETTINGS package:com.branerix.android", app.Input("ok"));
        }
    }
}
