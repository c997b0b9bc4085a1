/*
 * Tests DocumentStore.Current on a new repository that Temp.Repository sets up for each test. It
 * covers categories, documents by category, duplicate ids, local files, deletion and temp files.
 * MakeLocal writes the file that makes a document count as local: its DokumentId plus .pdf in
 * RepositoryPathForFiles.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;
using Zalvomex.Common.Feature.Downloads;

namespace Tests
{
    public class DocumentStoreTests
    {
        /// <summary>
        /// Fixed for the whole run, so every test in the class shares these two categories.
        /// </summary>
        private static readonly Guid CategoryA = Guid.NewGuid();
        private static readonly Guid CategoryB = Guid.NewGuid();

        private static Download Document(Guid category, string name, Guid? dokumentId = null)
        {
            // Each call gets a new Id and, unless one is passed in, a new DokumentId; passing one
            // in lets two entries share a single file.
            return new Download { Id = Guid.NewGuid(), KategorieId = category, Name = name, Typ = "application/pdf", DokumentId = dokumentId ?? Guid.NewGuid() };
        }

        private static void MakeLocal(TestSettings settings, Download document)
        {
            File.WriteAllText(Path.Combine(settings.RepositoryPathForFiles, document.DokumentId + ".pdf"), "%PDF");
        }

        [Fact]
        public void CategoriesAreReadBackBySortOrderAndUpToDateComparesIdsOnly()
        {
            // Temp.Repository registers new settings and initializes the store's categories and
            // documents, so each test starts on an empty repository.
            Temp.Repository();
            var store = DocumentStore.Current;
            var first = new Downloadkategorie { Id = Guid.NewGuid(), Name = "Prospekte", SortOrder = 2 };
            var second = new Downloadkategorie { Id = Guid.NewGuid(), Name = "Anleitungen", SortOrder = 1 };

            store.SaveCategories(new[] { first, second });

            // The categories are saved with SortOrder 2 then 1 and read back by SortOrder.
            Assert.Equal(new[] { "Anleitungen", "Prospekte" }, store.ReadCategories().Select(c => c.Name));
            // A new name and SortOrder still count as up to date because only the ids are
            // compared; a missing id does not.
            Assert.True(store.IsUpToDate(new[] { new Downloadkategorie { Id = second.Id, Name = "renamed", SortOrder = 9 }, first }));
            Assert.False(store.IsUpToDate(new[] { first }));
        }

        [Fact]
        public void WriteDocumentsReplacesOnlyTheGivenCategory()
        {
            Temp.Repository();
            var store = DocumentStore.Current;
            var keptInB = Document(CategoryB, "b");
            // Both documents go in with CategoryA as the category to replace. keptInB belongs to
            // CategoryB, so the second write, which replaces only CategoryA's entries, leaves it
            // in place.
            store.WriteDocuments(new[] { Document(CategoryA, "old a"), keptInB }, CategoryA);

            store.WriteDocuments(new[] { Document(CategoryA, "new a") }, CategoryA);

            Assert.Equal(new[] { "new a" }, store.GetDocuments(CategoryA).Select(d => d.Name));
            Assert.Equal(keptInB.Id, store.GetDocuments(CategoryB).Single().Id);
        }

        [Fact]
        public void ADuplicateIdThrowsAndLeavesTheStoreAsItWas()
        {
            Temp.Repository();
            var store = DocumentStore.Current;
            var stored = Document(CategoryA, "stored");
            store.AddDocument(stored);

            // The second entry reuses the stored Id, so the call throws and the first entry stays
            // as it was.
            Assert.ThrowsAny<Exception>(() => store.AddDocument(new Download { Id = stored.Id, Name = "copy" }));

            Assert.Equal("stored", store.GetDocuments().Single().Name);
        }

        [Fact]
        public void UpdateDocumentsKeepsOnlyDocumentsWhoseFileIsLocal()
        {
            var settings = Temp.Repository();
            var store = DocumentStore.Current;
            var storedLocal = Document(CategoryA, "stored local");
            var storedRemote = Document(CategoryA, "stored remote");
            var visibleLocal = Document(CategoryB, "visible local");
            MakeLocal(settings, storedLocal);
            MakeLocal(settings, visibleLocal);
            store.WriteDocuments(new[] { storedLocal, storedRemote }, CategoryA);

            // The incoming list holds a local document, a remote one and a link-only entry with no
            // DokumentId. The remote and link entries are dropped, and so is the stored remote
            // document.
            store.UpdateDocuments(new[] { visibleLocal, Document(CategoryB, "visible remote"), new Download { Id = Guid.NewGuid(), Name = "link", Link = "https://link.example/" } });

            // Both queries return the same two documents, in the same order.
            Assert.Equal(new[] { "stored local", "visible local" }, store.GetDocuments().Select(d => d.Name));
            Assert.Equal(new[] { "stored local", "visible local" }, store.GetDocumentsForDownloadedFiles().Select(d => d.Name));
        }

        [Fact]
        public void DeleteDocumentRemovesItsFileAndEveryEntryOfTheDocument()
        {
            var settings = Temp.Repository();
            var store = DocumentStore.Current;
            var document = Document(CategoryA, "one");
            // Shares document's file but sits in another category, so deleting document removes
            // this entry too.
            var sameDocumentElsewhere = Document(CategoryB, "two", document.DokumentId);
            var other = Document(CategoryA, "other");
            MakeLocal(settings, document);
            store.WriteDocuments(new[] { document, sameDocumentElsewhere, other }, CategoryA);

            store.DeleteDocument(document);

            Assert.False(store.IsLocal(document));
            Assert.False(File.Exists(store.GetPathForLocalDocument(document)));
            Assert.Equal(new[] { "other" }, store.GetDocuments().Select(d => d.Name));
        }

        [Fact]
        public void TempFilesAreListedAndClearedAndTheRemoteUrlNamesTheDocument()
        {
            var settings = Temp.Repository("https://api.example/");
            var store = DocumentStore.Current;
            var document = Document(CategoryA, "doc");
            // Writing to the path this call returns makes one temp file appear in the list.
            File.WriteAllText(store.CreateTempPathForDocument(document.DokumentId.Value), "%PDF");

            Assert.Single(store.GetTempFiles());
            store.ClearTempFiles();
            Assert.Empty(store.GetTempFiles());
            // The remote URL is the API base, then "Dokument/", then the DokumentId.
            Assert.Equal("https://api.example/Dokument/" + document.DokumentId, store.GetRemoteUrl(document));
            Assert.StartsWith(settings.RepositoryPathForFiles, store.GetPathForLocalDocument(document));
        }
    }
}
