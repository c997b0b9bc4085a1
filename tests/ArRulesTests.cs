/*
 * Tests the AR rules without the device: the update plan, the generated world HTML and script, the
 * orientation script and the localized texts. Plan goes through the shared ArDataStore. It sets
 * the installed and incoming catalogues, calls ApplyUpdateActions and reads FileUpdateActions, so
 * each call overwrites the state left by the previous one. The world test runs the generated
 * JavaScript in Jint against a small fake of the AR API and records which model each target shows.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BraneRix.SharedWikitube;
using BraneRix.SharedWikitube.Model;
using Xunit;

namespace Tests
{
    public class ArRulesTests
    {
        /// <summary>
        /// Builds an ArData whose tracker file has MediaId 100 and the given checksum, with one
        /// Model3D for each tuple; the tuple's target becomes ImageTargetName.
        /// </summary>
        private static ArData Catalogue(string trackerChecksum, params (string id, string mediaId, string checksum, string target)[] models)
        {
            return new ArData
            {
                ImageTargets = new ImageTargetsContainer { File = new MediaFile { MediaId = "100", Checksum = trackerChecksum } },
                Models = models.Select(m => new Model3D { Id = m.id, ImageTargetName = m.target, File = new MediaFile { MediaId = m.mediaId, Checksum = m.checksum } }).ToList()
            };
        }

        private static List<FileUpdateAction> Plan(ArData installed, ArData incoming)
        {
            ArDataStore.Shared.Data = installed;
            ArDataStore.Shared.PendingUpdateData = incoming;
            ArDataStore.Shared.ApplyUpdateActions();
            return ArDataStore.Shared.FileUpdateActions;
        }

        /// <summary>
        /// Joins the plan as Action:Type:MediaId, separated by spaces. A null plan gives "none" and
        /// an empty plan gives an empty string, so the two stay distinguishable.
        /// </summary>
        private static string Describe(List<FileUpdateAction> plan)
        {
            return plan == null ? "none" : string.Join(" ", plan.Select(a => $"{a.FileAction}:{a.FileType}:{a.File.MediaId}"));
        }

        [Fact]
        public void TheUpdatePlanAddsReplacesAndDeletesFiles()
        {
            var installed = Catalogue("t1", ("m1", "101", "a", "target-1"), ("m2", "102", "b", "target-2"));

            // With nothing installed, each incoming file is added, the tracker listed first.
            Assert.Equal("Add:ImageTargetsContainer:100 Add:Model3D:101 Add:Model3D:102", Describe(Plan(null, installed)));
            // Tracker checksum t1 to t2 and model m1 checksum a to a2 give replacements; m2 is
            // missing from the incoming catalogue, so its file is deleted.
            Assert.Equal("Replace:ImageTargetsContainer:100 Replace:Model3D:101 Delete:Model3D:102",
                Describe(Plan(installed, Catalogue("t2", ("m1", "101", "a2", "target-1")))));
            // m2 keeps its id but moves from media 102 to 103, which gives an add of 103 and a
            // delete of 102 rather than a replace.
            Assert.Equal("Add:Model3D:103 Delete:Model3D:102",
                Describe(Plan(installed, Catalogue("t1", ("m1", "101", "a", "target-1"), ("m2", "103", "b", "target-2")))));
        }

        [Fact]
        public void AMetadataChangeGivesAnEmptyPlanAndNoChangeNone()
        {
            var installed = Catalogue("t1", ("m1", "101", "a", "target-1"));

            // Only the image target name changed, with no checksum or media id changed, so a plan
            // exists but is empty.
            Assert.Empty(Plan(installed, Catalogue("t1", ("m1", "101", "a", "target-2"))));
            // An identical catalogue yields no plan at all, which Describe shows as "none", and no
            // update is reported.
            Assert.Equal("none", Describe(Plan(installed, Catalogue("t1", ("m1", "101", "a", "target-1")))));
            Assert.False(ArDataStore.Shared.UpdatesAvailable);
        }

        [Fact]
        public void TheWorldFilesAreWrittenUnderTheNextIndexWithOneEntryAModel()
        {
            // The first call is made only to learn the index it used; afterwards the ar folder
            // must hold just the second call's pair, so the first call's files are gone.
            ArFileStore.Shared.DocumentsPath = Temp.Folder();
            ArDataStore.Shared.Data = Catalogue("t1", ("m1", "101", "a", "target \"1\""), ("m2", "102", "b", "target-2"));
            ArFileStore.Shared.CreateWikitudeFiles();
            var index = ArFileStore.WikitudeWebFilesIndex;

            ArFileStore.Shared.CreateWikitudeFiles();

            var ar = Path.Combine(ArFileStore.Shared.DocumentsPath, "ar");
            Assert.Equal(new[] { $"index{index + 1}.html", $"scene{index + 1}.js" }, Directory.GetFiles(ar).Select(Path.GetFileName).OrderBy(n => n));
            Assert.Equal(Path.Combine(ar, $"index{index + 1}.html"), ArFileStore.Shared.WikitudeHtmlFilePath);
            Assert.Contains($"<script src=\"scene{index + 1}.js\"></script>", File.ReadAllText(ArFileStore.Shared.WikitudeHtmlFilePath));
            var script = File.ReadAllText(Path.Combine(ar, $"scene{index + 1}.js"));
            // The target name's quotes appear escaped inside a double-quoted JavaScript string.
            Assert.Contains("World.addEntry(\"target \\\"1\\\"\", 'imageTrackable", script);
            Assert.Contains("', '101.wt3');", script);
            Assert.Contains("', '102.wt3');", script);
            // Counts the addEntry calls: one for each model, two here.
            Assert.Equal(2, script.Split("World.addEntry(").Length - 1);
            Assert.Contains("new AR.TargetCollectionResource(\"tracker.wtc\")", script);
            Assert.Contains("var deviceOrientation = 'up';", script);
            // Removing "} else " makes the check pass whether the right branch is written as a
            // plain if or as an else-if.
            Assert.Contains("if (deviceOrientation === 'right')", script.Replace("} else ", ""));
            Assert.DoesNotContain("$", script);
        }

        [Fact]
        public void TheWorldShowsTheModelOnEveryTargetThatNamesIt()
        {
            // Fake AR and document objects. Each ImageTrackable stores its options and appends the
            // path of every model drawn on it to shown, under the target's name.
            var engine = new Jint.Engine().Execute(@"
                var shown = {}, trackables = [], document = { addEventListener: function() {} };
                var AR = {
                    TargetCollectionResource: function() {}, ImageTracker: function() {}, platform: { sendJSONObject: function() {} },
                    Model: function(path) { this.path = path; this.rotate = {}; this.scale = {}; },
                    ImageTrackable: function(tracker, name, options) {
                        this.drawables = { addCamDrawable: function(model) { shown[name] = (shown[name] || '') + model.path; } };
                        trackables.push(options);
                    }
                };");
            var builder = new WikitudeWebContentBuilder("scene.js", "tracker.wtc", "models");

            // Both models use media 101 but name different targets.
            engine.Execute(builder.JsString(Catalogue("t1", ("m1", "101", "a", "target-1"), ("m2", "101", "a", "target-2")).Models));
            // Each trackable is recognized, lost and recognized again. The expected result has one
            // path for each target, so the second recognition must not add the model a second
            // time.
            engine.Execute("trackables.forEach(function(t) { t.onImageRecognized(); t.onImageLost(); t.onImageRecognized(); });");

            Assert.Equal("{\"target-1\":\"models/101.wt3\",\"target-2\":\"models/101.wt3\"}", engine.Evaluate("JSON.stringify(shown)").ToString());
        }

        [Theory]
        [InlineData(-9f, 2f, "right")]
        [InlineData(9f, -2f, "left")]
        [InlineData(1f, -9f, "down")]
        [InlineData(3f, 2f, "up")]
        [InlineData(0f, -1f, "up")]
        public void TheOrientationFollowsTheStrongerGravityAxis(float x, float y, string orientation)
        {
            // Strong x readings of -9 and 9 give right and left, and a y of -9 gives down, while
            // the weaker readings (3, 2) and (0, -1) stay at up.
            Assert.Equal($"deviceOrientation = '{orientation}';", DeviceOrientationMediator.Shared.JsStringToMediateOrientationFromGravityVector(x, y));
        }

        [Fact]
        public void AnUnknownLanguageGivesADashForEveryText()
        {
            // fr has no texts, so the title falls back to a dash, while de gives the German title.
            Assert.Equal("-", new ArLocalizedStrings { CurrentLanguage = "fr" }.DownloadButtonTitle);
            Assert.Equal("Herunterladen", new ArLocalizedStrings { CurrentLanguage = "de" }.DownloadButtonTitle);
        }
    }
}
