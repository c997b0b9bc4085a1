/*
 * Exercises AddressLoader and DocumentDownloader against a LocalServer whose Files and Statuses
 * maps decide what each path returns and whose Requests list records every call. Each test first
 * calls Temp.Repository with the server's base URL, and the address loads pass only a type and an
 * id, so they depend on that setup. Address tests check the rendered Html, the collected phone
 * numbers and the navigation lines for each entity type. Download tests check the file contents,
 * the Authorization header, progress reports and how errors map to exceptions.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BraneRix.Shared;
using Xunit;
using Zalvomex.Common.Feature.Adressen;
using Zalvomex.Common.Feature.Downloads;

namespace Tests
{
    public class ZalvomexTests
    {
        private const string StandortGuid = "6a1e3c52-3d4f-4b8e-9c1a-0d2b7e5f8a10";

        /// <summary>
        /// Wraps the type and id in a fresh Adresse and returns the loader's success flag.
        /// </summary>
        private static Task<bool> Load(AddressLoader loader, Adresse.AdressenEntityType type, string id)
        {
            return loader.Load(new Adresse { EntityType = type, Id = id });
        }

        [Fact]
        public async Task EachAddressTypeLoadsItsHtmlPhoneNumbersAndNavigation()
        {
            using var server = new LocalServer();
            var settings = Temp.Repository(server.BaseUrl);
            // Representative fragment shared by the Mietstation and Stuetzpunkthaendler payloads.
            const string vertreter = "\"FirmenVertreter\": { \"Name\": \"Jonas\", \"Mobil\": \"0171\", \"Telefon\": \"040\" }";
            // Telefon is empty here and is expected to be dropped, so the phone list is 0170, 030.
            server.Files["Beratung/7"] = "{ \"Id\": 7, \"Name\": \"Nord <Team>\", \"Mitarbeiter\": { \"Name\": \"Anna\", \"Mobil\": \"0170\", \"Telefon\": \"\", \"TelefonGeschaeftlich\": \"030\" } }";
            server.Files["Mietstation/" + StandortGuid] = "{ \"Name\": \"Hafen\", \"Strasse\": \"Kai 4\", \"Plz\": \"20457\", \"Ort\": \"Hamburg\", \"Telefon\": \"041\", \"Mobil\": \"0172\", " + vertreter + " }";
            server.Files["Stuetzpunkthaendler/" + StandortGuid] = "{ \"Name\": \"Süd & Söhne\", \"Strasse\": \"Weg 1\", \"Plz\": \"80331\", \"Ort\": \"München\", \"Telefon\": \"089\", " + vertreter + " }";
            // ServiceStuetzpunkt data comes from this file in the repository path, not from the
            // server; the extra entry with a random Id means the loader must match by Id.
            File.WriteAllText(Path.Combine(settings.RepositoryPath, "servicestuetzpunkt.json"),
                "[{ \"Id\": \"" + Guid.NewGuid() + "\", \"Name\": \"Other\" }, { \"Id\": \"" + StandortGuid + "\", \"Name\": \"West\", \"Strasse\": \"Ufer 3\", \"Plz\": \"50667\", \"Ort\": \"Köln\", \"Mobil\": \"0174\" }]");
            // One loader is reused for all four loads, so each load must replace the Html and
            // phone list left by the one before.
            var loader = new AddressLoader();

            Assert.True(await Load(loader, Adresse.AdressenEntityType.Beratung, "7"));
            Assert.Contains("Nord &lt;Team&gt;", loader.Html);
            Assert.Contains("Anna", loader.Html);
            Assert.Equal(new[] { "0170", "030" }, loader.PhoneNumbers);

            Assert.True(await Load(loader, Adresse.AdressenEntityType.Mietstation, StandortGuid));
            Assert.Contains("Kai 4<br/>20457 Hamburg", loader.Html);
            // Expected order is the representative's Mobil 0171 and Telefon 040, then the
            // station's Mobil 0172 and Telefon 041.
            Assert.Equal(new[] { "0171", "040", "0172", "041" }, loader.PhoneNumbers);
            Assert.Equal(("Kai 4", "20457 Hamburg"), (loader.StreetForNavigation, loader.CityForNavigation));

            Assert.True(await Load(loader, Adresse.AdressenEntityType.Stuetzpunkthaendler, StandortGuid));
            // ü and ö are expected as numeric entities and & as &amp;.
            Assert.Contains("S&#252;d &amp; S&#246;hne", loader.Html);
            Assert.Contains("Jonas", loader.Html);
            Assert.Equal("80331 München", loader.CityForNavigation);

            Assert.True(await Load(loader, Adresse.AdressenEntityType.ServiceStuetzpunkt, StandortGuid));
            Assert.Contains("West", loader.Html);
            Assert.Equal(new[] { "0174" }, loader.PhoneNumbers);
            Assert.Equal("Ufer 3", loader.StreetForNavigation);
        }

        [Fact]
        public async Task AnUnknownOrUnparseableIdGivesFalseAndKeepsTheEarlierValues()
        {
            using var server = new LocalServer();
            Temp.Repository(server.BaseUrl);
            // Html is preset so the test can show that failed loads leave it untouched.
            var loader = new AddressLoader { Html = "earlier" };

            Assert.False(await Load(loader, Adresse.AdressenEntityType.Beratung, "8"));
            Assert.False(await Load(loader, Adresse.AdressenEntityType.Beratung, "not a number"));
            // A fresh Guid parses, so it is requested, but no file is registered for it.
            Assert.False(await Load(loader, Adresse.AdressenEntityType.Mietstation, Guid.NewGuid().ToString()));
            Assert.False(await Load(loader, Adresse.AdressenEntityType.Stuetzpunkthaendler, "not a guid"));
            // This test writes no servicestuetzpunkt.json.
            Assert.False(await Load(loader, Adresse.AdressenEntityType.ServiceStuetzpunkt, StandortGuid));
            Assert.Equal("earlier", loader.Html);
            // Ids that don't parse never reach the server, and no servicestuetzpunkt.json is there.
            Assert.Equal(2, server.Requests.Count);
        }

        [Fact]
        public async Task TheDownloaderFetchesTheFileWithTheBearerTokenAndReportsProgress()
        {
            using var server = new LocalServer();
            var settings = Temp.Repository(server.BaseUrl);
            server.Files["Dokument/1"] = "%PDF-1.4 placeholder";
            var destination = Path.Combine(settings.TempPathForDownloads, "1.pdf");
            DownloadProgressInfo last = null;
            var downloader = new DocumentDownloader { Name = "Prospekt", BearerToken = "token-1", DownloadProgress = p => last = p };

            await downloader.DownloadAsync(server.BaseUrl + "Dokument/1", destination);

            Assert.Equal("%PDF-1.4 placeholder", File.ReadAllText(destination));
            // Single also asserts that exactly one request was made.
            Assert.Equal("Bearer token-1", server.Requests.Single().Authorization);
            Assert.True(last.IsFinished);
            // PercentComplete is a fraction, so 1f means complete.
            Assert.Equal(("Prospekt", 1f), (last.Name, last.PercentComplete));
            // The indicator must be cleared once the download ends.
            Assert.False(settings.NetworkActivityIndicatorVisible);
        }

        [Fact]
        public async Task A401GivesAccessDeniedAndOtherErrorsADownloadExceptionLeavingNoFile()
        {
            using var server = new LocalServer();
            var settings = Temp.Repository(server.BaseUrl);
            // Forces a 401 status for this path.
            server.Statuses["Dokument/secret"] = 401;
            var destination = Path.Combine(settings.TempPathForDownloads, "x.pdf");
            var downloader = new DocumentDownloader();

            await Assert.ThrowsAsync<DownloadAccessDeniedException>(() => downloader.DownloadAsync(server.BaseUrl + "Dokument/secret", destination));
            // "missing" has no entry in Files or Statuses, and the resulting WebException is
            // expected as the inner exception.
            var notFound = await Assert.ThrowsAsync<DownloadException>(() => downloader.DownloadAsync(server.BaseUrl + "Dokument/missing", destination));

            Assert.IsType<System.Net.WebException>(notFound.InnerException);
            // Neither failure may leave a file behind, and the indicator is cleared on errors too.
            Assert.False(File.Exists(destination));
            Assert.False(settings.NetworkActivityIndicatorVisible);
        }
    }
}
