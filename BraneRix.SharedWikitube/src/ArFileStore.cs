/*
 * Maps the AR storage layout onto the file system and does the file work for ArDataStore. Under
 * DocumentsPath it keeps an "ar" directory with the image targets file, a "models" directory of
 * .wt3 files and a "downloads" staging directory. A separate "ar_data" directory holds the
 * installed data and the download progress as JSON. Downloads land in the staging directory and
 * are moved into place only when an update is applied. It also writes the HTML and JavaScript pair
 * for the Wikitude web view from the installed models. Most file operations swallow their
 * exceptions.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Newtonsoft.Json;
using BraneRix.SharedWikitube.Model;

namespace BraneRix.SharedWikitube
{
    public class ArFileStore
    {
        const string ArDirectoryName = "ar";
        const string ModelsDirectoryName = "models";
        const string DownloadsDirectoryName = "downloads";
        const string DataDirectoryName = "ar_data";
        const string WikitudeModel3DFileExtension = ".wt3";
        const string DataFileName = "data.json";
        const string DownloadProgressFileName = "download_progress.json";

        /// <summary>
        /// The index goes into both file names, so each call to CreateWikitudeFiles produces a new
        /// pair, for example index1.html and scene1.js after the first call.
        /// </summary>
        private string WikitudeHtmlFileName => $"index{WikitudeWebFilesIndex}.html";
        private string WikitudeJsFileName => $"scene{WikitudeWebFilesIndex}.js";

        public static readonly ArFileStore Shared = new ArFileStore();

        /// <summary>
        /// Static, so the count is shared by every ArFileStore and starts again at 0 in each
        /// process.
        /// </summary>
        public static int WikitudeWebFilesIndex = 0;

        /// <summary>
        /// Must be set before any path property is read, because Path.Combine throws on a null
        /// part.
        /// </summary>
        public string DocumentsPath { get; set; }

        public string WikitudeTempPath { get; set; }

        public string ArDirectoryPath => Path.Combine(DocumentsPath, ArDirectoryName);

        public string ModelsPath => Path.Combine(ArDirectoryPath, ModelsDirectoryName);

        public string DownloadsPath => Path.Combine(ArDirectoryPath, DownloadsDirectoryName);

        public string WikitudeHtmlFilePath => Path.Combine(ArDirectoryPath, WikitudeHtmlFileName);

        private string DataDirectoryPath => Path.Combine(DocumentsPath, DataDirectoryName);

        private string DataFilePath => Path.Combine(DataDirectoryPath, DataFileName);

        private string DownloadProgressFilePath => Path.Combine(DataDirectoryPath, DownloadProgressFileName);

        public readonly string WikitudeImageTargetsFileName = "tracker.wtc";

        private WikitudeWebContentBuilder _wikitudeBuilder;

        public ArFileStore()
        {
            // Built with the current JS file name; CreateWikitudeFiles rebuilds it whenever the
            // index changes.
            _wikitudeBuilder = new WikitudeWebContentBuilder(WikitudeJsFileName, WikitudeImageTargetsFileName, ModelsDirectoryName);
        }

        public void DeleteDirectories()
        {
            DeleteDirectory(DataDirectoryPath);
            DeleteDirectory(DownloadsPath);
            DeleteDirectory(ModelsPath);
            DeleteDirectory(ArDirectoryPath);
            DeleteWikitudeTempFiles();
        }

        public void CreateDirectories()
        {
            CreateDirectory(ArDirectoryPath);
            CreateDirectory(ModelsPath);
            CreateDirectory(DownloadsPath);
            CreateDirectory(DataDirectoryPath);
        }

        public void ClearDownloadsDirectory()
        {
            DeleteDirectory(DownloadsPath);
            CreateDirectory(DownloadsPath);
        }

        public void DeleteWikitudeTempFiles()
        {
            if (WikitudeTempPath != null)
            {
                DeleteDirectory(WikitudeTempPath);
            }
        }

        /// <summary>
        /// Deletes the current HTML and JS pair, increments the index, and rebuilds the builder for
        /// the new JS name. It then clears any stale files under the new names and writes fresh
        /// content. The JS is generated from the installed models, or from an empty list when Data
        /// is null.
        /// </summary>
        public void CreateWikitudeFiles()
        {
            DeleteWikitudeTempFiles();
            var htmlDestination = WikitudeHtmlFilePath;
            var jsDestination = Path.Combine(ArDirectoryPath, WikitudeJsFileName);
            DeleteFile(htmlDestination);
            DeleteFile(jsDestination);
            WikitudeWebFilesIndex++;
            _wikitudeBuilder = new WikitudeWebContentBuilder(WikitudeJsFileName, WikitudeImageTargetsFileName, ModelsDirectoryName);
            htmlDestination = WikitudeHtmlFilePath;
            jsDestination = Path.Combine(ArDirectoryPath, WikitudeJsFileName);
            DeleteFile(htmlDestination);
            DeleteFile(jsDestination);
            CreateDirectories();
            File.WriteAllText(htmlDestination, _wikitudeBuilder.HtmlString());
            var models = ArDataStore.Shared.Data?.Models ?? new List<Model3D>();
            File.WriteAllText(jsDestination, _wikitudeBuilder.JsString(models));
        }

        /// <summary>
        /// Example: media ID 42 gives "42.wt3", and the same name is used both in downloads and in
        /// models.
        /// </summary>
        public string Model3DFileName(MediaFile mediaFile) => mediaFile.MediaId + WikitudeModel3DFileExtension;

        public void SaveJsonFile<T>(T data, string jsonFilePath)
        {
            using (StreamWriter sw = File.CreateText(jsonFilePath))
            {
                var serializer = new JsonSerializer();
                serializer.Serialize(sw, data);
            }
        }

        /// <summary>
        /// Returns the type's default (null for reference types) both when the file is missing and
        /// when reading or parsing fails.
        /// </summary>
        public T LoadJsonFile<T>(string jsonFilePath)
        {
            var fileInfo = new FileInfo(jsonFilePath);
            if (!fileInfo.Exists)
            {
                return default;
            }

            try
            {
                using (StreamReader reader = new StreamReader(jsonFilePath))
                {
                    return JsonConvert.DeserializeObject<T>(reader.ReadToEnd());
                }
            }
            catch (Exception)
            {
                return default;
            }
        }

        public void SaveData() => SaveJsonFile(ArDataStore.Shared.Data, DataFilePath);

        public void LoadData() => ArDataStore.Shared.Data = LoadJsonFile<ArData>(DataFilePath);

        public void SaveDownloadProgress()
        {
            // An empty list is written instead of null, so a later load restores an empty list.
            var arr = ArDataStore.Shared.DownloadedFiles ?? new List<MediaFile>();
            SaveJsonFile(arr, DownloadProgressFilePath);
        }

        public void LoadDownloadProgress()
        {
            var filesArray = LoadJsonFile<List<MediaFile>>(DownloadProgressFilePath);
            // May set null when the file is missing or unreadable; ArDataStore treats null like an
            // empty list.
            ArDataStore.Shared.DownloadedFiles = filesArray;
        }

        public void DeleteModel3DFile(MediaFile file)
        {
            var fileName = Model3DFileName(file);
            var path = Path.Combine(ModelsPath, fileName);
            DeleteFile(path);
        }

        public void MoveImageTargetsFileFromDownloadsToTarget(MediaFile file)
        {
            var fileName = WikitudeImageTargetsFileName;
            var downloadsPath = Path.Combine(DownloadsPath, fileName);
            // The image targets file lives directly in the ar directory, not in models.
            var targetPath = Path.Combine(ArDirectoryPath, fileName);
            MoveReplaceFile(downloadsPath, targetPath);
        }

        public void MoveModel3DFileFromDownloadsToTarget(MediaFile file)
        {
            var fileName = Model3DFileName(file);
            var downloadsPath = Path.Combine(DownloadsPath, fileName);
            var targetPath = Path.Combine(ModelsPath, fileName);
            MoveReplaceFile(downloadsPath, targetPath);
        }

        /// <summary>
        /// Recursive delete. A missing directory or any other error is ignored, as in the other
        /// helpers below.
        /// </summary>
        private void DeleteDirectory(string path)
        {
            try
            {
                Directory.Delete(path, true);
            }
            catch (Exception)
            {
            }
        }

        public void DeleteFile(string path)
        {
            try
            {
                File.Delete(path);
            }
            catch (Exception)
            {
            }
        }

        private void CreateDirectory(string path)
        {
            try
            {
                Directory.CreateDirectory(path);
            }
            catch (Exception)
            {
            }
        }

        private void CopyReplaceFile(string sourcePath, string destinationPath)
        {
            DeleteFile(destinationPath);
            try { File.Copy(sourcePath, destinationPath); }
            catch (Exception) { }
        }

        private void MoveReplaceFile(string sourcePath, string destinationPath)
        {
            // File.Move throws if the destination exists, so the old file is removed first, but
            // only when there is a file to take its place.
            if (File.Exists(sourcePath))
            {
                DeleteFile(destinationPath);
            }
            // A missing source makes File.Move throw; the exception is swallowed and the
            // destination is left untouched.
            try { File.Move(sourcePath, destinationPath); }
            catch (Exception) { }
        }
    }
}
