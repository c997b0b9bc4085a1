/*
 * Holds the installed AR data, the newer data waiting to be installed, and the plan of file
 * changes between them, and it carries out that plan. ApplyUpdateActions compares Data with
 * PendingUpdateData and fills FileUpdateActions. StartFilesUpdate then downloads the needed files
 * one at a time through ArBackendCommunicator. Once none remain, ApplyUpdate moves them into place
 * via ArFileStore and makes the pending data current. Progress is kept in DownloadedFiles and
 * saved after each file, so a later run that reloads it skips downloads that already finished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BraneRix.SharedWikitube.Model;

namespace BraneRix.SharedWikitube
{
    public class ArDataStore
    {
        public static readonly ArDataStore Shared = new ArDataStore();

        /// <summary>
        /// Parameterless delegate used by both events; inside this class it hides
        /// System.EventHandler.
        /// </summary>
        public delegate void EventHandler();

        public event EventHandler OnUpdateProgressChanged;
        public event EventHandler OnDownloadError;

        /// <summary>
        /// The data currently installed and in use; null when nothing has been installed.
        /// </summary>
        public ArData Data;
        /// <summary>
        /// Data fetched from the backend but not yet installed; ApplyUpdate turns it into Data.
        /// </summary>
        public ArData PendingUpdateData;
        /// <summary>
        /// Media files already downloaded for the pending update. They are persisted by ArFileStore
        /// after every success and reset to null once the update is applied.
        /// </summary>
        public List<MediaFile> DownloadedFiles;

        /// <summary>
        /// Null means no update is pending. An empty list means the model data changed without any
        /// file to download, which still counts as an available update.
        /// </summary>
        public List<FileUpdateAction> FileUpdateActions;

        private readonly Func<FileUpdateAction, bool> _actionRequiresDownload = a => a.FileAction == FileAction.Add || a.FileAction == FileAction.Replace;

        public bool UpdatesAvailable => FileUpdateActions != null;

        /// <summary>
        /// Also true when an update was only partly downloaded, because DownloadedFiles then holds
        /// entries while Data may still be null.
        /// </summary>
        public bool HasAnyFiles => Data != null || DownloadedFiles != null && DownloadedFiles.Any();

        public bool HasCompleteFiles => Data != null;

        public bool IsDownloadingFiles => _isDownloadingFiles;

        public int NumberOfFilesToDownload => FileUpdateActions?.Where(a => _actionRequiresDownload(a)).Count() ?? 0;

        /// <summary>
        /// Example: three Add or Replace actions and one Delete, with two of the three files in
        /// DownloadedFiles, give 3 to download and 2 downloaded.
        /// </summary>
        public int NumberOfFilesDownloaded => FileUpdateActions?.Where(a => _actionRequiresDownload(a) && (DownloadedFiles?.Contains(a.File) ?? false)).Count() ?? 0;

        private ArDataStore() { }

        private bool _isDownloadingFiles = false;

        /// <summary>
        /// Does nothing while no update is pending; otherwise it marks the store as downloading and
        /// starts the chain of downloads.
        /// </summary>
        public void StartFilesUpdate()
        {
            if (FileUpdateActions == null) return;
            _isDownloadingFiles = true;
            StartNextFileDownload();
        }

        /// <summary>
        /// Each call downloads the first Add or Replace file that is not yet in DownloadedFiles. On
        /// success it calls itself again from the completion callback, so files are fetched
        /// strictly one after another. When no file is left, the update is applied. This can happen
        /// on the very first call, if everything was downloaded earlier or only deletes are
        /// planned.
        /// </summary>
        private void StartNextFileDownload()
        {
            if (FileUpdateActions == null) return;

            FileUpdateAction downloadAction = null;
            foreach (var action in FileUpdateActions)
            {
                if (action.FileAction == FileAction.Add || action.FileAction == FileAction.Replace)
                {
                    if (!(DownloadedFiles?.Contains(action.File) ?? false))
                    {
                        downloadAction = action;
                        break;
                    }
                }
            }

            if (downloadAction != null)
            {
                ArBackendCommunicator.Shared.DownloadFile(downloadAction.File, downloadAction.FileType, requestResult =>
                {
                    if (requestResult == RequestResult.Success)
                    {
                        if (DownloadedFiles == null) DownloadedFiles = new List<MediaFile>();
                        DownloadedFiles.Add(downloadAction.File);
                        // Saved before listeners are notified, so progress survives if the app
                        // stops between files.
                        ArFileStore.Shared.SaveDownloadProgress();
                        OnUpdateProgressChanged?.Invoke();
                        StartNextFileDownload();
                    }
                    else
                    {
                        // A failure ends the chain. The files already downloaded stay recorded, so
                        // calling StartFilesUpdate again resumes with the file that failed.
                        OnDownloadError?.Invoke();
                        _isDownloadingFiles = false;
                        OnUpdateProgressChanged?.Invoke();
                    }
                });
            }
            else
            {
                ApplyUpdate();
            }
        }

        /// <summary>
        /// Add and Replace actions move their files from the downloads directory into place, and
        /// Delete actions remove model files. After that the plan and the downloads directory are
        /// cleared, the pending data becomes Data and is saved, and the emptied progress is saved
        /// before listeners are notified.
        /// </summary>
        private void ApplyUpdate()
        {
            if (FileUpdateActions == null) return;

            var fileStore = ArFileStore.Shared;
            foreach (var fileUpdateAction in FileUpdateActions)
            {
                if (fileUpdateAction.FileAction == FileAction.Add || fileUpdateAction.FileAction == FileAction.Replace)
                {
                    switch (fileUpdateAction.FileType)
                    {
                        case FileType.ImageTargetsContainer:
                            fileStore.MoveImageTargetsFileFromDownloadsToTarget(fileUpdateAction.File);
                            break;
                        case FileType.Model3D:
                            fileStore.MoveModel3DFileFromDownloadsToTarget(fileUpdateAction.File);
                            break;
                        default:
                            continue;
                    }
                } 
                else if (fileUpdateAction.FileAction == FileAction.Delete)
                {
                    // Only model files are deleted here; ApplyUpdateActions never produces a
                    // Delete action for the image targets.
                    fileStore.DeleteModel3DFile(fileUpdateAction.File);
                }
            }

            FileUpdateActions = null;
            fileStore.ClearDownloadsDirectory();
            _isDownloadingFiles = false;

            Data = PendingUpdateData;
            fileStore.SaveData();

            PendingUpdateData = null;
            DownloadedFiles = null;
            // With DownloadedFiles now null this writes an empty list, so the next
            // LoadDownloadProgress starts fresh.
            fileStore.SaveDownloadProgress();

            OnUpdateProgressChanged?.Invoke();
        }

        /// <summary>
        /// Resets all in-memory state and replaces the storage with empty directories; no event is
        /// raised.
        /// </summary>
        public void DeleteAllFiles()
        {
            _isDownloadingFiles = false;
            Data = null;
            DownloadedFiles = null;
            FileUpdateActions = null;
            PendingUpdateData = null;
            ArFileStore.Shared.DeleteDirectories();
            ArFileStore.Shared.CreateDirectories();
        }

        public void AddUpdateAction(FileUpdateAction fileUpdateAction)
        {
            if (FileUpdateActions == null)
            {
                FileUpdateActions = new List<FileUpdateAction>();
            }
            FileUpdateActions.Add(fileUpdateAction);
        }

        /// <summary>
        /// Rebuilds the plan from scratch, so repeated calls don't pile up actions. Example:
        /// installed media m1 (checksum c1) and m2, with incoming media m1 (checksum c1x) and m3,
        /// give Replace m1, Add m3 and Delete m2.
        /// </summary>
        public void ApplyUpdateActions()
        {
            FileUpdateActions = null;
            if (PendingUpdateData == null) return;

            // ImageTargets

            if (PendingUpdateData?.ImageTargets?.File?.MediaId != null)
            {
                var incomingMediaFile = PendingUpdateData.ImageTargets.File;
                var currentMediaId = Data?.ImageTargets?.File?.MediaId;
                var currentChecksum = Data?.ImageTargets?.File?.Checksum;
                // Add when no image targets are installed yet, Replace when the media ID or the
                // checksum differs, and nothing when both match.
                if (currentMediaId == null)
                {
                    AddUpdateAction(new FileUpdateAction { File = incomingMediaFile, FileType = FileType.ImageTargetsContainer, FileAction = FileAction.Add });
                }
                else if (currentMediaId != incomingMediaFile.MediaId || currentChecksum != incomingMediaFile.Checksum)
                {
                    AddUpdateAction(new FileUpdateAction { File = incomingMediaFile, FileType = FileType.ImageTargetsContainer, FileAction = FileAction.Replace });
                }
            }

            // Files to add / edit

            var incomingMediaFiles = PendingUpdateData.Models
                .Select(m => m.File)
                .Where(mFile => mFile != null)
                .Distinct();
            foreach (var incomingMediaFile in incomingMediaFiles)
            {
                var incomingMediaId = incomingMediaFile.MediaId;
                if (incomingMediaId == null) continue;
                var incomingChecksum = incomingMediaFile.Checksum;
                // Installed models are matched by media ID; a match that carries another checksum
                // leads to a Replace.
                var currentModel = Data?.Models?.FirstOrDefault(m => m?.File?.MediaId == incomingMediaId);
                // Add file
                if (currentModel == null)
                {
                    AddUpdateAction(new FileUpdateAction { File = incomingMediaFile, FileType = FileType.Model3D, FileAction = FileAction.Add });
                }
                // Possibly update file
                else
                {
                    var currentChecksum = currentModel.File?.Checksum;
                    var shouldReplaceFile = currentChecksum != incomingChecksum;
                    if (shouldReplaceFile)
                    {
                        AddUpdateAction(new FileUpdateAction { File = incomingMediaFile, FileType = FileType.Model3D, FileAction = FileAction.Replace });
                    }
                }
            }

            // Delete files which are no longer on server

            if (Data?.Models != null)
            {
                foreach (var model in Data.Models)
                {
                    var mediaId = model?.File?.MediaId;
                    if (mediaId != null)
                    {
                        // An installed file is deleted only when no incoming model refers to its
                        // media ID.
                        if (PendingUpdateData.Models?.FirstOrDefault(m => m.File?.MediaId == mediaId) == null)
                        {
                            AddUpdateAction(new FileUpdateAction { File = model.File, FileType = FileType.Model3D, FileAction = FileAction.Delete });
                        }
                    }
                }
            }

            // Set FileUpdateActions to null if there is no difference between Data and PendingUpdateData.

            if (FileUpdateActions == null)
            {
                // No updates yet
                bool wantsEmptyArray = false;
                // Models are matched here by Id rather than by media ID. This way, changes outside
                // the files (as judged by Model3D.AreEqual) and models that were added or removed
                // still produce an update.
                foreach (var model in PendingUpdateData.Models)
                {
                    // Model was changed or added
                    var currentModel = Data?.Models?.FirstOrDefault(m => m?.Id == model.Id);
                    if (currentModel == null)
                    {
                        wantsEmptyArray = true;
                        break;
                    }
                    else if (!Model3D.AreEqual(currentModel, model))
                    {
                        wantsEmptyArray = true;
                        break;
                    }
                }
                if (!wantsEmptyArray && Data?.Models != null)
                {
                    foreach (var model in Data.Models)
                    {
                        // Model was deleted
                        if (PendingUpdateData.Models?.FirstOrDefault(m => m.Id == model.Id) != null)
                        {
                            continue;
                        }
                        wantsEmptyArray = true;
                        break;
                    }
                }
                if (wantsEmptyArray)
                {
                    // The empty list makes UpdatesAvailable true. StartFilesUpdate then finds
                    // nothing to download and goes straight to ApplyUpdate, which only installs
                    // the new data.
                    FileUpdateActions = new List<FileUpdateAction>();
                }
            }
        }

        /// <summary>
        /// Drops every subscriber of both events.
        /// </summary>
        public void ClearEvents()
        {
            OnUpdateProgressChanged = null;
            OnDownloadError = null;
        }
    }
}
