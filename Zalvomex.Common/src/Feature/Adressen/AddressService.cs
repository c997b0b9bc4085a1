/*
 * Each public method builds a path from the entity name and the id. GetAsync joins that path to
 * the base URL, sends a GET, and deserializes the JSON body with Newtonsoft.Json. Any error status
 * other than 404 throws from EnsureSuccessStatusCode.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Unity;

namespace Zalvomex.Common.Feature.Adressen
{
    /// <summary>
    /// Reads single addresses from the Zalvomex API under ISettings.ApiBaseUrl. An address the
    /// server does not know (404) gives null.
    /// </summary>
    public class AddressService
    {
        /// <summary>
        /// One static HttpClient is shared by all instances and all calls.
        /// </summary>
        private static readonly HttpClient Client = new HttpClient();

        public Task<Beratung> GetBeratungAsync(int id)
        {
            return GetAsync<Beratung>("Beratung/" + id);
        }

        public Task<Mietstation> GetMietstationAsync(Guid id)
        {
            return GetAsync<Mietstation>("Mietstation/" + id);
        }

        public Task<Stuetzpunkthaendler> GetStuetzpunkthaendlerAsync(Guid id)
        {
            return GetAsync<Stuetzpunkthaendler>("Stuetzpunkthaendler/" + id);
        }

        private async Task<T> GetAsync<T>(string path) where T : class
        {
            // Settings are resolved on every call, so they must be registered before the first
            // request. For example, a base ending in "/api/" plus "Beratung/7" gives
            // ".../api/Beratung/7".
            var url = ServiceLocator.Current.Resolve<ISettings>().ApiBaseUrl + path;

            using (var response = await Client.GetAsync(url))
            {
                if (response.StatusCode == HttpStatusCode.NotFound)
                {
                    return null;
                }

                response.EnsureSuccessStatusCode();
                // A body of JSON null also gives null.
                return JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync());
            }
        }
    }
}
