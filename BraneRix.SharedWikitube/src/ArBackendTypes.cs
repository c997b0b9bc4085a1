/*
 * Configuration for the AR backend (host and app id) and the three possible outcomes of a request.
 */
using System.Net.Http;
using Newtonsoft.Json;
using BraneRix.SharedWikitube.Model;

namespace BraneRix.SharedWikitube
{ 
    public struct ArBackendConfig
    {
        public string Host;
        public int AppId;
    }

    public enum RequestResult 
    { 
        Success = 0, 
        ServerError = 1, 
        ClientError = 2 
    }
}
