using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Unity;
using Zalvomex.Common.Feature.Adressen;

namespace Zalvomex.Common.Infrastructure
{
    /// <summary>
    /// The service locations, kept as a JSON list in one file under ISettings.RepositoryPath.
    /// </summary>
    public class ServiceStuetzpunktStore
    {
        private readonly string _fileName;

        public ServiceStuetzpunktStore(string fileName)
        {
            _fileName = fileName;
        }

        /// <summary>
        /// A missing file gives an empty list.
        /// </summary>
        public async Task<IList<ServiceStuetzpunkt>> LoadAsync()
        {
            var path = Path.Combine(ServiceLocator.Current.Resolve<ISettings>().RepositoryPath, _fileName);
            var io = ServiceLocator.Current.Resolve<IIOServices>();

            if (!io.FileExists(path))
            {
                return new List<ServiceStuetzpunkt>();
            }

            using (var reader = io.GetStreamReader(path))
            {
                return JsonConvert.DeserializeObject<List<ServiceStuetzpunkt>>(await reader.ReadToEndAsync()) ?? new List<ServiceStuetzpunkt>();
            }
        }
    }
}
