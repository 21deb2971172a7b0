/*
 * Reads the embedded languages JSON resource from this assembly into one string, then deserializes
 * it with Newtonsoft.Json into a list of Language objects.
 */
using MasterLink.Entities.Models;
using MasterLink.Interfaces;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace MasterLink.Managers
{
    public class DataService : IDataService
    {
        public List<Language> GetLanguages()
        {
            // The resource is read and parsed again on every call, because nothing is cached.
            return JsonConvert.DeserializeObject<List<Language>>(ReadDataFromEmbeddedResource());
        }

        private string ReadDataFromEmbeddedResource()
        {
            // The name must match the manifest resource name exactly; if it doesn't, a null stream
            // comes back and the StreamReader constructor throws.
            using (Stream stream = typeof(DataService).GetTypeInfo().Assembly.GetManifestResourceStream("MasterLink.Managers.Data.languages.json"))
            {
                string result = string.Empty;
                using (System.IO.StreamReader streamReader = new System.IO.StreamReader(stream))
                {
                    result = streamReader.ReadToEnd();
                }

                return result;
            }
        }
    }
}
