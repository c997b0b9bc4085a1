/*
 * Keeps a local repository of download categories and download entries as two JSON files, plus a
 * folder of downloaded PDFs named by document Guid and a temp folder. Paths come from ISettings
 * and file access goes through IIOServices, both resolved from the service locator on each call.
 * The single instance is created on first access to Current. Its constructor creates missing
 * folders and empty stores, then prunes the temp folder. Document writes replace the whole file
 * and are rejected when two entries share an Id; reads return lists sorted by SortOrder or by
 * Name.
 */
using System;
using System.Linq;
using System.IO;
using System.Collections.Generic;
using Newtonsoft.Json;
using Unity;



namespace Zalvomex.Common.Feature.Downloads
{
    public class DocumentStore
    {
        private const string CATEGORY_STORE = "categories.json";
        private const string DOCUMENT_STORE = "downloads.json";

        /// <summary>
        /// Lazy&lt;T&gt; with default settings runs the constructor once, even under concurrent
        /// first access. This means the repository setup in the constructor happens once per
        /// process.
        /// </summary>
        private static Lazy<DocumentStore> _instance = new Lazy<DocumentStore>(
            () => new DocumentStore());

        public static DocumentStore Current
        {
            get
            {
                return _instance.Value;
            }
        }

        /// <summary>
        /// Holds all Documents collected from the device that the user
        /// has clicked. This allows us to show those documents even
        /// if "ShowAllDocuments" is false.
        /// </summary>
        List<Download> TemporaryDocuments { get; set; } = new List<Download>();

        private DocumentStore()
        {
            // The folders and empty stores must exist before the dump reads them, because every
            // read opens a store file.
            InitRepository();
            DumpRepositoryInfo();
            CheckCache();
        }

        //
        // Categories
        //
        public IList<Downloadkategorie> ReadCategories()
        {
            string path = Path.Combine(ServiceLocator.Current.Resolve<ISettings>().RepositoryPath, CATEGORY_STORE);

            using (var reader = ServiceLocator.Current.Resolve<IIOServices>().GetStreamReader(path))
            {
                var categories = JsonConvert.DeserializeObject<List<Downloadkategorie>>(reader.ReadToEnd());

                // A store whose JSON deserializes to null yields an empty list instead of null.
                if (categories != null)
                {
                    // OrderBy is stable, so categories with equal SortOrder keep their file order.
                    var list = categories.OrderBy(c => c.SortOrder)
                             .ToList();

                    return list;
                }

                return new List<Downloadkategorie>();
            }
        }

        public void SaveCategories(IEnumerable<Downloadkategorie> categories)
        {
            string path = Path.Combine(ServiceLocator.Current.Resolve<ISettings>().RepositoryPath, CATEGORY_STORE);

            using (StreamWriter writer = ServiceLocator.Current.Resolve<IIOServices>().GetStreamWriter(path))
            {
                string json = JsonConvert.SerializeObject(categories);
                writer.Write(json);
            }
        }

        /// <summary>
        /// Writes an empty JSON array so that later reads deserialize to an empty list. The
        /// constructor calls this only when the file is missing.
        /// </summary>
        public void InitCategories()
        {
            string path = Path.Combine(ServiceLocator.Current.Resolve<ISettings>().RepositoryPath, CATEGORY_STORE);
            using (StreamWriter writer = ServiceLocator.Current.Resolve<IIOServices>().GetStreamWriter(path))
            {
                writer.Write("[]");
            }
        }

        public bool IsUpToDate(IEnumerable<Downloadkategorie> categories)
        {
            // Compares the Id values regardless of order. Stored {B, A} and given {A, B} match,
            // but {A, A} and {A} do not. Names and sort orders are not compared.
            var a = ReadCategories().Select(d => d.Id).OrderBy(c => c);
            var b = categories.Select(d => d.Id).OrderBy(c => c);

            return a.SequenceEqual(b);
        }

        //
        // Documents
        //
        public IList<Download> GetDocuments()
        {
            return ReadDocuments();
        }

        public IList<Download> GetDocuments(Guid category)
        {
            // Filters the name-sorted store, so the result stays ordered by Name.
            return ReadDocuments().Where(d => d.KategorieId == category).ToList();
        }

        IList<Download> ReadDocuments()
        {
            string path = Path.Combine(ServiceLocator.Current.Resolve<ISettings>().RepositoryPath, DOCUMENT_STORE);

            using (var reader = ServiceLocator.Current.Resolve<IIOServices>().GetStreamReader(path))
            {
                var documents = JsonConvert.DeserializeObject<List<Download>>(reader.ReadToEnd());

                if (documents != null)
                {
                    var list = documents.OrderBy(c => c.Name).ToList();
                    return list;
                }

                return new List<Download>();
            }
        }

        /// <summary>
        /// Writes the given list of Documents to a store file.
        /// </summary>
        void WriteDocuments(IEnumerable<Download> documents)
        {
            // Duplicates are judged by Id alone. The exception is thrown before the file is
            // opened, so the existing store stays as it was.
            int distinctCount = documents.Distinct(new DownloadGuidComparer()).Count();
            int count = documents.Count();

            if (distinctCount != count)
            {
                throw new System.Exception("Duplicate data detected in WriteDocuments");
            }

            string path = Path.Combine(ServiceLocator.Current.Resolve<ISettings>().RepositoryPath, DOCUMENT_STORE);
            using (var writer = ServiceLocator.Current.Resolve<IIOServices>().GetStreamWriter(path))
            {
                string json = JsonConvert.SerializeObject(documents);
                writer.Write(json);
            }
        }

        /// <summary>
        /// Replaces all entries of one category: entries of other categories are kept and the given
        /// ones appended. For example, store {A in c1, B in c2} written with {C} for c1 becomes {B,
        /// C}. A given entry whose Id matches one in another category makes the write throw.
        /// </summary>
        public void WriteDocuments(IEnumerable<Download> documents, Guid categoryId)
        {
            var old = ReadDocuments().Where(d => d.KategorieId != categoryId);
            var others = old.Concat(documents);
            WriteDocuments(others);
        }

        /// <summary>
        /// Updates the given Documents in the store.
        /// This creates a new store file based on the given documents and all local
        /// documents that are already downloaded to the device.
        /// </summary>
        public void UpdateDocuments(IEnumerable<Download> visible)
        {
            IList<Download> store = ReadDocuments();
            var idsOfLocalFiles = GetIdsOfDownloadedFiles();

            // Stored entries come first, so on an Id clash Distinct keeps the stored entry over
            // the visible one. Only entries whose DokumentId has a PDF in the files folder
            // survive, so visible entries without a local file are not stored.
            var visibleAndLocalDocuments = store.Concat(visible).Distinct(new DownloadGuidComparer())
                .Where(doc => doc.DokumentId.HasValue && idsOfLocalFiles.Contains(doc.DokumentId.Value));

            WriteDocuments(visibleAndLocalDocuments);
        }

        public void InitDocuments()
        {
            string path = Path.Combine(ServiceLocator.Current.Resolve<ISettings>().RepositoryPath, DOCUMENT_STORE);
            using (StreamWriter writer = ServiceLocator.Current.Resolve<IIOServices>().GetStreamWriter(path))
            {
                writer.Write("[]");
            }
        }

        public bool IsUpToDate(IEnumerable<Download> documents)
        {
            var a = ReadDocuments().Select(d => d.Id).OrderBy(c => c);
            var b = documents.Select(d => d.Id).OrderBy(c => c);

            return a.SequenceEqual(b);
        }

        public bool IsUpToDate(IEnumerable<Download> documents, Guid categoryId)
        {
            var a = ReadDocuments().Where(d => d.KategorieId == categoryId).Select(d => d.Id).OrderBy(c => c);
            // Both sides are filtered to the category, so given entries of other categories do not
            // affect the result.
            var b = documents.Where(d => d.KategorieId == categoryId).Select(d => d.Id).OrderBy(c => c);

            return a.SequenceEqual(b);
        }

        void InitRepository()
        {
            // Directories are created first because both store files live inside RepositoryPath.
            InitDirectories();
            InitCategoryStore();
            InitDocumentStore();
        }

        void InitDirectories()
        {
            var ioService = ServiceLocator.Current.Resolve<IIOServices>();
            var settings = ServiceLocator.Current.Resolve<ISettings>();

            if (!ioService.DirectoryExists(settings.RepositoryPath))
            {
                ioService.CreateDirectory(settings.RepositoryPath);
            }

            if (!ioService.DirectoryExists(settings.RepositoryPathForFiles))
            {
                ioService.CreateDirectory(settings.RepositoryPathForFiles);
            }

            if (!ioService.DirectoryExists(settings.TempPathForDownloads))
            {
                ioService.CreateDirectory(settings.TempPathForDownloads);
            }
        }

        void InitCategoryStore()
        {
            var path = Path.Combine(ServiceLocator.Current.Resolve<ISettings>().RepositoryPath, CATEGORY_STORE);
            if (!ServiceLocator.Current.Resolve<IIOServices>().FileExists(path))
            {
                InitCategories();
            }
        }

        void InitDocumentStore()
        {
            string path = Path.Combine(ServiceLocator.Current.Resolve<ISettings>().RepositoryPath, DOCUMENT_STORE);
            if (!ServiceLocator.Current.Resolve<IIOServices>().FileExists(path))
            {
                InitDocuments();
            }
        }

        public void DeleteDocument(Download doc)
        {
            // Removes every entry whose DokumentId equals the given one, not only the one with the
            // same Id. With a null DokumentId, every entry lacking a DokumentId matches.
            var others = ReadDocuments().Where(d => d.DokumentId != doc.DokumentId);

            // The local file is deleted before the store is rewritten. If the rewrite throws, the
            // file is already gone.
            if (IsLocal(doc))
            {
                DeleteLocalFile(doc);
            }

            WriteDocuments(others);
        }

        public void AddDocument(Download info)
        {
            // Appends without replacing. Adding an entry whose Id already exists throws and leaves
            // the store unchanged.
            var others = ReadDocuments().Concat(new List<Download> { info });
            WriteDocuments(others);
        }

        public bool IsLocal(Download document)
        {
            var localFiles = GetIdsOfDownloadedFiles();
            // A null DokumentId never equals a Guid, so such entries never count as local.
            return localFiles.Where(f => f == document.DokumentId).Count() > 0;
        }

        public void ClearDownloadedFiles()
        {
            var ioService = ServiceLocator.Current.Resolve<IIOServices>();
            var settings = ServiceLocator.Current.Resolve<ISettings>();

            // Deletes the PDF files but not their store entries. Afterwards
            // GetDocumentsForDownloadedFiles returns none of them.
            var localFiles = ioService.GetFiles(settings.RepositoryPathForFiles);

            foreach (var file in localFiles)
            {
                ioService.DeleteFile(file);
            }
        }

        public void DeleteLocalFile(Download doc)
        {
            var path = GetPathForLocalDocument(doc);
            ServiceLocator.Current.Resolve<IIOServices>().DeleteFile(path);
        }

        public IEnumerable<Guid> GetIdsOfDownloadedFiles()
        {
            var documentsPath = ServiceLocator.Current.Resolve<ISettings>()
                                              .RepositoryPathForFiles;

            // The sequence is lazy, so the folder is listed again each time it is enumerated. A
            // PDF whose name is not a Guid makes the Guid constructor throw a FormatException
            // during enumeration.
            return ServiceLocator.Current.Resolve<IIOServices>()
                                         .GetFiles(documentsPath, "*.pdf")
                                         .Select(f => new Guid(Path.GetFileNameWithoutExtension(f)));
        }

        /// <summary>
        /// Returns a list of Documents for the files that have been downloaded. These files are read from the device. 
        /// </summary>
        public IEnumerable<Download> GetDocumentsForDownloadedFiles()
        {
            var docs = ReadDocuments();
            var localFiles = GetIdsOfDownloadedFiles();

            // The filter runs only when the caller enumerates, so file changes made in between are
            // reflected. Entries without a DokumentId are always excluded.
            return docs.Where(doc => doc.DokumentId.HasValue)
                       .Where(doc => localFiles.Contains(doc.DokumentId.Value));
        }

        public void ClearTempFiles()
        {
            var ioService = ServiceLocator.Current.Resolve<IIOServices>();
            var settings = ServiceLocator.Current.Resolve<ISettings>();

            var tmpFiles = ioService.GetFiles(settings.TempPathForDownloads);

            foreach (var file in tmpFiles)
            {
                ioService.DeleteFile(file);
            }
        }

        public IEnumerable<string> GetTempFiles()
        {
            var ioService = ServiceLocator.Current.Resolve<IIOServices>();
            var settings = ServiceLocator.Current.Resolve<ISettings>();

            return ioService.GetFiles(settings.TempPathForDownloads);
        }

        //
        // Debug information
        //

        public void DumpRepositoryInfo()
        {
            DumpInfoAboutCategories();
            DumpInfoAboutDocuments();
            DumpInfoAboutLocalFiles();
            DumpInfoAboutCache();
        }

        void DumpInfoAboutCategories()
        {
            var categories = ReadCategories();
            var storePath = ServiceLocator.Current.Resolve<ISettings>().RepositoryPath + CATEGORY_STORE;
        }

        void DumpInfoAboutDocuments()
        {
            var documents = ReadDocuments();
            var storePath = ServiceLocator.Current.Resolve<ISettings>().RepositoryPath + DOCUMENT_STORE;
            var downloadedIds = documents.OrderBy(d => d.DokumentId);
            var byCategories = documents.OrderBy(d => d.KategorieId);
        }

        void DumpInfoAboutLocalFiles()
        {
            var ids = GetIdsOfDownloadedFiles();
            var storagePath = ServiceLocator.Current.Resolve<ISettings>().RepositoryPathForFiles;
        }

        void DumpInfoAboutCache()
        {
            var cachePath = ServiceLocator.Current.Resolve<ISettings>().TempPathForDownloads;
        }

        public string CreateTempPathForDocument(Guid documentId)
        {
            // Uses the same Guid-plus-".pdf" naming as local documents, but places the file in the
            // temp folder.
            return Path.Combine(ServiceLocator.Current.Resolve<ISettings>().TempPathForDownloads,
                                documentId.ToString() + ".pdf");
        }

        public string GetRemoteUrl(Download document)
        {
            var s = ServiceLocator.Current.Resolve<ISettings>();
            // Plain concatenation with no separator added, so ApiBaseUrl must end with one. A base
            // ending in "/api/" gives ".../api/Dokument/" followed by the DokumentId.
            return s.ApiBaseUrl + "Dokument/" + document.DokumentId.ToString();
        }

        public string GetPathForLocalDocument(Download document)
        {
            // This file name is the one GetIdsOfDownloadedFiles parses back into the DokumentId.
            return Path.Combine(ServiceLocator.Current.Resolve<ISettings>().RepositoryPathForFiles, document.DokumentId.ToString() + ".pdf");
        }

        public void CheckCache()
        {
            var ioService = ServiceLocator.Current.Resolve<IIOServices>();
            var tmpPath = ServiceLocator.Current.Resolve<ISettings>().TempPathForDownloads;

            // Hands the temp folder and a one-day age to IIOServices, which decides which files
            // count as outdated.
            ioService.RemoveOutdatedFiles(tmpPath, TimeSpan.FromDays(1));
        }
    }
}
