/*
 * Checks a class's Equals, GetHashCode and JSON round-trip by building randomly filled instances
 * through reflection. ValidateEquals makes one random object with GenerateRandomObject, copies it
 * by serializing and deserializing, and checks that the two are equal. It then changes each field
 * in turn to a different random value and expects inequality, then copies the value across so the
 * pair is equal again before the next field. GenerateRandomObject recurses through constructor
 * parameters, collection elements and instance fields, and hands leaf values to
 * GenerateRandomPrimitive. ValidateSerialization round-trips one instance per type, and calls to
 * it are kept only when DEBUG is defined.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Reflection;
using SolvoVia.Common.Utils;
using System.Dynamic;
using SolvoVia.Common.Reflection;
namespace SolvoVia.Common
{
    /// <summary>
    /// Helper class for testing Equals() function of inheriting classes. 
    /// </summary>
    public class EqualityTest
    {
        /// <summary>
        /// Holds the types ValidateSerialization has already seen. Only the key matters, and TryAdd
        /// lets exactly one caller per type through, even across threads.
        /// </summary>
        private static readonly ConcurrentDictionary<Type, object> serializationValidatedInstances =
            new ConcurrentDictionary<Type, object>();

        /// <summary>
        /// Used for serializing and deserializing in ValidateSerialization, so members whose value
        /// equals their default are left out.
        /// </summary>
        private static readonly Action<JsonSerializerSettings> customSerializationSettingsProvider =
            (s) =>
            {
                s.DefaultValueHandling = DefaultValueHandling.Ignore;
            };

        /// <summary>
        /// Flipped on every bool request, so successive random bools alternate. The retry loop in
        /// ValidateEquals therefore needs at most two tries for a bool field.
        /// </summary>
        private static bool lastBool;

        /// <summary>
        /// Marks a method that GenerateRandomObject calls instead of building the type by
        /// reflection.
        /// </summary>
        [AttributeUsage(AttributeTargets.Method)]
        public sealed class RandomProviderMethod : Attribute
        {
        }

        /// <summary>
        /// Tries these cases in order: a marked provider method, object as a string, DateTime,
        /// enums, primitives and strings, arrays, collections, and finally any other type, whose
        /// instance fields are filled recursively.
        /// </summary>
        internal static object GenerateRandomObject(FastType objectType)
        {
            // Check custom value generators
            List<FastMethodInfo> methods = objectType.GetRuntimeMethods().Where(m => m.GetCustomAttribute<RandomProviderMethod>() != null).ToList();
            if (methods.Any())
            {
                // Only the first marked method is used. It is invoked with a null target and no
                // arguments, so it must be static and parameterless.
                return methods[0].Invoke(null, new object[0]);
            }

            // Check primitive values
            if (objectType == typeof(object))
            {
                // Special handling for serializing "dynamic" typed parameters
                return GenerateRandomPrimitive(typeof(string));
            }

            if (objectType == typeof(System.DateTime))
            {
                return new System.DateTime(Platform.random.Next(System.DateTime.MinValue.Ticks, System.DateTime.MaxValue.Ticks));
            }

            if (objectType.GetTypeInfo().IsEnum || objectType.GetTypeInfo().IsPrimitive || objectType == typeof(string))
            {
                return GenerateRandomPrimitive((Type)objectType);
            }

            // Element type taken from the first IEnumerable<T> the type implements. For a
            // dictionary this is KeyValuePair<K,V>. It stays null for non-collections.
            Type typeArgument = objectType.GetTypeInfo()
                .ImplementedInterfacesOfType(typeof(System.Collections.Generic.IEnumerable<>))
                .Select(i => i.GenericTypeArguments.First())
                .FirstOrDefault();

            var objectTypeTypeInfo = objectType.GetTypeInfo();
            // Prefers a parameterless instance constructor. Next comes any constructor with no
            // parameter of the type itself, which keeps the recursion from looping. For
            // collections the last resort is a List<T> constructor.
            System.Reflection.ConstructorInfo constructor =
                objectTypeTypeInfo.DeclaredConstructors.FirstOrDefault(c => !c.GetParameters().Any() && !c.IsStatic)
                ?? objectTypeTypeInfo.DeclaredConstructors.FirstOrDefault(c => c.GetParameters().All(p => objectType != p.ParameterType))
                ?? (typeArgument == null
                    ? null
                    : typeof(List<>).GetTypeInfo().MakeGenericType(typeArgument).GetTypeInfo().DeclaredConstructors
                        .FirstOrDefault(c => c.GetParameters().All(p => objectType != p.ParameterType)));
            if (objectType.GetTypeInfo().IsArray)
            {
                // Arrays get a random length starting at 3, and every slot is filled.
                int len = Platform.random.Next(3, 7);
                // dynamic lets the indexer below work for any element type.
                dynamic arrayObj = constructor.Invoke(new object[] { len });
                for (int i = 0; i < len; i++)
                {
                    arrayObj[i] = GenerateRandomObject(typeArgument.GetFastType());
                }
                return arrayObj;
            }

            // ReadOnlyCollection is built in two steps: first a List<T> is filled, then the list
            // is wrapped.
            bool isreadOnlyCollection = objectType.AsType().ImplementsGeneric(typeof(System.Collections.ObjectModel.ReadOnlyCollection<>));
            if (isreadOnlyCollection)
            {
                constructor = typeof(List<>).GetTypeInfo().MakeGenericType(typeArgument).GetTypeInfo().DeclaredConstructors
                    .FirstOrDefault(c => c.GetParameters().All(p => objectType != p.ParameterType));
            }

            // Every constructor argument is itself a random object, generated recursively.
            var constructorParamets = constructor.GetParameters().Select(p => GenerateRandomObject(p.ParameterType.GetFastType())).ToArray();
            object instance = constructor.Invoke(constructorParamets);
            // Dictionary entries arrive as KeyValuePair values, so they are added by Key and Value
            // instead of as single items.
            bool isDictionary = typeArgument != null && objectType.GetTypeInfo().ImplementedInterfacesOfType(typeof(System.Collections.Generic.IDictionary<,>)).Any();
            if (typeArgument != null)
            {
                dynamic dynInstance = instance;
                // The bound is always at least 1, so the first pass runs and the collection gets
                // an entry.
                for (int i = 0; i < 1 + Platform.random.Next(10); i++)  // make sure size is at least 1
                {
                    dynamic entry = GenerateRandomObject(typeArgument.GetFastType());
                    if (isDictionary)
                    {
                        // A duplicate key is dropped rather than added, so a dictionary can end up
                        // with fewer entries than passes, but never fewer than one.
                        if (!dynInstance.ContainsKey(entry.Key))
                        {
                            dynInstance.Add(entry.Key, entry.Value);
                        }
                    }
                    else
                    {
                        dynInstance.Add(entry);
                    }
                }

                if (isreadOnlyCollection)
                {
                    // Wraps the filled list using the type's one declared constructor.
                    return objectType.GetTypeInfo().DeclaredConstructors.VerifySingle(null).Invoke(new object[] { dynInstance });
                }
                return instance;
            }

            // Every instance field is overwritten, including fields the constructor set. A field
            // is skipped only when its field type carries SkipValidateEqualsAttribute.
            foreach (var field in objectType.GetAllInstanceFields())
            {
                if (!field.FieldType.GetTypeInfo().CustomAttributes.Any(n => n.AttributeType == typeof(SkipValidateEqualsAttribute)))
                {
                    object v = GenerateRandomObject(field.FieldType);
                    field.SetValue(instance, v);
                }
            }

            return instance;
        }

        public static T GenerateRandomPrimitive<T>()
        {
            return (T)GenerateRandomPrimitive(typeof(T));
        }

        /// <summary>
        /// Supports enums, string, bool, int, uint, long, double, float and char. Any other type
        /// stops here with an exception.
        /// </summary>
        private static object GenerateRandomPrimitive(Type primitiveType)
        {
            if (primitiveType.GetTypeInfo().IsEnum)
            {
                var values = Enum.GetValues(primitiveType);
                return values.GetValue(Platform.random.Next(values.Length));
            }
            if (primitiveType == typeof(string))
            {
                // A string is the hex text of 16 random bytes, so two generated strings almost
                // never match.
                byte[] bytes = new byte[16];
                Platform.random.NextBytes(bytes);
                return bytes.ToHexadecimalString(false);
            }
            else if (primitiveType == typeof(bool))
            {
                lastBool = !lastBool;
                return lastBool;
            }
            else if (primitiveType == typeof(int))
            {
                return Platform.random.Next();
            }
            else if (primitiveType == typeof(uint))
            {
                return (uint)Platform.random.Next();
            }
            else if (primitiveType == typeof(long))
            {
                // A long is the product of two Next() draws, which reaches values far beyond the
                // int range.
                return ((long)Platform.random.Next()) * ((long)Platform.random.Next());
            }
            else if (primitiveType == typeof(double))
            {
                return Platform.random.NextDouble();
            }
            else if (primitiveType == typeof(float))
            {
                return (float)Platform.random.NextDouble();
            }
            else if (primitiveType == typeof(char))
            {
                // The cast keeps only the low 16 bits of the random int.
                return (char)Platform.random.Next();
            }
            else
            {
                AlpDebug.Break(true);
                throw new InvalidOperationException("Primitive type " + primitiveType + " not yet supported for random value generation");
            }
        }

        /// <summary>
        /// Checks equality in both directions and that the hash codes match. It also checks that
        /// the reflection-based Equals and hash code give the same results.
        /// </summary>
        private static void AssertAreEqual(object obj1, object obj2, string message)
        {
            AlpDebug.Verify(obj1.Equals(obj2), message + " for class " + obj1.GetType().FullName);
            AlpDebug.Verify(obj2.Equals(obj1), message + " for class " + obj1.GetType().FullName);
            AlpDebug.Verify(obj1.GetHashCode() == obj2.GetHashCode(), "Hashcode function is invalid for class " + obj1.GetType().FullName);
            AlpDebug.Verify(Utils.Reflection.ReflectionEquals(obj1, obj2, false, false), "Reflection Equals() didn't work out for class " + obj1.GetType().FullName);
            AlpDebug.Verify(Utils.Reflection.ReflectionHashCode(obj1) == Utils.Reflection.ReflectionHashCode(obj2), "Reflection HashCode() didn't work out for class " + obj1.GetType().FullName);
        }

        /// <summary>
        /// Only Equals is checked in both directions. Hash codes are not compared, because unequal
        /// objects may share a hash.
        /// </summary>
        private static void AssertNotEqual(object obj1, object obj2, string message)
        {
            AlpDebug.Verify(!obj1.Equals(obj2), message + " for class " + obj1.GetType().FullName);
            AlpDebug.Verify(!obj2.Equals(obj1), "Class " + obj1.GetType().FullName);
        }

        [Conditional("DEBUG")]
        public static void ValidateSerialization(object instance)
        {
            // The type is recorded before the skip checks, so a type that is skipped once is never
            // checked again.
            if (serializationValidatedInstances.TryAdd(instance.GetType(), new object()))
            {
                if (Platform.isMobile)
                {
                    // Skip this validation on mobile platforms
                    return;
                }
                if (instance is ExpandoObject)
                {
                    // This class is not serializable
                    return;
                }
                if (instance is IDictionary)
                {
                    return;
                }

                if (ShouldSkipValidation((Type)instance.GetFastType()))
                {
                    return;
                }

                // Serialize and deserialize use the same settings, so the round-trip copy can be
                // compared field by field against the original.
                object deserializedObject = Json.Deserialize(
                        Json.Serialize(instance, customSerializationSettingsProvider),
                        instance.GetType(),
                        customSerializationSettingsProvider
                    );
                AlpDebug.Verify(Utils.Reflection.ReflectionEquals(instance, deserializedObject, true, false), "Object serialization is not correct");
            }
        }

        private static bool ShouldSkipValidation(Type type)
        {
            return type.GetBaseTypes(true).Any(t => t.GetCustomAttribute<SkipValidateEqualsAttribute>() != null);
        }

        public static void ValidateEquals(Type objectType_)
        {
            var objectType = objectType_.GetFastType();
            // A type is skipped when it or any of its base types carries
            // SkipValidateEqualsAttribute.
            if (ShouldSkipValidation((Type)objectType))
            {
                return;
            }

            // Abstract types cannot be built, and anonymous types are left out.
            if (objectType.GetTypeInfo().IsAbstract || objectType.IsAnonymous())
            {
                return;
            }

            var obj1 = GenerateRandomObject(objectType);
            // The copy comes from a JSON round trip, so it is a separate object with the same
            // field values.
            var obj1Copy = Json.Deserialize(Json.Serialize(obj1, customSerializationSettingsProvider), (Type)objectType);
            AlpDebug.Verify(obj1 != obj1Copy); // two properly initialized instances must never had same reference
            AssertAreEqual(obj1, obj1, "Object should be equal to itself"); // reflexive
            AssertAreEqual(obj1, obj1Copy, "Object should be equal to its deserialized copy");

            foreach (var field in objectType.GetAllInstanceFields())
            {
                // A field is left out when its type is marked or when the field itself carries the
                // attribute.
                if (ShouldSkipValidation((Type)field.FieldType) || field.GetCustomAttribute<SkipValidateEqualsAttribute>() != null)
                {
                    continue;
                }

                object originalFieldValue = field.GetValue(obj1), newFieldValue;
                // Keeps drawing until the new value differs from the original, because an equal
                // value would not show whether Equals compares the field. newFieldValue must not
                // be null.
                do
                {
                    newFieldValue = GenerateRandomObject(field.FieldType);
                }
                while (newFieldValue.Equals(originalFieldValue)); // generate a random instance which is not equal to original value (rarely > 2 iterations)
                field.SetValue(obj1, newFieldValue);

                // The message names the field whose change Equals failed to notice.
                AssertNotEqual(
                         obj1,
                         obj1Copy,
                         $"Field {field} is not compared in Equals(). [originalValue: {originalFieldValue}, modifiedValue: {newFieldValue}]"
                     );
                // Without this step, the changes would pile up, and a later field's check could
                // pass only because an earlier field still differed.
                field.SetValue(obj1Copy, newFieldValue); // make the copy equal again before checking the next field
                // assert again to see if obj1 still equals to copy
                AlpDebug.Verify(obj1.Equals(obj1Copy));
            }
        }
    }
}
