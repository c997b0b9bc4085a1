/*
 * A 3D model entry from the backend, linked to an image target by name, with a null-tolerant
 * comparison.
 */
using Newtonsoft.Json;

namespace BraneRix.SharedWikitube.Model
{
    public class Model3D
    {
        [JsonProperty("SitecoreId")]
        public string Id;

        [JsonProperty("ModelFile")]
        public MediaFile File;

        [JsonProperty("ImageId")]
        public string ImageTargetName;

        public static bool AreEqual(Model3D a, Model3D b)
        {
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
                // Models differ if the id, the target name or the file's id or checksum changes.
                return a.Id == b.Id && a.ImageTargetName == b.ImageTargetName && MediaFile.AreEqual(a.File, b.File);
            }
        }
    }
}
