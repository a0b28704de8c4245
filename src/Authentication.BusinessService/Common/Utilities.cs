/*
 * Reads a file resolved against the application's base directory, either as raw text or
 * deserialized with Json.NET into a requested type; each reader is opened and disposed within a
 * single call.
 */
using Newtonsoft.Json;
using System.IO;

namespace Authentication.BusinessService.Common
{
    using System.Diagnostics.CodeAnalysis;

    [ExcludeFromCodeCoverage]
    public class Utilities
    {
        public static T GetObjectFromJson<T>(string filePath)
        {
            using (var r = new StreamReader(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, filePath)))
            {
                return JsonConvert.DeserializeObject<T>(r.ReadToEnd());
            }
        }

        public static string GetContentFromJson(string filePath)
        {
            using (var r = new StreamReader(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, filePath)))
            {
                return r.ReadToEnd();
            }
        }
    }
}
