/*
 * Provides Json.NET converters and base classes for single-field wrapper types built on
 * HungarianBase. A wrapper is written as its underlying value or string, and read back by calling
 * a one-argument constructor found by reflection and cached per wrapper type.
 * DictionaryWithHungarianKeyConverter handles dictionaries keyed by StringHungarianBase types. It
 * serializes through a temporary dictionary keyed by each key's underlying value, and it reuses
 * HungarianConverter's constructor lookup when reading. LongHungarianBase and StringHungarianBase
 * supply arithmetic, ordering, equality and text search over the wrapped value.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using SolvoVia.Common.Reflection;
using Newtonsoft.Json;

namespace SolvoVia.Common {
  public class DictionaryWithHungarianKeyConverter : JsonConverter {
    public static readonly DictionaryWithHungarianKeyConverter instance = new DictionaryWithHungarianKeyConverter();

    private DictionaryWithHungarianKeyConverter() { }

    /// <summary>
    /// Matches a type that implements IDictionary&lt;,&gt;, has exactly two generic arguments, and
    /// whose first argument is reported as a StringHungarianBase&lt;&gt;.
    /// </summary>
    private bool IsDictionaryWithHungarianKey(Type objectType) => objectType.GetTypeInfo().ImplementedInterfacesOfType(typeof(IDictionary<,>)).Any() &&
      objectType.GetTypeInfo().GenericTypeArguments.Length == 2 &&
      objectType.GetTypeInfo().GenericTypeArguments[0].GetTypeInfo().ImplementedInterfacesOfType(typeof(StringHungarianBase<>)).Any();

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
      // Builds a Dictionary<string, TValue> so the serializer writes plain string keys.
      // Dictionary.Add throws if two wrapper keys hold the same underlying value.
      var dictionary = (IDictionary) Activator.CreateInstance(typeof(Dictionary<,>).MakeGenericType(typeof(string), value.GetFastType().GenericTypeArguments[1]));
      foreach(DictionaryEntry entry in (IDictionary) value) {
        // The key's underlying value is read from its single instance field named "value" through
        // reflection.
        var keyValue = entry.Key.GetFastType().GetAllInstanceFields().VerifySingle(f => f.Name == "value").GetValue(entry.Key);
        dictionary.Add(keyValue, entry.Value);
      }
      serializer.Serialize(writer, dictionary);
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) {
      var keyType = objectType.GenericTypeArguments[0];
      var underlyingKeyType = keyType.GetTypeInfo().ImplementedInterfacesOfType(typeof(HungarianBase<,>)).Single().GenericTypeArguments[1];
      // Populates a temporary dictionary keyed by the underlying type, then rebuilds each key as a
      // wrapper. objectType must therefore have a parameterless constructor for Activator.
      var dictionary = (IDictionary) Activator.CreateInstance(typeof(Dictionary<,>).MakeGenericType(underlyingKeyType, objectType.GenericTypeArguments[1]));
      serializer.Populate(reader, dictionary);
      
      var result = (IDictionary) Activator.CreateInstance(objectType);
      var hungarianConstructor = HungarianConverter.instance.GetHungarianConstructor(keyType, underlyingKeyType);
      foreach(DictionaryEntry entry in dictionary) {
        var key = hungarianConstructor.Invoke(new[] {entry.Key});
        result.Add(key, entry.Value);
      }
      return result;
    }

    public override bool CanConvert(Type objectType) => IsDictionaryWithHungarianKey(objectType);
  }

  public class HungarianConverter : JsonConverter {
    public static readonly HungarianConverter instance = new HungarianConverter();
    private static readonly ConcurrentDictionary<Type, ConstructorInfo> constructors = new ConcurrentDictionary<Type, ConstructorInfo>();
    private static readonly WriteOnceReadManyDictionary<Type, bool> canConvertCache = new WriteOnceReadManyDictionary<Type, bool>();

    private HungarianConverter() { }

    public ConstructorInfo GetHungarianConstructor(Type hungarianType, Type actualUnderlyingType) {
      // Cached by wrapper type only, so whichever actualUnderlyingType is passed first decides the
      // constructor used for all later calls with that wrapper.
      return constructors.GetOrAdd(hungarianType, ignored => {
        // Prefers a constructor whose single parameter exactly matches the JSON value type, then
        // falls back to any one-argument constructor. Example: a JSON integer gives long, so a
        // wrapper with only an int constructor gets that one and the value is converted later with
        // Convert.ChangeType.
        var hungarianConstructors = hungarianType.GetTypeInfo().DeclaredConstructors.Where(c => c.GetParameters().Length == 1 && c.GetParameters().First().ParameterType == actualUnderlyingType).ToList();
        if(!hungarianConstructors.Any())
          hungarianConstructors = hungarianType.GetTypeInfo().DeclaredConstructors.Where(c => c.GetParameters().Length == 1).ToList();
        // When no one-argument constructor exists, the failed verification makes the factory
        // return null, and that null is cached for the type.
        if(!AlpDebug.Verify(hungarianConstructors.Any(), $"The type {hungarianType} has no usable constructors"))
          return null;
        return hungarianConstructors.First();
      });
    }

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
      // AtomicLong is written as a raw number; every other wrapper is written as its ToString
      // text.
      if(value.GetType() == typeof(AtomicLong)) {
        writer.WriteValue(((AtomicLong) value).value);
        return;
      }
      var result = value.ToString();
      writer.WriteValue(result);
    }

    private static bool IsValueType(Type t) => t.GetFastType().IsValueType;
    
    private static object GetDefaultValue(Type t) => IsValueType(t) ? Activator.CreateInstance(t) : null;
    
    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) {
      if(objectType == typeof(AtomicLong))
        return new AtomicLong(long.Parse(reader.Value.ToString()));
      var underlyingConstructor = this.GetHungarianConstructor(objectType, reader.ValueType);
      var underlyingConstructorParameter = underlyingConstructor.GetParameters()[0].ParameterType;
      // Enum-backed wrappers accept either form: an integer token goes through Enum.ToObject and
      // any other token is parsed by name.
      if(underlyingConstructorParameter.GetTypeInfo().IsEnum) {
        if(reader.ValueType == typeof(long))
          return underlyingConstructor.Invoke(new[] {Enum.ToObject(underlyingConstructorParameter, reader.Value)});
        return underlyingConstructor.Invoke(new[] {Enum.Parse(underlyingConstructorParameter, reader.Value.ToString())});
      }
      // Handles the object form {"value": n}. Example: {"value": 5} calls the constructor with 5
      // converted to its parameter type, and {} yields the default of the field type, such as 0.
      if(objectType.ImplementsGeneric(typeof(HungarianBase<,>)) && reader.TokenType == JsonToken.StartObject && reader.Value == null) {
        var valueType = objectType.GetFastType().GetAllInstanceFields().VerifySingle(a => a.Name == "value").FieldType;
        if(IsValueType(valueType)) {
          AlpDebug.Verify(reader.Read());
          object value = null;
          if(reader.TokenType == JsonToken.PropertyName && reader.Value.ToString() == "value" && reader.Read() && reader.TokenType == JsonToken.Integer)
            value = underlyingConstructor.Invoke(new[] {Convert.ChangeType(reader.Value, underlyingConstructorParameter)});
          // Advances to the closing brace so the reader is left positioned at the end of this
          // object, as Json.NET expects.
          while(reader.TokenType != JsonToken.EndObject)
            reader.Read();
          if(value == null)
            value = underlyingConstructor.Invoke(new[] {Convert.ChangeType(GetDefaultValue(valueType), underlyingConstructorParameter)});
          return value;
        }
      }
      return underlyingConstructor.Invoke(new[] {Convert.ChangeType(reader.Value, underlyingConstructorParameter)});
    }

    /// <summary>
    /// The result is cached per type. A type qualifies only if it has exactly one instance field
    /// and is a HungarianBase&lt;,&gt;, a TransparentNullable&lt;&gt; or an AtomicLong.
    /// </summary>
    public override bool CanConvert(Type objectType) => canConvertCache.GetOrAdd(objectType,
      () => objectType.GetFastType().GetAllInstanceFields().Count() == 1 && (
        objectType.GetTypeInfo().ImplementedInterfacesOfType(typeof(HungarianBase<,>)).Any() ||
          objectType.GetTypeInfo().ImplementedInterfacesOfType(typeof(TransparentNullable<>)).Any() ||
          objectType == typeof(AtomicLong)));
  }

  [SuppressMessage("ReSharper", "StaticMemberInGenericType")]
  public abstract class LongHungarianBase<TChild> : HungarianBase<TChild, long>, IComparable<LongHungarianBase<TChild>>
  where TChild : LongHungarianBase<TChild> {
    /// <summary>
    /// One factory per closed generic type, set by the first instance constructed. The operators
    /// below call it, so they depend on an instance of TChild having been created first.
    /// </summary>
    public static Func<long, TChild> constructor;

    /// <summary>
    /// The ?? keeps the first factory stored; later constructor arguments never replace it.
    /// </summary>
    protected LongHungarianBase(long value_, Func<long, TChild> constructor_) : base(value_) => constructor = constructor ?? constructor_;

    public int CompareTo(LongHungarianBase<TChild> other) => this.value.CompareTo(other.value);

    public static TChild operator *(LongHungarianBase<TChild> first, int multiple) => constructor(first.value * multiple);
    
    public static TChild operator +(LongHungarianBase<TChild> first, LongHungarianBase<TChild> second) => constructor(first.value + second.value);
    public static TChild operator -(LongHungarianBase<TChild> first, LongHungarianBase<TChild> second) => constructor(first.value - second.value);

    public static bool operator >(LongHungarianBase<TChild> first, LongHungarianBase<TChild> second) => first.CompareTo(second) > 0;
    public static bool operator <(LongHungarianBase<TChild> first, LongHungarianBase<TChild> second) => first.CompareTo(second) < 0;

    /// <summary>
    /// The &gt;= and &lt;= operators are defined as negations of &lt; and &gt;, so they agree with
    /// CompareTo.
    /// </summary>
    public static bool operator >=(LongHungarianBase<TChild> first, LongHungarianBase<TChild> second) => !(first < second);
    public static bool operator <=(LongHungarianBase<TChild> first, LongHungarianBase<TChild> second) => !(first > second);
  }

  [SuppressMessage("ReSharper", "StaticMemberInGenericType")]
  public abstract class StringHungarianBase<TChild> : HungarianBase<TChild, string>, TextDb.IIndexable, IComparable<StringHungarianBase<TChild>>, IEquatable<TChild>
  where TChild : HungarianBase<TChild, string> {
    [DebuggerHidden]
    protected StringHungarianBase() : base(null) { }
    [DebuggerHidden]
    protected StringHungarianBase(string value_) : base(value_) { }

    [DebuggerHidden]
    public int CompareTo(StringHungarianBase<TChild> other) => string.Compare(this.value, other.value, StringComparison.OrdinalIgnoreCase);

    public bool Contains(string value_) => this.Contains(value_, StringComparison.OrdinalIgnoreCase);

    [DebuggerHidden]
    public bool Contains(string value_, StringComparison stringComparison) => this.value.IndexOf(value_, stringComparison) >= 0;

    /// <summary>
    /// Supplies TextDb.IIndexable with the wrapped string as the only indexed term.
    /// </summary>
    public virtual string[] ToIndexedString() => new[] {this.value};

    public bool Equals(TChild other) {
      if(ReferenceEquals(other, null))
        return false;
      if(ReferenceEquals(this, other))
        return true;
      return this.value.Equals(other.value);
    }

    public bool IsNullOrEmpty() => this.value.IsNullOrEmpty();
  }
}
