// Stand-in for XLabs.Serialization (IJsonSerializer) and XLabs.Serialization.JsonNET.JsonSerializer
// (XLabs 2.x): the serializer a HybridWebView writes the arguments of its JavaScript calls with.
namespace XLabs.Serialization
{
    public interface IJsonSerializer
    {
        string Serialize(object obj);
    }
}

namespace XLabs.Serialization.JsonNET
{
    public class JsonSerializer : IJsonSerializer
    {
        public string Serialize(object obj) => Newtonsoft.Json.JsonConvert.SerializeObject(obj);
    }
}
