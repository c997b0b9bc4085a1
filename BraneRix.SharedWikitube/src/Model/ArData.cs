/*
 * The JSON shape of the backend's AR data: one image-target container and a list of 3D models.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace BraneRix.SharedWikitube.Model
{
    public class ArData
    {
        [JsonProperty("Images")]
        public ImageTargetsContainer ImageTargets;

        [JsonProperty("Models")]
        public List<Model3D> Models = new List<Model3D>();
    }
}
