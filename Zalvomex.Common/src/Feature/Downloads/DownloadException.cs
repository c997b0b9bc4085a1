using System;

namespace Zalvomex.Common.Feature.Downloads
{
    /// <summary>
    /// A download failed; the cause is the inner exception.
    /// </summary>
    public class DownloadException : Exception
    {
        public DownloadException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
