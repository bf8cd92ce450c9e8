// Replacement of the Json.Net helper that DataController's property helpers call: it hands the
// work on to Newtonsoft.Json.
using Newtonsoft.Json;

namespace Json.Net
{
    public static class JsonNet
    {
        public static string Serialize(object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }

        public static T Deserialize<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
