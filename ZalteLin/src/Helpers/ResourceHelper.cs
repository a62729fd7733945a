/*
 * Reads text files embedded in this assembly and deserializes them from JSON. The resource name
 * joins the module name without ".dll", the folder and the file: "ZalteLin.dll", "Configs" and
 * "Language.json" give "ZalteLin.Configs.Language.json". Nothing is cached.
 */
using System;
using Newtonsoft.Json;
using System.IO;
using System.Reflection;

namespace ZalteLin.Helpers
{
    public class ResourceHelper
    {
        private Assembly Assembly =
                typeof(ResourceHelper).GetTypeInfo()
                    .Assembly;

        private string Folder = string.Empty;

        public ResourceHelper(string folder = "Configs")
        {
            Folder = folder;
        }

        public string FolderPath
        {
            get
            {
                return Assembly.ManifestModule.Name.Replace(".dll", string.Empty) + "." + Folder;
            }
        }

        public T GetJsonResource<T>(string filename)
        {
            var result = default(T);

            var content = GetResource(filename);

            try
            {
                // A JSON error leaves default(T), so reference-type callers receive null.
                result = JsonConvert.DeserializeObject<T>(content);
            }
            catch (Exception)
            {
                //do nothing
            }

            return result;
        }

        private string GetResource(string filename)
        {
            var content = string.Empty;

            var assemblyPath = FolderPath + "." + filename;

            try
            {
                // A missing resource yields a null stream, and the StreamReader constructor then
                // throws, so missing or unreadable files come back as an empty string.
                using (Stream stream = Assembly.GetManifestResourceStream(assemblyPath))
                using (StreamReader reader = new StreamReader(stream))
                {
                    content = reader.ReadToEnd();
                }
            }
            catch (Exception)
            {
                //do nothing
            }

            return content;
        }
    }
}
