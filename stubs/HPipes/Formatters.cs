// Stand-in for the H.Formatters.Newtonsoft.Json library (not served): the formatter that NorriNo hands to its pipes.
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace H.Formatters
{
    /// <summary>Turns the objects that travel on a pipe into bytes and back.</summary>
    public interface IFormatter
    {
        byte[] Serialize<T>(T value);
        T Deserialize<T>(byte[] bytes);
    }

    /// <summary>
    /// JSON with Newtonsoft. Each frame carries the concrete type next to the object, {"t": "Type, Assembly", "v": {...}},
    /// so a message written as a class derived from T is read back as that class; a type that is unknown here or does
    /// not derive from T is read as T itself.
    /// </summary>
    public class NewtonsoftJsonFormatter : IFormatter
    {
        public JsonSerializerSettings Settings { get; set; } = new JsonSerializerSettings();

        public byte[] Serialize<T>(T value)
        {
            var serializer = JsonSerializer.Create(Settings);
            var busta = new JObject
            {
                ["t"] = value == null ? null : $"{value.GetType().FullName}, {value.GetType().Assembly.GetName().Name}",
                ["v"] = value == null ? JValue.CreateNull() : JToken.FromObject(value, serializer),
            };
            return Encoding.UTF8.GetBytes(busta.ToString(Formatting.None));
        }

        public T Deserialize<T>(byte[] bytes)
        {
            var busta = JObject.Parse(Encoding.UTF8.GetString(bytes));
            var valore = busta["v"];
            if (valore == null || valore.Type == JTokenType.Null) return default;
            var tipo = busta.Value<string>("t") is string nome ? Type.GetType(nome, false) : null;
            if (tipo == null || !typeof(T).IsAssignableFrom(tipo)) tipo = typeof(T);
            return (T)valore.ToObject(tipo, JsonSerializer.Create(Settings));
        }
    }
}
