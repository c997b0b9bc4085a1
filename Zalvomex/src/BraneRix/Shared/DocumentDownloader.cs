/*
 * Downloads a file from a URL to a local path with a bearer token, reports progress through a
 * callback and turns failures into download-specific exceptions. One WebClient is reused across
 * calls, and DownloadAsync sets its Authorization header and progress handler before it awaits the
 * transfer with a system network indicator shown.
 */
using Zalvomex.Common;
using Zalvomex.Common.Feature.Downloads;
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Unity;

namespace BraneRix.Shared
{

    public class DocumentDownloader
    {
        /// <summary>
        /// Shared by every download on this instance, so headers and the progress handler carry
        /// over between calls, and a WebClient runs only one operation at a time.
        /// </summary>
        private WebClient webClient;

        public string Source { get; private set; }

        public string Destination { get; private set; }

        public Action<DownloadProgressInfo> DownloadProgress { get; set; }

        public string Name { get; set; } = string.Empty;

        public string BearerToken { get; set; } = string.Empty;

        public DocumentDownloader()
        {
            webClient = new WebClient();
            webClient.Headers.Add(HttpRequestHeader.Authorization, "");
        }

        public async Task DownloadAsync(string source, string destination)
        {
            try
            {
                NotifyNetworkAccess(true);

                // Parsing comes first, so a malformed source throws before Source and Destination
                // change, and the general handler below then deletes the destination.
                var uri = new Uri(source);
                Source = source;
                Destination = destination;

                webClient.Headers.Set(HttpRequestHeader.Authorization, string.Format("Bearer {0}", BearerToken));

                // Removing before adding keeps exactly one subscription, since repeated calls
                // would otherwise report each progress change several times.
                webClient.DownloadProgressChanged -= InternalDownloadProgressCallback;
                webClient.DownloadProgressChanged += InternalDownloadProgressCallback;
                await webClient.DownloadFileTaskAsync(uri, destination);
            }
            catch (WebException we)
            {
                File.Delete(destination);

                // A 401 response becomes DownloadAccessDeniedException, and any other web failure,
                // including one with no response, is wrapped in DownloadException with the
                // original as inner exception.
                var response = we.Response as HttpWebResponse;
                if (response != null && response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    // Access denied, so handle exception in a special way
                    throw new DownloadAccessDeniedException();
                }

                throw new DownloadException("", we);
            }
            catch (Exception e)
            {
                File.Delete(destination);

                // Rethrow for someone else to catch
                throw e;
            }
            finally
            {
                NotifyNetworkAccess(false);
            }
        }

        public void CancelDownload()
        {
            if (webClient != null && webClient.IsBusy)
            {
                webClient.CancelAsync();
            }
        }

        private void InternalDownloadProgressCallback(object sender, DownloadProgressChangedEventArgs e)
        {
            DownloadProgress?.Invoke(new DownloadProgressInfo(Name, e.BytesReceived, e.TotalBytesToReceive));
        }

        private void NotifyNetworkAccess(bool visible)
        {
            ISystemServices systemService = ServiceLocator.Current.Resolve<ISystemServices>();
            systemService.NetworkActivityIndicatorVisible = visible;
        }
    }
}
