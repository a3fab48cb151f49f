// Stand-in for Telegram.Net.Core (MTProto client library): the wire in place of MTProto's binary TL encoding,
// one JSON object a line; shared with the messaging service's stand-in (stubs/Server/Messaging.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using Telegram.Net.Core.MTProto;

namespace Telegram.Net.Core.Network
{
    /// <summary>
    /// A request is {"id":n,"method":"auth.sendCode","params":{...}}, its answer {"id":n,"result":...} or
    /// {"id":n,"error":"PHONE_CODE_INVALID"}, and an update the server pushes {"update":{...}}. TL objects
    /// carry their class name in "$type"; only the classes of Telegram.Net.Core.MTProto are read.
    /// </summary>
    public static class Wire
    {
        public static readonly JsonSerializer serializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto,
            SerializationBinder = new TLBinder(),
            ContractResolver = new TLContractResolver(),
            NullValueHandling = NullValueHandling.Ignore,
        });

        /// <summary>
        /// A TL object carries its class name, and so does each one within it whose field or list is of a base class.
        /// </summary>
        public static JToken ToToken(object value)
        {
            if (value == null)
                return JValue.CreateNull();
            using (var writer = new JTokenWriter())
            {
                serializer.Serialize(writer, value, value is TLObject ? typeof(TLObject) : value.GetType());
                return writer.Token;
            }
        }

        public static T FromToken<T>(JToken token) => token == null || token.Type == JTokenType.Null ? default(T) : token.ToObject<T>(serializer);

        public static async Task WriteLine(Stream stream, JObject line)
        {
            var bytes = Encoding.UTF8.GetBytes(line.ToString(Formatting.None) + "\n");
            await stream.WriteAsync(bytes, 0, bytes.Length).ConfigureAwait(false);
            await stream.FlushAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Null at the end of the stream.
        /// </summary>
        public static async Task<JObject> ReadLine(TextReader reader)
        {
            var line = await reader.ReadLineAsync().ConfigureAwait(false);
            return line == null ? null : JObject.Parse(line);
        }

        private class TLBinder : ISerializationBinder
        {
            private static readonly Dictionary<string, Type> types = typeof(TLObject).GetTypeInfo().Assembly.GetTypes()
                .Where(t => t.Namespace == typeof(TLObject).Namespace && typeof(TLObject).IsAssignableFrom(t) && !t.GetTypeInfo().IsAbstract)
                .ToDictionary(t => t.Name);

            public Type BindToType(string assemblyName, string typeName)
            {
                return types.TryGetValue(typeName, out var type) ? type : throw new JsonSerializationException("Not a TL object: " + typeName);
            }

            public void BindToName(Type serializedType, out string assemblyName, out string typeName)
            {
                assemblyName = null;
                typeName = serializedType.Name;
            }
        }

        /// <summary>
        /// The constructor property names the class and is left out.
        /// </summary>
        private class TLContractResolver : DefaultContractResolver
        {
            protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
            {
                return base.CreateProperties(type, memberSerialization).Where(p => p.PropertyName != "constructor").ToList();
            }
        }
    }
}
