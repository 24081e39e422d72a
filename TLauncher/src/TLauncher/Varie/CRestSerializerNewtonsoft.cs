using Newtonsoft.Json;
using RestSharp;
using RestSharp.Serializers;

namespace TLauncher.varie
{
    /// <summary>
    /// JSON bodies of the REST clients written and read with Newtonsoft.Json (the request and reply classes carry its
    /// attributes). Stands for the package RestSharp.Serializers.NewtonsoftJson, which is made for an older RestSharp.
    /// </summary>
    public class CRestSerializerNewtonsoft : IRestSerializer, ISerializer, IDeserializer
    {
        private readonly JsonSerializerSettings _impostazioni;

        public CRestSerializerNewtonsoft(JsonSerializerSettings pImpostazioni) => _impostazioni = pImpostazioni ?? new JsonSerializerSettings();

        public ContentType ContentType { get; set; } = ContentType.Json;

        public string Serialize(object obj) => obj == null ? null : JsonConvert.SerializeObject(obj, _impostazioni);

        public string Serialize(Parameter parameter) => Serialize(parameter.Value);

        public T Deserialize<T>(RestResponse response) =>
            string.IsNullOrEmpty(response.Content) ? default : JsonConvert.DeserializeObject<T>(response.Content, _impostazioni);

        public ISerializer Serializer => this;
        public IDeserializer Deserializer => this;
        public string[] AcceptedContentTypes => ContentType.JsonAccept;
        public SupportsContentType SupportsContentType => contentType => contentType.Value.EndsWith("json", StringComparison.OrdinalIgnoreCase);
        public DataFormat DataFormat => DataFormat.Json;
    }

    public static class CRestSerializerNewtonsoftExtensions
    {
        /// <summary>Makes Newtonsoft.Json, with pImpostazioni, the JSON serializer of a RestClient.</summary>
        public static SerializerConfig UseNewtonsoftJson(this SerializerConfig pConfig, JsonSerializerSettings pImpostazioni) =>
            pConfig.UseSerializer(() => new CRestSerializerNewtonsoft(pImpostazioni));
    }
}
