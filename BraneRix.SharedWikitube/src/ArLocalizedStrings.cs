/*
 * Supplies the user-facing texts for the AR download and camera flow in German and English. The
 * nested table maps a language code to a dictionary of key and text. The indexer picks the inner
 * dictionary by CurrentLanguage and looks up the key, and each named property passes one fixed key
 * through the indexer. The table is protected and not readonly, so a subclass can extend or
 * replace it.
 */
using System.Collections.Generic;

namespace BraneRix.SharedWikitube
{
    public class ArLocalizedStrings
    {
        /// <summary>
        /// Must match a table key exactly, since lookups use the default ordinal comparison. A
        /// value of "EN" or "de-DE" finds no language, and every text then becomes "-".
        /// </summary>
        public string CurrentLanguage;

        /// <summary>
        /// Every key read by the properties below must exist in each language, because the inner
        /// lookup uses the dictionary indexer, which throws for an absent key.
        /// </summary>
        protected Dictionary<string, Dictionary<string, string>> LocalizedStrings = new Dictionary<string, Dictionary<string, string>>()
        {
            {
                "de", new Dictionary<string, string>
                {
                    { "downloadButtonTitle", "Herunterladen" },
                    { "skipButtonTitle", "Überspringen" },
                    { "okButtonTitle", "OK" },
                    { "cancelButtonTitle", "Abbrechen" },
                    { "deleteAllFilesButtonTitle", "Dateien löschen" },
                    { "openSettingsButtonTitle", "Einstellungen öffnen" },
                    { "allFilesDownloadedMessage", "Die Modelle wurden erfolgreich heruntergeladen." },
                    { "missingCameraAccessMessage", "Es wurde kein Zugriff auf die Kamera gewährt." },
                    { "filesAreBeingDownloadedMessage", "Modelle werden heruntergeladen..." },
                    { "updateAvailableMessage", "Ein Update für die Modelle ist verfügbar." },
                    { "downloadErrorMessage", "Beim Herunterladen ist ein Fehler aufgetreten." },
                    { "needsFilesDownloadMessage", "Um Mixed-Reality zu nutzen, bitte die Modelle herunterladen. Informationen zu Funktion und Verwendung erhalten Sie nach erfolgtem Download unter dem Info-Button. Für den Download wird eine WLAN-Verbindung empfohlen." },
                    { "deleteAllFilesConfirmationMessage", "Alle heruntergeladenen Modelle werden gelöscht, um Speicherplatz freizugeben." },
                    { "grantCameraAccessPrompt", "Gewähren Sie für die Mixed-Reality bitte den Zugriff auf die Kamera." },
                    { "loadingModelsMessage", "Modelle werden geladen..." },
                }
            },
            {
                "en", new Dictionary<string, string>
                {
                    { "downloadButtonTitle", "Download" },
                    { "skipButtonTitle", "Skip" },
                    { "okButtonTitle", "OK" },
                    { "cancelButtonTitle", "Cancel" },
                    { "deleteAllFilesButtonTitle", "Delete Files" },
                    { "openSettingsButtonTitle", "Open Settings" },
                    { "allFilesDownloadedMessage", "The models have been successfully downloaded." },
                    { "missingCameraAccessMessage", "No access was granted to the camera." },
                    { "filesAreBeingDownloadedMessage", "Models downloading..." },
                    { "updateAvailableMessage", "An update for the models is available." },
                    { "downloadErrorMessage", "An error occurred during downloading." },
                    { "needsFilesDownloadMessage", "To use Mixed Reality, please download the models. Information on function and use is available under the Info Button after completing the download. A WLAN connection is recommended for the download." },
                    { "deleteAllFilesConfirmationMessage", "All downloaded models are being deleted to free up memory." },
                    { "grantCameraAccessPrompt", "Please grant access to the camera for Mixed Reality." },
                    { "loadingModelsMessage", "Loading models..." },

                }
            }
        };

        /// <summary>
        /// Read-only; texts cannot be changed through the indexer.
        /// </summary>
        public string this[string key]
        {
            get
            {
                // Falls back to "-" when CurrentLanguage is not in the table; the ?? only covers a
                // text stored as null.
                return LocalizedStrings.ContainsKey(CurrentLanguage) ? LocalizedStrings[CurrentLanguage][key] ?? "-" : "-";
            }
        }

        /// <summary>
        /// Each property below reads its key for the current language at call time, so a change to
        /// CurrentLanguage takes effect on the next read.
        /// </summary>
        public string DownloadButtonTitle => this["downloadButtonTitle"];

        public string SkipButtonTitle => this["skipButtonTitle"];
    
        public string OkButtonTitle => this["okButtonTitle"];

        public string CancelButtonTitle => this["cancelButtonTitle"];

        public string DeleteAllFilesButtonTitle => this["deleteAllFilesButtonTitle"];

        public string OpenSettingsButtonTitle => this["openSettingsButtonTitle"];

        public string AllFilesDownloadedMessage => this["allFilesDownloadedMessage"];

        public string MissingCameraAccessMessage => this["missingCameraAccessMessage"];

        public string FilesAreBeingDownloadedMessage => this["filesAreBeingDownloadedMessage"];

        public string UpdateAvailableMessage => this["updateAvailableMessage"];

        public string DownloadErrorMessage => this["downloadErrorMessage"];

        /// <summary>
        /// Example: with CurrentLanguage "en" this returns the long English download prompt, while
        /// with "fr" it returns "-".
        /// </summary>
        public string NeedsFilesDownloadMessage => this["needsFilesDownloadMessage"];

        public string DeleteAllFilesConfirmationMessage => this["deleteAllFilesConfirmationMessage"];

        public string GrantCameraAccessPrompt => this["grantCameraAccessPrompt"];

        public string LoadingModelsMessage => this["loadingModelsMessage"];
    }
}
