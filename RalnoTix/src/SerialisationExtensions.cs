/*
 * Adds a ToJson extension to any object, serializing with Json.NET defaults.
 */
using Newtonsoft.Json;

namespace RalnoTix
{
    public static class SerialisationExtensions
    {
        public static string ToJson(this object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }
    }
}
