using System;

namespace Zalvomex.Common.Feature.Downloads
{
    /// <summary>
    /// The server refused the download (HTTP 401).
    /// </summary>
    public class DownloadAccessDeniedException : Exception
    {
    }
}
