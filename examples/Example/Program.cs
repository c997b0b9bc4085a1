// The libraries' one short example: loads the address that the command line names and, given a
// document id as well, downloads that document into the offline store.
// Usage: Example DATA_DIR API_BASE_URL ENTITY_TYPE ID [DOCUMENT_ID]
using System;
using System.IO;
using System.Threading.Tasks;
using BraneRix.Shared;
using Unity;
using Zalvomex.Common;
using Zalvomex.Common.Feature.Adressen;
using Zalvomex.Common.Feature.Downloads;
using Zalvomex.Shared;

namespace Example
{
    public static class Program
    {
        public static async Task<int> Main(string[] args)
        {
            // With fewer than four arguments, the program prints the usage and exits with 2. The
            // fifth argument is optional.
            if (args.Length < 4)
            {
                Console.Error.WriteLine("Usage: Example DATA_DIR API_BASE_URL ENTITY_TYPE ID [DOCUMENT_ID]");
                return 2;
            }

            // The services are registered first because the shared code resolves them from
            // ServiceLocator when it runs.
            ServiceLocator.Current.RegisterInstance<ISettings>(new Settings(args[0], args[1]));
            ServiceLocator.Current.RegisterInstance<IIOServices>(new IOServices());
            ServiceLocator.Current.RegisterInstance<ISystemServices>(new SystemServices());

            var loader = new AddressLoader();
            // Enum.Parse is case-sensitive and throws for an unknown name, so for example
            // "Mietstation" works and "mietstation" does not. The Id stays text.
            var address = new Adresse { EntityType = Enum.Parse<Adresse.AdressenEntityType>(args[2]), Id = args[3] };
            // When Load returns false, none of the loader's properties are printed.
            if (await loader.Load(address))
            {
                Console.WriteLine("Html: " + loader.Html);
                Console.WriteLine("PhoneNumbers: " + string.Join(", ", loader.PhoneNumbers));
                Console.WriteLine("StreetForNavigation: " + loader.StreetForNavigation);
                Console.WriteLine("CityForNavigation: " + loader.CityForNavigation);
            }
            else
            {
                Console.WriteLine("The address was not loaded.");
            }

            if (args.Length > 4)
            {
                // Guid.Parse throws for text that is not a Guid. The same Guid serves as both Id
                // and DokumentId.
                var id = Guid.Parse(args[4]);
                var document = new Download { Id = id, DokumentId = id, Name = "Dokument " + id, Typ = "application/pdf", Aktualisierungsdatum = DateTime.Now };
                var store = DocumentStore.Current;

                // A copy from an earlier run is replaced.
                store.DeleteDocument(document);

                var downloader = new DocumentDownloader
                {
                    Name = document.Name,
                    DownloadProgress = p => Console.WriteLine($"{p.Name}: {p.BytesReceived} of {p.TotalBytes} bytes")
                };
                // A failed download throws here, so AddDocument runs only after the file has fully
                // arrived.
                await downloader.DownloadAsync(store.GetRemoteUrl(document), store.GetPathForLocalDocument(document));
                store.AddDocument(document);

                foreach (var downloaded in store.GetDocumentsForDownloadedFiles())
                {
                    Console.WriteLine("Downloaded: " + downloaded);
                }
            }

            // The exit code is 0 even when the address was not loaded.
            return 0;
        }

        private class Settings : ISettings
        {
            public Settings(string directory, string apiBaseUrl)
            {
                // The three store folders all go under DATA_DIR. ApiBaseUrl is used unchanged, so
                // it must end with "/".
                RepositoryPath = Path.Combine(directory, "repository");
                RepositoryPathForFiles = Path.Combine(directory, "files");
                TempPathForDownloads = Path.Combine(directory, "temp");
                ApiBaseUrl = apiBaseUrl;
            }

            public string RepositoryPath { get; }
            public string RepositoryPathForFiles { get; }
            public string TempPathForDownloads { get; }
            public string ApiBaseUrl { get; }
        }

        private class SystemServices : ISystemServices
        {
            private bool _visible;

            public bool NetworkActivityIndicatorVisible
            {
                get => _visible;
                set
                {
                    _visible = value;
                    // This logs on every assignment, even when the value does not change.
                    Console.WriteLine("Network activity indicator " + (value ? "shown" : "hidden"));
                }
            }
        }
    }
}
