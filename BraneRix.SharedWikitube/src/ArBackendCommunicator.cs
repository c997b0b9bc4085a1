/*
 * Fetches the AR data description for one app from a backend and downloads single media files,
 * reporting outcomes through callbacks instead of return values. Both requests build their URL
 * from Config: the host with a trailing slash ensured, then "api/", then a resource path.
 * GetArData reads and parses the JSON on a BackgroundWorker. DownloadFile streams a file straight
 * into the downloads directory that ArFileStore manages. Config must be assigned before either
 * call.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Net;

using BraneRix.SharedWikitube.Model;
using Newtonsoft.Json;

namespace BraneRix.SharedWikitube
{
    public class ArBackendCommunicator
    {
        /// <summary>
        /// Process-wide instance that ArDataStore uses for its downloads.
        /// </summary>
        public static readonly ArBackendCommunicator Shared = new ArBackendCommunicator();

        public ArBackendConfig Config;

        /// <summary>
        /// Adds a slash only when it is missing, so a host of "srv" and one of "srv/" both give
        /// "srv/api/".
        /// </summary>
        private string Host => Config.Host.EndsWith("/") ? Config.Host : Config.Host + "/";

        /// <summary>
        /// Formatted with the invariant culture so the URL segment does not vary with the device's
        /// regional settings.
        /// </summary>
        private string AppId => Config.AppId.ToString(CultureInfo.InvariantCulture);

        private string BaseUrl => Host + "api/";

        public void GetArData(Action<RequestResult, ArData> completionHandler)
        {
            var urlString = BaseUrl + "ar/" + AppId;
            var request = (HttpWebRequest)WebRequest.Create(new Uri(urlString));
            request.ContentType = "application/json";
            request.Method = "GET";

            try
            {
                var worker = new BackgroundWorker { WorkerReportsProgress = false };
                // DoWork runs on a thread-pool thread, so completionHandler is invoked there and
                // not on the caller's thread.
                worker.DoWork += (sender, args) =>
                {
                    try
                    {
                        using (var response = request.GetResponse())
                        {
                            using (var responseStream = response.GetResponseStream())
                            {
                                using (var streamReader = new StreamReader(responseStream))
                                {
                                    var json = streamReader.ReadToEnd();
                                    var arData = JsonConvert.DeserializeObject<ArData>(json);
                                    completionHandler(RequestResult.Success, arData);
                                }
                            }
                        }
                    }
                    catch (WebException)
                    {
                        // A WebException covers failed connections and error status codes and is
                        // reported as ServerError; any other failure, such as JSON that cannot be
                        // parsed, is reported as ClientError.
                        completionHandler(RequestResult.ServerError, null);
                    }
                    catch (Exception)
                    {
                        completionHandler(RequestResult.ClientError, null);
                    }
                };
                worker.RunWorkerAsync();
            }
            catch (Exception)
            {
                completionHandler(RequestResult.ClientError, null);
            }
        }

        public void DownloadFile(MediaFile file, FileType fileType, Action<RequestResult> completionHandler)
        {
            var urlString = BaseUrl + "armediafile/" + file.MediaId;
            string fileName;
            switch (fileType)
            {
                case FileType.ImageTargetsContainer:
                    fileName = ArFileStore.Shared.WikitudeImageTargetsFileName;
                    break;
                case FileType.Model3D:
                    fileName = ArFileStore.Shared.Model3DFileName(file);
                    break;
                // Any other file type returns at once: no request is sent and completionHandler is
                // not called.
                default: 
                    return;
            }

            var fileDestination = Path.Combine(ArFileStore.Shared.DownloadsPath, fileName);
            // Clears any earlier copy at the destination before the new download writes to the
            // same path.
            ArFileStore.Shared.DeleteFile(fileDestination);
            var webClient = new WebClient();
            webClient.DownloadFileCompleted += (sender, args) =>
            {
                // Cancellation and every download error are both reported as ServerError.
                if (!args.Cancelled && args.Error == null)
                {
                    completionHandler(RequestResult.Success);
                }
                else
                {
                    completionHandler(RequestResult.ServerError);
                }
            };
            webClient.DownloadFileAsync(new Uri(urlString), fileDestination);
        }
    }
}
