/*
 * Treats two downloads as equal when their Id values match, ignoring every other field. The
 * document store uses it to detect and drop duplicates.
 */
using System;
using System.Collections.Generic;

namespace Zalvomex.Common.Feature.Downloads
{
    public class DownloadGuidComparer : IEqualityComparer<Download>
    {
        public bool Equals(Download x, Download y)
        {
            if (Object.ReferenceEquals(x, y))
            {
                return true;
            }

            if (x == null || y == null)
            {
                return false;
            }

            return (x.Id == y.Id);
        }

        public int GetHashCode(Download download)
        {
            // Null hashes to 0, which keeps it consistent with Equals treating two nulls as equal.
            return download == null ? 0 : download.Id.GetHashCode();
        }
    }
}
