/*
 * A JSON wrapper that holds the single media file of the image targets.
 */
using Newtonsoft.Json;

namespace BraneRix.SharedWikitube.Model
{
    public class ImageTargetsContainer
    {
        [JsonProperty("File")]
        public MediaFile File;
    }
}
