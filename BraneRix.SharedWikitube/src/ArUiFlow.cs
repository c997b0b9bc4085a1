/*
 * Runs the AR screen on top of shared singletons. ArDataStore reports whether complete files, a
 * pending update plan or a running download exist, and the host platform supplies every UI and
 * camera action through the public delegate fields. Button handlers, Continue, store events and
 * the backend check result all end in Update. Update chooses between AR mode (camera authorized,
 * Wikitude view started) and the info screen with download, skip and progress UI. The first Update
 * also starts one backend fetch, whose plan is applied to the store. Hosts assign the delegates
 * before the first Update and call ShutDown to detach from the store's events.
 */
using System;

namespace BraneRix.SharedWikitube
{
    public class ArUiFlow
    {
        public ArLocalizedStrings LocalizedStrings;
        public Func<bool> WikitudeIsRunning;

        /// <summary>
        /// The tuple holds title, message, OK title, OK handler, cancel title and cancel handler;
        /// every call here passes a null title.
        /// </summary>
        public Action<(string title, string message, string okButtonTitle, Action okHandler, string cancelButtonTitle, Action cancelHandler)> ShowDialog;

        public bool UseOpenCameraSettingsDialog;
        public Action OpenCameraSettings;
        public Action<Action, Action> AuthorizeCameraAccess;

        /// <summary>
        /// The first callback runs the AR setup once the view has started; every call here passes
        /// an empty second callback.
        /// </summary>
        public Action<Action, Action> StartWikitudeView;
        public Action StopWikitudeView;
        public Action LoadWorld;

        public Action<bool> ShowWikitudeView;
        public Action<bool> ShowInfoView;

        public Action<bool> ShowDeleteButton;

        public Action<bool> ShowActivityIndicator;
        public Action<bool> ShowDecorationImage;
        public Action<bool> ShowDownloadButton;
        public Action<bool> ShowSkipButton;
        public Action<bool> EnableDownloadButton;
        public Action<string> SetInfoLabelText;
        /// <summary>
        /// Store and backend callbacks use this to get back onto the UI thread before they touch
        /// any view.
        /// </summary>
        public Action<Action> DispatchOnUiThread;

        public bool CameraAccessIsAllowed { get; private set; } = false;
        public bool IsInArMode { get; private set; } = false;
        public bool SkipUpdate { get; private set; } = false;

        /// <summary>
        /// Example: complete files, no download, an update available and SkipUpdate false give
        /// false, so the update prompt shows; after a skip the same state gives true and AR starts
        /// with the installed files.
        /// </summary>
        public bool ShouldShowArMode => ArDataStore.Shared.HasCompleteFiles && !ArDataStore.Shared.IsDownloadingFiles && (!ArDataStore.Shared.UpdatesAvailable || SkipUpdate);

        /// <summary>
        /// True until the first CheckForUpdates call, so Update fetches backend data only once per
        /// instance; deleting all files calls CheckForUpdates directly to fetch again.
        /// </summary>
        private bool _shouldCheckForUpdates = true;

        public ArUiFlow()
        {
            // Directories and persisted state are loaded before subscribing, so the store's state
            // is current when the first event or Update reads it; the subscriptions keep this
            // instance referenced by the shared store until ShutDown removes them.
            ArFileStore.Shared.CreateDirectories();

            ArFileStore.Shared.LoadData();
            ArFileStore.Shared.LoadDownloadProgress();

            ArDataStore.Shared.OnUpdateProgressChanged += OnUpdateProgressChanged;
            ArDataStore.Shared.OnDownloadError += OnDownloadError;
        }

        public void HandleDownloadButton()
        {
            // The download starts first, so the refresh shows the progress text instead of the
            // download button.
            ArDataStore.Shared.StartFilesUpdate();
            Update();
        }

        public void HandleSkipButton()
        {
            // Skipping makes ShouldShowArMode true with the installed files, so this Update moves
            // into AR.
            this.SkipUpdate = true;
            Update();
        }

         public void HandleDeleteAllFilesButton()
        {
            this.ShowDialogDeleteAllFiles();
        }

        public void Pause()
        {
            StopAr();
        }

        public void Continue()
        {
            // Update starts AR again through authorization if ShouldShowArMode still holds.
            Update();
        }

        private void OnUpdateProgressChanged()
        {
            // A failed download of an update also ends with complete (installed) files; its plan
            // is still pending then.
            if (ArDataStore.Shared.IsDownloadingFiles == false && ArDataStore.Shared.HasCompleteFiles && !ArDataStore.Shared.UpdatesAvailable)
            {
                SetInfoLabelText(null);
                this.ShowMessageAllFilesDownloaded();
            }
            else
            {
                Update();
            }
            
        }

        private void OnDownloadError()
        {
            // The dialog and Update go through the UI thread; after ShutDown there is none.
            DispatchOnUiThread?.Invoke(this.ShowDownloadErrorMessage);
            DispatchOnUiThread?.Invoke(this.Update);
        }

        private void ShowMessageAllFilesDownloaded()
        {
            // Both handlers refresh the screen, so the dialog leads back to AR or the info view
            // however it is dismissed.
            ShowDialog((null, LocalizedStrings.AllFilesDownloadedMessage, LocalizedStrings.OkButtonTitle, () => { Update(); }, null, () => { Update(); }));
        }

        private void ShowDialogDeleteAllFiles()
        {
            ShowDialog((
                null, 
                LocalizedStrings.DeleteAllFilesConfirmationMessage, 
                LocalizedStrings.DeleteAllFilesButtonTitle, 
                () => 
                    {
                        // AR stops before deletion, so the Wikitude view is closed before its
                        // files go. Update then shows the missing-files state, and CheckForUpdates
                        // is called directly because the flag no longer triggers a fetch.
                        StopAr();
                        ArDataStore.Shared.DeleteAllFiles();
                        this.Update();
                        this.CheckForUpdates();
                    }, 
                LocalizedStrings.CancelButtonTitle, 
                () => {}
            ));
        }

        private void ShowDialogCameraSettings()
        {
            ShowDialog((null, LocalizedStrings.GrantCameraAccessPrompt, LocalizedStrings.OpenSettingsButtonTitle, () => OpenCameraSettings(), LocalizedStrings.CancelButtonTitle, () => {}));
        }

        private void ShowDownloadErrorMessage()
        {
            ShowDialog((null, LocalizedStrings.DownloadErrorMessage, LocalizedStrings.OkButtonTitle, () => { }, null, () => { }));
        }

        private void AuthorizeAndStartAr()
        {
            this.AuthorizeCameraAccess(
                () =>
                {
                    this.CameraAccessIsAllowed = true;
                    this.StartAr();
                },
                () =>
                {
                    // A denial leaves the flag false, so the next Update shows the missing camera
                    // access text and asks for authorization again.
                    this.CameraAccessIsAllowed = false;
                    if (this.UseOpenCameraSettingsDialog)
                    {
                        this.ShowDialogCameraSettings();
                    }
                }
            );
        }

        private void StartAr()
        {
            // Without camera permission nothing starts and IsInArMode stays false.
            if (!CameraAccessIsAllowed)
            {
                return;
            }

            // If Wikitude is already running, no callback runs and IsInArMode is left unchanged.
            if (!WikitudeIsRunning())
            {
                StartWikitudeView(
                    () => 
                    {
                        // The Wikitude files are written before LoadWorld, and IsInArMode becomes
                        // true only inside the start callback, after the world load call.
                        ArFileStore.Shared.CreateWikitudeFiles();
                        
                        ShowWikitudeView(true);
                        ShowInfoView(false);

                        LoadWorld();

                        this.IsInArMode = true;
                    },
                    () => { });
            }
        }

        private void StopAr()
        {
            // Outside AR mode there is nothing to tear down; the view is stopped only if Wikitude
            // still reports running.
            if (IsInArMode)
            {
                if (WikitudeIsRunning())
                {
                    this.StopWikitudeView();
                }

                ShowWikitudeView(false);
                ShowInfoView(true);

                this.IsInArMode = false;
            }
        }

        private void CheckForUpdates()
        {
            // Cleared before the request, so an Update that runs while the request is pending
            // starts no second fetch.
            _shouldCheckForUpdates = false;

            ArBackendCommunicator.Shared.GetArData(
                (result, data) =>
                {
                    if (result == RequestResult.Success)
                    {
                        // The plan is stored and applied on whatever thread runs the callback;
                        // only the refresh goes through the UI thread.
                        ArDataStore.Shared.PendingUpdateData = data;

                        ArDataStore.Shared.ApplyUpdateActions();

                        this.DispatchOnUiThread?.Invoke(() =>
                        {
                            this.Update();
                        });
                    }
                    else
                    {
                        // A failure clears the plan, which Update reads as no plan held, and the
                        // error path shows a dialog and refreshes.
                        ArDataStore.Shared.PendingUpdateData = null;

                        this.OnDownloadError();
                    }
                });
        }

        private void Update()
        {
            // True only while a backend plan is held; in the idle info screen it enables the
            // download button and hides the activity indicator, and with no plan the button stays
            // disabled and the indicator shows.
            bool filesAreMissing = ArDataStore.Shared.PendingUpdateData != null;

            // Set from the download state first; the idle branch below overrides it.
            ShowActivityIndicator?.Invoke(ArDataStore.Shared.IsDownloadingFiles);

            if (_shouldCheckForUpdates)
            {
                this.CheckForUpdates();
            }

            if (this.ShouldShowArMode)
            {
                // In AR mode the label is cleared when the camera is allowed, or else it shows the
                // missing camera access message.
                SetInfoLabelText?.Invoke(this.CameraAccessIsAllowed ? null : LocalizedStrings.MissingCameraAccessMessage);

                ShowDecorationImage?.Invoke(false);
                ShowDownloadButton?.Invoke(false);
                ShowSkipButton?.Invoke(false);

                if (!IsInArMode)
                {
                    // Authorization is asked for on each Update outside AR mode, for example after
                    // Continue or after an earlier denial.
                    AuthorizeAndStartAr();
                }
            }
            else
            {
                if (IsInArMode)
                {
                    StopAr();
                }

                if (ArDataStore.Shared.IsDownloadingFiles)
                {
                    int filesDownloaded = ArDataStore.Shared.NumberOfFilesDownloaded;
                    int filesToDownload = ArDataStore.Shared.NumberOfFilesToDownload;

                    // With 3 of 10 files done, the label shows the message, a line break, then "3
                    // / 10".
                    SetInfoLabelText?.Invoke(LocalizedStrings.FilesAreBeingDownloadedMessage + Environment.NewLine + $"{filesDownloaded} / {filesToDownload}");
                    ShowDecorationImage?.Invoke(false);
                    ShowDownloadButton?.Invoke(false);
                    ShowSkipButton?.Invoke(false);
                }
                else
                {
                    // Outside AR mode and not downloading, complete files can only mean an
                    // unskipped update, so the else branch always means the files are incomplete.
                    if (ArDataStore.Shared.HasCompleteFiles && ArDataStore.Shared.UpdatesAvailable && !SkipUpdate)
                    {
                        SetInfoLabelText?.Invoke(LocalizedStrings.UpdateAvailableMessage);
                        ShowSkipButton?.Invoke(true);
                    }
                    else
                    {
                        SetInfoLabelText?.Invoke(LocalizedStrings.NeedsFilesDownloadMessage);
                        ShowSkipButton?.Invoke(false);
                    }

                    ShowDecorationImage?.Invoke(true);
                    ShowDownloadButton?.Invoke(true);

                    ShowActivityIndicator?.Invoke(!filesAreMissing);
                    EnableDownloadButton?.Invoke(filesAreMissing);
                }
            }

            // The delete button is refreshed on every path through Update.
            this.UpdateDeleteButton();
        }

        public void UpdateDeleteButton()
        {
            // Hidden while downloading and when no files exist at all.
            bool show = ArDataStore.Shared.IsDownloadingFiles == false && ArDataStore.Shared.HasAnyFiles;

            ShowDeleteButton?.Invoke(show);
        }
     
        public void ShutDown()
        {
            // Calls made with ?.Invoke do nothing once their delegate is null here.
            this.LocalizedStrings = null;
            this.WikitudeIsRunning = null;
            this.UseOpenCameraSettingsDialog = false;
            this.OpenCameraSettings = null;
            this.AuthorizeCameraAccess = null;

            this.LoadWorld = null;
            this.StartWikitudeView = null;
            this.StopWikitudeView = null;

            this.ShowDialog = null;
            this.ShowWikitudeView = null;
            this.ShowInfoView = null;
            this.ShowDeleteButton = null;
            this.ShowDownloadButton = null;
            this.ShowSkipButton = null;
            this.ShowActivityIndicator = null;
            this.SetInfoLabelText = null;
            this.DispatchOnUiThread = null;

            ArDataStore.Shared.OnUpdateProgressChanged -= OnUpdateProgressChanged;
            ArDataStore.Shared.OnDownloadError -= OnDownloadError;
            // The handlers are removed before the store is asked to clear its events.
            ArDataStore.Shared.ClearEvents();
        }

        public void SetSkipUpdate(bool skipUpdate)
        {
            // Unlike HandleSkipButton, this only sets the flag and does not refresh the screen.
            this.SkipUpdate = skipUpdate;
        }
    }
}
