// Stand-in for the FastDeepCloner package (not served here): a deep copy through a JSON round trip.
using Newtonsoft.Json;

namespace FastDeepCloner
{
    public static class DeepCloner
    {
        public static T Clone<T>(T objectToBeCloned)
        {
            if (objectToBeCloned == null) return default(T);
            return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(objectToBeCloned));
        }
    }
}
