/*
 * A backend media reference made of an id and a checksum, with value equality, so changed content
 * counts as a different file.
 */
using System;
using Newtonsoft.Json;

namespace BraneRix.SharedWikitube.Model
{
    public class MediaFile
    {
        [JsonProperty("MediaId")]
        public string MediaId;

        [JsonProperty("Checksum")]
        public string Checksum;

        public override bool Equals(object obj)
        {
            if (obj is MediaFile other)
            {
                // Both strings must match, so the same MediaId with a new Checksum is unequal.
                return this.MediaId == other.MediaId && this.Checksum == other.Checksum;
            }

            return false;
        }

        public override int GetHashCode()
        {
            // Throws if either string is null.
            return this.MediaId.GetHashCode() ^ this.Checksum.GetHashCode();
        }

        public static bool AreEqual(MediaFile a, MediaFile b)
        {
            // Two nulls count as equal; a single null does not.
            if (a == null && b == null)
            {
                return true;
            }
            else if (a == null || b == null)
            {
                return false;
            }
            else
            {
                return a.Equals(b);
            }
        }
    }
}
