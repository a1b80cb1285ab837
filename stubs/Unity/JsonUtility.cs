// Stand-in for the engine's JSON reader, handing on to Newtonsoft.Json.
namespace UnityEngine
{
    public static class JsonUtility
    {
        public static T FromJson<T>(string json) => Newtonsoft.Json.JsonConvert.DeserializeObject<T>(json);
    }
}
