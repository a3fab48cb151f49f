/*
 * Compares, hashes and diffs objects field by field through FastType. ReflectionEquals and
 * ReflectionHashCode walk every instance field and hand each value to ValueEquals or
 * ValueHashCode. Those recurse into nested objects whose type has no hash code of its own, use
 * Equals for strings and other values, and compare sequences item by item in order. Diff works
 * over the members of the JSON contract instead, so its keys are JSON names.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using SolvoVia.Common.Reflection;

namespace SolvoVia.Common.Utils
{
    /// <summary>
    /// Field-by-field equality, hashing, copying and diffing over FastType; the work behind ReflectionEquatable.
    /// </summary>
    public static class Reflection
    {
        /// <param name="serializedFieldsOnly">Leaves out fields that JSON does not carry ([JsonIgnore]), for comparing with a deserialized copy.</param>
        /// <param name="logDifferences">Logs the first field that differs.</param>
        public static bool ReflectionEquals(object obj1, object obj2, bool serializedFieldsOnly = false, bool logDifferences = false)
        {
            // The same reference, including two nulls, is equal without looking at any field.
            if (ReferenceEquals(obj1, obj2))
                return true;
            // Different runtime types are never equal, even when one derives from the other, so
            // both objects have the same field list below.
            if (obj1 == null || obj2 == null || obj1.GetType() != obj2.GetType())
                return false;

            foreach (var field in obj1.GetFastType().GetAllInstanceFields())
            {
                if (serializedFieldsOnly && field.GetCustomAttribute<JsonIgnoreAttribute>() != null)
                    continue;
                // The first differing field ends the walk; later fields are neither checked nor
                // logged.
                if (!ValueEquals(field.GetValue(obj1), field.GetValue(obj2)))
                {
                    if (logDifferences)
                        Logger.Debug("{0}.{1} differs", obj1.GetType().Name, field.Name);
                    return false;
                }
            }
            return true;
        }

        public static int ReflectionHashCode(object obj)
        {
            if (obj == null)
                return 0;
            unchecked
            {
                // Starts at 17 and folds each field in as hash*31 + field hash, wrapping on
                // overflow; fields hashing to 1 and 2 give (17*31+1)*31+2 = 16370.
                int hash = 17;
                foreach (var field in obj.GetFastType().GetAllInstanceFields())
                    hash = hash * 31 + ValueHashCode(field.GetValue(obj));
                return hash;
            }
        }

        /// <summary>
        /// The members that JSON carries and that differ between the two values, under their JSON
        /// names with their new values; populating the old value from it gives the new one.
        /// </summary>
        public static Dictionary<string, object> Diff<TValue>(TValue oldValue, TValue newValue)
        {
            // The contract comes from the shared serializer settings, so names, ignored members
            // and readability follow JSON's own rules; the cast expects an object contract.
            var contract = (JsonObjectContract) Json.serializationSettings.GetSerializer(null).ContractResolver.ResolveContract(newValue.GetType());
            var diff = new Dictionary<string, object>();
            foreach (var property in contract.Properties.Where(p => !p.Ignored && p.Readable))
            {
                var value = property.ValueProvider.GetValue(newValue);
                if (!ValueEquals(property.ValueProvider.GetValue(oldValue), value))
                    diff[property.PropertyName] = value;
            }
            return diff;
        }

        public static void SetValue(object obj, string memberName, object value)
        {
            ((FastValueMemberInfo) obj.GetFastType().GetRuntimeMember(memberName)).SetValue(obj, value);
        }

        /// <summary>
        /// True where the type's Equals(object) is written in the project's own assembly.
        /// </summary>
        public static bool IsEqualsInCurrentAssembly(Type type)
        {
            var equals = type.GetMethod("Equals", new[] {typeof(object)});
            return equals != null && equals.DeclaringType?.GetTypeInfo().Assembly == typeof(Reflection).GetTypeInfo().Assembly;
        }

        private static bool ValueEquals(object value1, object value2)
        {
            if (ReferenceEquals(value1, value2))
                return true;
            if (value1 == null || value2 == null)
                return false;
            // A value that is neither string nor sequence, and whose type has no hash code of its
            // own, is compared field by field, recursively.
            if (!(value1 is string) && !(value1 is IEnumerable) && !value1.GetFastType().DefinesHashCode())
                return ReflectionEquals(value1, value2);
            // Strings and non-sequences use Equals, as does a sequence paired with a non-sequence.
            if (value1 is string || !(value1 is IEnumerable) || !(value2 is IEnumerable))
                return value1.Equals(value2);
            var items2 = ((IEnumerable) value2).Cast<object>().ToList();
            var items1 = ((IEnumerable) value1).Cast<object>().ToList();
            // Sequences are equal only with the same count and pairwise equal items in order, so
            // [1,2] and [2,1] differ.
            return items1.Count == items2.Count && items1.Zip(items2, ValueEquals).All(equal => equal);
        }

        private static int ValueHashCode(object value)
        {
            if (value == null)
                return 0;
            if (!(value is string) && !(value is IEnumerable) && !value.GetFastType().DefinesHashCode())
                return ReflectionHashCode(value);
            if (value is string || !(value is IEnumerable))
                return value.GetHashCode();
            unchecked
            {
                // Starts at 19 and folds the items in order, matching the order-sensitive equality
                // above.
                return ((IEnumerable) value).Cast<object>().Aggregate(19, (hash, item) => hash * 31 + ValueHashCode(item));
            }
        }
    }
}
