/*
 * Converts enums for Json.NET: values are written as their names and read back from numbers or
 * strings. Reading rejects anything that is not a declared member or, for flags enums, a
 * combination of declared flags. ParseEnum applies the same checks outside the serializer.
 */
using System;
using System.Reflection;
using Newtonsoft.Json;
using SolvoVia.Common.Reflection;

namespace SolvoVia.Common
{
    public class EnumConverter : JsonConverter
    {
        private EnumConverter() { }

        /// <summary>
        /// Holds no state, so one shared instance serves every serializer.
        /// </summary>
        public static readonly EnumConverter instance = new EnumConverter();

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue(value.ToString());
        }

        /// <summary>
        /// Enum.ToString falls back to the bare number when no name or flag combination matches, so
        /// a parseable result means undefined. With A=1 and B=2, the value 3 prints "3", unless the
        /// enum has [Flags], where it prints "A, B".
        /// </summary>
        static bool IsFlagDefined(Enum e)
        {
            decimal d;
            return !decimal.TryParse(e.ToString(), out d);
        }

        public static TEnum ParseEnum<TEnum>(object value)
        {
            var type = typeof(TEnum);
            // Json.NET reads integer tokens as long, so that is the only numeric type accepted.
            if (value is long)
            {
                var asEnum = (TEnum)Enum.ToObject(type, value);
                if (!IsFlagDefined((Enum)(object)asEnum))
                {
                    throw new ArgumentOutOfRangeException($"The number {value} is not a valid enum value of type {type.GetFriendlyName()}");
                }
                return asEnum;
            }

            if (value is string)
            {
                // Enum.Parse throws for an unknown name but accepts numeric strings such as "5",
                // which the check below rejects if undefined.
                var result = (TEnum)Enum.Parse(type, (string)value);
                if (!IsFlagDefined((Enum)(object)result))
                {
                    throw new ArgumentOutOfRangeException("Could not convert the string " + value + " into an enum value of type " + type.GetFriendlyName());
                }
                return result;
            }
            // Any other value type reports a verification failure and returns the default value,
            // unless that failure throws.
            AlpDebug.Verify(false, $"Unexpected json value type {value.GetType().GetFriendlyName()} for {value} when converting enum type {type.GetFriendlyName()}");
            return default(TEnum);
        }

        public override object ReadJson(JsonReader reader, Type enumType_, object existingValue, JsonSerializer serializer)
        {
            // A Nullable enum target is unwrapped to its enum type, and a JSON null then comes
            // back as null below.
            if (enumType_.ImplementsGeneric(typeof(Nullable<>)))
            {
                enumType_ = enumType_.GenericTypeArguments[0];
            }
            var type = enumType_.GetFastType();
            if (reader.Value is long)
            {
                var asEnum = (Enum)Enum.ToObject(type, reader.Value);
                if (!IsFlagDefined(asEnum))
                {
                    throw new ArgumentOutOfRangeException($"The number {reader.Value} is not a valid enum value of type {type.GetFriendlyName()}");
                }
                return asEnum;
            }

            if (reader.Value is string)
            {
                var result = (Enum)Enum.Parse(type, (string)reader.Value);
                if (!IsFlagDefined(result))
                {
                    throw new ArgumentOutOfRangeException("Could not convert the string " + reader.Value + " into an enum value of type " + type.GetFriendlyName());
                }
                return result;
            }
            if (reader.Value == null)
            {
                return null;
            }
            AlpDebug.Verify(false, $"Unexpected json value type {reader.Value.GetFastType().GetFriendlyName()} for {reader.Value} when converting enum type {type.GetFriendlyName()}");
            return null;
        }

        public override bool CanConvert(Type objectType)
        {
            return objectType.GetTypeInfo().IsEnum;
        }
    }
}
