/*
 * Drives the app's activity through AppSession. Each test starts a fresh session, feeds it input
 * lines and checks the text screen the device renders, along with process-wide state such as the
 * registered logger and the AR stores' configuration. Navigation takes effect only after a "wait
 * 400" line lets the UI thread run, so a screen read straight after a drawer tap still shows the
 * previous page.
 */
using BraneRix.Android.Platform;
using BraneRix.SharedWikitube;
using Unity;
using Xunit;
using Zalvomex.Common;

namespace Tests
{
    public class AppTests
    {
        [Fact]
        public void TheStartRegistersTheLoggerConfiguresArAndShowsHomeWithInfoAndDeleteHidden()
        {
            // The session's constructor points the AR stores at a new Documents folder and the
            // local server before it starts the app, so the assertions below see that
            // configuration.
            using var app = new AppSession();

            var screen = app.Screen;

            Assert.IsType<LoggerForDroid>(ServiceLocator.Current.Resolve<ILogger>());
            Assert.Equal(app.Documents, ArFileStore.Shared.DocumentsPath);
            // A tuple lets one assertion cover both values: the host equals the server URL that
            // AppSession put in AR_BACKEND_HOST, and the app id is 1.
            Assert.Equal((app.Server.BaseUrl, 1), (ArBackendCommunicator.Shared.Config.Host, ArBackendCommunicator.Shared.Config.AppId));
            Assert.StartsWith("== Home\n", screen);
            Assert.Contains("home_text TextView \"Welcome to BraneRix.", screen);
            // An empty options list means Home shows no menu items, so info and delete_all are
            // hidden.
            Assert.Contains("options: \n", screen);
            Assert.DoesNotContain("nav_view", screen);
        }

        [Fact]
        public void TheDrawerNavigatesAndTheCurrentItemOnlyClosesIt()
        {
            using var app = new AppSession();

            // Straight after the tap the screen still reads Home; Contact appears only after the
            // wait below.
            Assert.Contains("== Home", app.Input("drawer", "tap nav_contact"));
            var contact = app.Input("wait 400");
            Assert.Contains("== Contact", contact);
            Assert.Contains("contact_text TextView \"Questions about our products?", contact);

            Assert.Contains("nav_view NavigationView: nav_ar nav_links nav_contact", app.Input("drawer"));
            // Tapping the item that is already shown only closes the drawer and leaves Contact in
            // place.
            var again = app.Input("tap nav_contact", "wait 400");
            Assert.DoesNotContain("nav_view", again);
            Assert.Contains("contact_text", again);

            Assert.Contains("== Mixed Reality", app.Input("tap nav_ar", "wait 400"));
            Assert.Contains("download_button Button", app.Screen);
        }

        [Fact]
        public void LinksStartsTheViewIntentForTheStoriesSite()
        {
            using var app = new AppSession();

            var screen = app.Input("drawer", "tap nav_links", "wait 400");

            // Links records a view intent instead of opening a page, so Home stays and the drawer
            // closes.
            Assert.Contains("intent: android.intent.action.VIEW https://www.stories.example/", screen);
            Assert.StartsWith("== Home", screen);
            Assert.DoesNotContain("nav_view", screen);
        }

        [Fact]
        public void BackClosesAnOpenDrawerElseFinishes()
        {
            using var app = new AppSession();

            // The first back only closes the open drawer; the second back, with no drawer open,
            // finishes the activity.
            var closed = app.Input("drawer", "back");
            Assert.DoesNotContain("nav_view", closed);
            Assert.DoesNotContain("activity finished", closed);

            Assert.Contains("activity finished", app.Input("back"));
        }

        [Fact]
        public void ForcedReloadArFeatureLoadsTheArScreen()
        {
            using var app = new AppSession();

            // Calling the activity directly switches to the AR screen at once, but the download
            // button appears only after the background check, hence WaitFor.
            app.Activity.ForcedReloadArFeature(true);

            Assert.Contains("== Mixed Reality", app.Screen);
            app.WaitFor("download_button Button \"Download\"\n");
        }
    }
}
