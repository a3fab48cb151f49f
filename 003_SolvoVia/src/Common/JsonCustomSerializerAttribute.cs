using System;
using System.Reflection;
using Newtonsoft.Json;
using SolvoVia.Common.Reflection;
using Newtonsoft.Json.Linq;
using JetBrains.Annotations;
using System.Linq.Expressions;

#region Class definitions

namespace SolvoVia.Common
{
	/// <summary>
	/// CustomJson serializer
	/// </summary>
	[AttributeUsage(AttributeTargets.Method)]
	[MeansImplicitUse]
	public sealed class JsonCustomSerializerAttribute : Attribute
	{
		/// <summary>
		///  Serializes value to writer, using serializer.
		/// </summary>
		public delegate void Delegate(JsonWriter writer, object value, JsonSerializer serializer);

		/// <summary>
		///  Finds the single method of objectType marked with JsonCustomSerializerAttribute. Such a method takes a JsonWriter,
		///  the value to serialize and a JsonSerializer.
		/// </summary>
		/// <returns>A delegate calling the marked method. Without such a method, a delegate that disables the converter and
		///  serializes the value the default way, or null when returnDefault is false.</returns>
		/// <param name="converter"></param>
		/// <param name="objectType"></param>
		/// <param name="returnDefault"></param>
		public static Delegate GetMethod(Json.CustomSerializerConverter converter, Type objectType, bool returnDefault = true)
		{
			// More than one marked method on the type makes this lookup fail rather than pick one.
			FastMethodInfo serializingMethod = objectType.GetFastType().GetAllMethods().VerifySingleOrDefault(m => m.GetCustomAttribute<JsonCustomSerializerAttribute>() != null);
			if (serializingMethod == null)
			{
				if (!returnDefault)
					return null;
				return ((writer, value, serializer) =>
				{
					// The converter is switched off first so that FromObject does not route the
					// value back into this same converter and recurse.
					converter.Disable();
					JObject.FromObject(value, serializer).WriteTo(writer);
				});
			}
			// The compiled lambda casts the object argument to objectType and calls the marked
			// static method with writer, value and serializer in that order.
			var writerParm = Expression.Parameter(typeof(JsonWriter), "writer");
			var valueParm = Expression.Parameter(typeof(object), "value");
			var serializerParam = Expression.Parameter(typeof (JsonSerializer), "serializer");
			return (Expression.Lambda<Delegate>(Expression.Call(serializingMethod.AsMethodInfo(), writerParm,
					Expression.Convert(valueParm, objectType), serializerParam), writerParm, valueParm, serializerParam)
					.Compile());
		}
	}

}

#endregion
