/*
 * Central JSON layer over Newtonsoft.Json. SetBinderSettings must run first: every Serialize and
 * Deserialize call reads the settings objects it creates, and those fields are null until then.
 * Its settings plug in AllFieldsResolver, which builds each contract from instance fields plus
 * attribute-marked properties, can shorten names, and hands types that declare their own
 * serializer or deserializer method to CustomSerializerConverter. Deserialization settings come
 * from the same factory, so both directions share resolver and converters. The binder remaps
 * stored type names and applies replacements registered through DeserializeTypeAs, sharing that
 * map under a lock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using SolvoVia.Common.Reflection;
using JetBrains.Annotations;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace SolvoVia.Common {
    using Diff = Dictionary<string, object>;

    public static class Json {
        public static SerializationSettings serializationSettings;
        /// <summary>
        /// Its factory reads the serializationSettings field each time it runs, so it always starts
        /// from the current serialization options.
        /// </summary>
        private static SerializationSettings deserializationSettings;


        /// <summary>
        /// Contract resolver driven by fields rather than public properties. There is one shared
        /// instance, created through the private constructor.
        /// </summary>
        private class AllFieldsResolver : DefaultContractResolver {


            private AllFieldsResolver() {
            }

            /// <summary>
            /// A converter is created for each resolved type and kept only when the type declares a
            /// method marked with the custom serializer or deserializer attribute. Otherwise the
            /// default converter lookup runs.
            /// </summary>
            protected override JsonConverter ResolveContractConverter(Type objectType) {
                var converter = new CustomSerializerConverter(objectType);
                if (converter.CanConvert(objectType)) {
                    return converter;
                }
                return base.ResolveContractConverter(objectType);
            }

            /// <summary>
            /// Same-type duplicates are replaced too. This is how a field entry overrides the
            /// property entry of the same name that was added earlier in CreateProperties.
            /// </summary>
            private static void AddOrUpdateProperty(Dictionary<string, JsonProperty> existingProperties, JsonProperty newProperty) {
                if (existingProperties.ContainsKey(newProperty.PropertyName)) { //if some base classs has already exsisted property

                    var prop = existingProperties[newProperty.PropertyName];            //find that proterty 
                    if (newProperty.DeclaringType.GetFastType().IsSameOrSubclassOf(prop.DeclaringType)) { //and if current declaring type is subclass of that property declaring type
                        // this means it is a "newed" version of property, so nw one should shadow old one
                        existingProperties[newProperty.PropertyName] = newProperty;
                    }
                    //else ignore, because we don't want to replace more derive version with less derive version
                } else {
                    existingProperties.Add(newProperty.PropertyName, newProperty);
                }
            }

            /// <summary>
            /// Builds the contract in three passes into one name-keyed dictionary. The first pass
            /// takes properties carrying [JsonProperty], the second takes every instance field, and
            /// the third takes properties whose ReadonlyJsonProperty has an empty className. Later
            /// passes override earlier ones under AddOrUpdateProperty's rule. As a result, an
            /// auto-property marked [JsonProperty] ends up represented by its backing field, under
            /// the property's name and with the property's attributes.
            /// </summary>
            protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization) {
                var members = type.GetFastType().GetAllInstanceFields();

                var properties = new Dictionary<string, JsonProperty>();


                foreach (var jsonProperty in
                    type.GetRuntimeProperties()
                        .Where(p => p.GetCustomAttribute<JsonPropertyAttribute>() != null)
                        .Select(p => CreateProperty(p, memberSerialization))) {
                        AddOrUpdateProperty(properties, jsonProperty);
                }

                foreach (var field in members) {
                    var jsonProperty = CreateProperty((FieldInfo)field, memberSerialization);

                    FastMemberInfo relatedMember = field;
                    // Backing fields of auto-properties have names starting with '<'. The name is
                    // cut with Substring("<", ">") and must match a property of the type, which
                    // then supplies the attributes checked below.
                    if (jsonProperty.PropertyName.StartsWith("<")) {
                        jsonProperty.PropertyName = jsonProperty.PropertyName.Substring("<", ">");
                        jsonProperty.UnderlyingName = jsonProperty.PropertyName;
                        var property = type.GetTypeInfo().GetDeclaredProperty(jsonProperty.PropertyName);
                        if (property != null) {
                            jsonProperty.AttributeProvider = CreateProperty(property, memberSerialization).AttributeProvider;
                        }
                        relatedMember = (type.GetFastType().GetAllInstanceProperties()).FirstOrDefault(p => p.Name.Equals(jsonProperty.PropertyName));

                        AlpDebug.Verify(relatedMember != null);
                    }
                    // Transient is looked up on the related member, so for an auto-property the
                    // attribute is read from the property, not the field.
                    jsonProperty.Ignored = relatedMember.GetCustomAttribute<Transient>() != null;

                    var jsonPropertyAttribute = relatedMember.GetCustomAttribute<JsonPropertyAttribute>();
                    if (jsonPropertyAttribute?.PropertyName != null) {
                        jsonProperty.PropertyName = jsonPropertyAttribute.PropertyName;
                    }

                    // Forced on so that private and readonly fields are both written out and
                    // filled in, whatever their visibility.
                    jsonProperty.Writable = true;
                    jsonProperty.Readable = true;

                    // Readable false means the value is taken from incoming JSON but never written
                    // out.
                    var readonlyJsonProperty = relatedMember.GetCustomAttribute<ReadonlyJsonProperty>();
                    if (readonlyJsonProperty != null && readonlyJsonProperty.className == type.Name) { // only disable for my own class, but not for children
                        jsonProperty.Readable = false;
                    }
                    AddOrUpdateProperty(properties, jsonProperty);
                }
                // Properties whose ReadonlyJsonProperty has an empty className are accepted on
                // input only, for this class and its subclasses alike. They are also set not to be
                // ignored.
                foreach (var prop in 
                                        type.GetRuntimeProperties()
                                            .Where(p => (p.GetCustomAttribute<ReadonlyJsonProperty>() != null) && (p.GetCustomAttribute<ReadonlyJsonProperty>().className == ""))) {

                    var jsonProperty = CreateProperty(prop, memberSerialization);
                    jsonProperty.Ignored = false;
                    jsonProperty.Writable = true;
                    jsonProperty.Readable = false;
                    AddOrUpdateProperty(properties, jsonProperty);
                }

                var result = properties.Values.ToList();
                // Name shortening applies only to types marked JsonMinimalSerialization. It runs
                // after all passes, so short names are chosen against the complete property list.
                if (type.GetFastType().GetCustomAttribute<JsonMinimalSerialization>() != null)
                    MinimizeJsonString(result);
                return result;
            }

            /// <summary>
            /// Properties are visited in name order, and each takes the shortest prefix of its name
            /// not already used by an earlier one: alpha, apple and beta become a, ap and b. Short
            /// names therefore depend on the whole set, so adding or renaming a property can shift
            /// other names and leave earlier JSON unreadable.
            /// </summary>
            void MinimizeJsonString(List<JsonProperty> jsonPropertiesList) {
                var truncatedPropertyNames = new HashSet<string>();

                foreach (var prop in jsonPropertiesList.OrderBy(p => p.PropertyName)) {
                    // Leaves out empty arrays and empty strings on output. Null values are already
                    // dropped by NullValueHandling.Ignore.
                    prop.ShouldSerialize = obj => {
                        var value = prop.ValueProvider.GetValue(obj);
                        var collection = value as ICollection;
                        if (prop.PropertyType.IsArray && (collection != null) && collection.Count == 0) {
                            return false;
                        }
                        var stringValue = value as string;
                        if (stringValue != null && stringValue == "") {
                            return false;
                        }

                        return true;
                    };
                    // The empty defaults pair with ShouldSerialize: an omitted string or array is
                    // set back to "" or a zero-length array on read, instead of being left null.
                    if (prop.PropertyType == typeof(string)) {
                        prop.DefaultValue = "";
                        prop.DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate;
                    } else if (prop.PropertyType.IsArray) {
                        prop.DefaultValue = Array.CreateInstance(prop.PropertyType.GetElementType(), 0);
                        prop.DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate;
                    }
                    prop.PropertyName = GetPropertyShortName(prop.PropertyName, truncatedPropertyNames);
                }
            }
            /// <summary>
            /// Takes one more character per step. The Verify fallback and the full name are reached
            /// only when every prefix, the whole name included, is already taken.
            /// </summary>
            static string GetPropertyShortName(string propertyName, HashSet<string> truncatedNames) {
                var truncatedName = "";
                foreach (var ch in propertyName) {
                    truncatedName += ch;
                    if (!truncatedNames.Contains(truncatedName)) {
                        truncatedNames.Add(truncatedName);
                        return truncatedName;
                    }
                }
                AlpDebug.Verify(false, "Cannot genrate short name for a property " + propertyName);
                return propertyName;
            }

            public static readonly AllFieldsResolver instance = new AllFieldsResolver();
        }


        /// <summary>
        /// Wraps a type's own serialize and deserialize methods. The delegates are looked up on
        /// first use and then kept in the instance.
        /// </summary>
        public class CustomSerializerConverter : JsonConverter {
            JsonCustomDeserializerAttribute.Delegate deserialize;
            JsonCustomSerializerAttribute.Delegate serialize;
            readonly Type type;

            public CustomSerializerConverter(Type type) {
                this.type = type;
            }

            /// <summary>
            /// Per-thread stack of tokens currently inside this converter's custom deserializer,
            /// used to detect re-entry.
            /// </summary>
            readonly ThreadLocal<Stack<JToken>> objectsAlreadyDeserializing = new ThreadLocal<Stack<JToken>>(() => (new Stack<JToken>()));
            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
                serialize = serialize ?? JsonCustomSerializerAttribute.GetMethod(this, type);
                serialize(writer, value, serializer);
            }

            /// <summary>
            /// Re-entry trace: when the custom deserializer calls token.ToObject for the same type,
            /// Newtonsoft comes back here with an equal token. That token is found on the stack,
            /// CanRead is switched off for this thread so the converter is skipped, and ordinary
            /// deserialization runs. The default delegate from
            /// JsonCustomDeserializerAttribute.GetMethod relies on this path. The finally blocks
            /// restore the flag and pop the token even when deserialization throws.
            /// </summary>
            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) {
                var jobj = JToken.ReadFrom(reader);
                if (objectsAlreadyDeserializing.Value.Any(v => JToken.DeepEquals(v, jobj))) { // encountered already deserialized token - use plain deserializer
                    canRead.Value = false;
                    try {
                        return jobj.ToObject(objectType, serializer);
                    } finally {
                        canRead.Value = true;
                    }
                }
                objectsAlreadyDeserializing.Value.Push(jobj);
                try {
                    deserialize = deserialize ?? JsonCustomDeserializerAttribute.GetMethod(type);
                    return deserialize(jobj, serializer);
                } finally {
                    objectsAlreadyDeserializing.Value.Pop();
                }

            }

            readonly ThreadLocal<bool> canRead = new ThreadLocal<bool>(() => true);
            public override bool CanRead {
                get { return canRead.Value; }
            }
            /// <summary>
            /// Turns writing off for this instance on all threads; nothing here turns it back on.
            /// </summary>
            public void Disable() {
                canWrite = false;
            }

            bool canWrite = true;
            public override bool CanWrite {
                get { return canWrite; }
            }



            /// <summary>
            /// Passes returnDefault false, so only types that actually declare one of the marked
            /// methods count.
            /// </summary>
            public override bool CanConvert(Type objectType) {
                return JsonCustomSerializerAttribute.GetMethod(this, objectType, returnDefault: false) != null
                    || JsonCustomDeserializerAttribute.GetMethod(objectType, returnDefault: false) != null;
            }
        }

        /// <summary>
        /// Pairs a settings factory with one shared default settings object and a per-thread
        /// JsonSerializer built from it.
        /// </summary>
        public class SerializationSettings {
            readonly JsonSerializerSettings defaultSettings;
            public readonly Func<JsonSerializerSettings> Create;
            public readonly ThreadLocal<JsonSerializer> defaultSerializer;

            /// <summary>
            /// Create is called once here to build the shared default settings. Callers must not
            /// change the object that GetSettings(null) returns.
            /// </summary>
            public SerializationSettings(Func<JsonSerializerSettings> create) {
                Create = create;
                this.defaultSettings = Create();
                this.defaultSerializer = new ThreadLocal<JsonSerializer>(() => {
                    return (JsonSerializer.Create(this.defaultSettings));
                });
            }

            /// <summary>
            /// With a customizer, a fresh settings object is built and changed, leaving the shared
            /// default untouched.
            /// </summary>
            public JsonSerializerSettings GetSettings([CanBeNull] Action<JsonSerializerSettings> settingsCustomizer) {
                if (settingsCustomizer == null) {
                    return defaultSettings;
                }
                var settings = Create();
                settingsCustomizer(settings);
                return settings;
            }

            /// <summary>
            /// Without a customizer, each thread reuses its own serializer. With one, a new
            /// serializer is built on every call.
            /// </summary>
            public JsonSerializer GetSerializer(Action<JsonSerializerSettings> settingsCustomizer) {
                if (settingsCustomizer == null) {
                    return this.defaultSerializer.Value;
                }
                return JsonSerializer.Create(GetSettings(settingsCustomizer));
            }


        }

        /// <summary>
        /// binderSettings supplies the starting settings, which are then overwritten with the fixed
        /// options below, so those options cannot be changed through it. Calling this again
        /// replaces both settings objects.
        /// </summary>
        public static void SetBinderSettings(Func<JsonSerializerSettings> binderSettings) {
            serializationSettings = new SerializationSettings(() => {
                var settings = binderSettings();
                settings.NullValueHandling = NullValueHandling.Ignore;
                settings.DefaultValueHandling = DefaultValueHandling.Ignore;
                settings.ContractResolver = AllFieldsResolver.instance;
                settings.ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor;
                // Auto writes $type only where the runtime type differs from the declared type.
                settings.TypeNameHandling = TypeNameHandling.Auto; 
                // Replace makes objects and collections read from JSON replace existing ones
                // rather than merge into them, including in DeserializeInto.
                settings.ObjectCreationHandling = ObjectCreationHandling.Replace;
                settings.DateTimeZoneHandling = DateTimeZoneHandling.Utc;
                settings.Formatting = Formatting.None;
                settings.ReferenceLoopHandling = ReferenceLoopHandling.Ignore;
                settings.Converters.Add(EnumConverter.instance);
                settings.Converters.Add(HungarianConverter.instance);
                settings.Converters.Add(DictionaryWithHungarianKeyConverter.instance);

                return settings;
            });
            // Starts from serializationSettings.Create, so deserialization gets the same resolver,
            // converters and options.
            deserializationSettings = new SerializationSettings(() => {
                var settings = serializationSettings.Create();

                settings.NullValueHandling = NullValueHandling.Ignore;
                settings.DefaultValueHandling = DefaultValueHandling.Ignore;
                return settings;
            });
        }

        /// <summary>
        /// Customizer for Deserialize: Populate sets members that are absent from the JSON to their
        /// default values.
        /// </summary>
        public static void CustomDeserializationSettingsForEqualityTestProvider(JsonSerializerSettings s) {
            s.DefaultValueHandling = DefaultValueHandling.Populate;
        }

        /// <summary>
        /// Returns null, not the text "null", for a null object.
        /// </summary>
        public static string Serialize(object obj, Action<JsonSerializerSettings> settingsCustomizer = null) {
            if (obj == null) {
                return null;
            }
            return JsonConvert.SerializeObject(obj, serializationSettings.GetSettings(settingsCustomizer));
        }
        /// <summary>
        /// Type-name binder: rewrites known names before normal binding, then swaps in any type
        /// registered through DeserializeTypeAs. Trace: "SolvoVia.UserData.Gamification.X" becomes
        /// "MobileBackend.UserData.Gamification.X" in assembly MobileBackend.
        /// </summary>
        public class JallatiaSerializationBinder : DefaultSerializationBinder {
            static readonly string oldName = "SolvoVia.UserData.Gamification."; //that's for backward compatibility

            public static readonly JallatiaSerializationBinder instance = new JallatiaSerializationBinder();

            private JallatiaSerializationBinder() {

            }

            public override Type BindToType(string assemblyName, string typeName) {
                if (typeName.Contains(oldName)) {
                    typeName = typeName.Replace(oldName, "MobileBackend.UserData.Gamification.");
                    assemblyName = "MobileBackend";
                }
                // Fix missing nested class names
                if (typeName.StartsWith("SolvoVia.FeedbackApi+"))
                    typeName = typeName.Replace("SolvoVia.FeedbackApi",
                        typeof(CoreFeedbackApi.FirstLetterHint).FullName.Substring("", "+"));

                // Names under SolvoVia.Corpus. are bound in the ServerBackend assembly, whatever
                // assembly the JSON named.
                if (typeName.StartsWith("SolvoVia.Corpus.")) {
                    assemblyName = "ServerBackend";
                }


                // The lock keeps binding consistent while DeserializeTypeAs adds entries on
                // another thread. With no registration, the bound type is kept.
                var type = base.BindToType(assemblyName, typeName);
                lock (typesDeserializedAs){
                    type = typesDeserializedAs.GetOrDefault(type) ?? type;
                }
                return type;
            }
        }

        public static string SerializeSimple(object obj) {
            return Serialize(obj);
        }

        /// <summary>
        /// Reuses the current thread's serializer unless a customizer is given.
        /// </summary>
        public static TValue Deserialize<TValue>(JToken json, Action<JsonSerializerSettings> settingsCustomizer = null) {
            return json.ToObject<TValue>(deserializationSettings.GetSerializer(settingsCustomizer));
        }



        /// <summary>
        /// A null string yields default(TValue) instead of reaching Newtonsoft.
        /// </summary>
        public static TValue Deserialize<TValue>(string json, Action<JsonSerializerSettings> settingsCustomizer = null) {
            if (json == null) {
                return default(TValue);
            }
            return JsonConvert.DeserializeObject<TValue>(json, deserializationSettings.GetSettings(settingsCustomizer));
        }
        public static TValue DeserializeSimple<TValue>(string json) {
            if (json == null) {
                return default(TValue);
            }
            return JsonConvert.DeserializeObject<TValue>(json, deserializationSettings.GetSettings(null));
        }

        /// <summary>
        /// Writes JSON values into an existing object; members missing from json keep their current
        /// values.
        /// </summary>
        public static void DeserializeInto(string json, object target, Action<JsonSerializerSettings> settingsCustomizer = null) {
            JsonConvert.PopulateObject(json, target, deserializationSettings.GetSettings(settingsCustomizer));
        }

        public static object Deserialize(string json, Type objectType, Action<JsonSerializerSettings> settingsCustomizer = null) {
            return JsonConvert.DeserializeObject(json, objectType, deserializationSettings.GetSettings(settingsCustomizer));
        }

        /// <summary>
        /// Include makes values equal to their defaults, such as a field reset to 0 or false, still
        /// appear in a diff and be applied back. Nulls are still dropped by
        /// NullValueHandling.Ignore.
        /// </summary>
        static void DiffSettingsProvider(JsonSerializerSettings settings) {
            settings.DefaultValueHandling = DefaultValueHandling.Include;
        }

        /// <summary>
        /// Serializes whatever Utils.Reflection.Diff returns for the two values, using the diff
        /// default handling.
        /// </summary>
        public static string CreateDiff<TValue>(TValue oldValue, TValue newValue) {
            return
                Serialize(Utils.Reflection.Diff(oldValue, newValue),
                          DiffSettingsProvider);
        }

        /// <summary>
        /// Applies a diff made by CreateDiff onto value in place, with the same default handling.
        /// </summary>
        public static void PopulateFromDiff(object value, string jsonDiff) {
            DeserializeInto(jsonDiff, value, DiffSettingsProvider);
        }

        /// <summary>
        /// Maps a declared type to its substitute and is read by the binder. Every access locks on
        /// the dictionary itself.
        /// </summary>
        private static readonly Dictionary<Type, Type> typesDeserializedAs = new Dictionary<Type, Type>();

        /// <summary>
        /// Dictionary.Add throws ArgumentException if TDeclaredType is already registered. Example:
        /// DeserializeTypeAs&lt;Shape, Circle&gt;() makes a $type naming Shape bind to Circle.
        /// </summary>
        public static void DeserializeTypeAs<TDeclaredType, TDeserializeAs>() where TDeserializeAs : TDeclaredType {
            lock (typesDeserializedAs) {
                typesDeserializedAs.Add(typeof(TDeclaredType), typeof(TDeserializeAs));
            }
        }


    }
}
