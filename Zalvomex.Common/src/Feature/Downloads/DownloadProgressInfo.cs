/*
 * An immutable snapshot of a named transfer's byte counts, with a derived completion fraction and
 * a finished flag.
 */
namespace Zalvomex.Common.Feature.Downloads
{
    public class DownloadProgressInfo
    {
        public DownloadProgressInfo(string name, long bytesReceived, long totalBytes)
        {
            this.Name = name;
            this.BytesReceived = bytesReceived;
            this.TotalBytes = totalBytes;
        }

        public long TotalBytes { get; private set; }
        public long BytesReceived { get; private set; }

        public float PercentComplete
        {
            get
            {
                if (TotalBytes <= 0)
                {
                    return 0f;
                }

                // A fraction from 0 to 1, not a percentage: 512 of 2048 bytes gives 0.25.
                return (float) BytesReceived / TotalBytes;
            }
        }

        public string Name { get; private set; }

        public bool IsFinished
        {
            // Uses exact equality, so zero bytes received of a zero total counts as finished.
            get { return BytesReceived == TotalBytes; }
        }
    }
}
