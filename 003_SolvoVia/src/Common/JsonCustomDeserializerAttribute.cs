/*
 * Marks the method a type uses to build itself from a JToken, and GetMethod finds that method.
 * When none is marked, GetMethod returns a delegate falling back to token.ToObject, or null when
 * returnDefault is false.
 */
using System;
using SolvoVia.Common.Reflection;
using JetBrains.Annotations;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SolvoVia.Common {
    [AttributeUsage(AttributeTargets.Method)]
    [MeansImplicitUse]
    public sealed class JsonCustomDeserializerAttribute : Attribute {
        public delegate Object Delegate(JToken token, JsonSerializer serializer);

        public static Delegate GetMethod(Type objectType, bool returnDefault = true) {
            var method = objectType
                .GetFastType()
                .GetAllMethods()
                .VerifySingleOrDefault(m => m.GetCustomAttribute<JsonCustomDeserializerAttribute>() != null);
            return method == null && returnDefault ?
                ((token, serializer) => token.ToObject(objectType, serializer))
                : method?.CreateDelegate<Delegate>();
        }
    }
}
