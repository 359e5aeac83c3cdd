// Stand-in for the JSON extension methods of RALRITIA.Common (the vendor's library is not available):
// hands on to Newtonsoft.Json.
using Newtonsoft.Json;

namespace RALRITIA.Common
{
    public static class JsonExtensions
    {
        public static string SerializeObject(this object value)
        {
            return JsonConvert.SerializeObject(value);
        }

        public static T DeserializeObject<T>(this string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
