/*
 * Copies objects through FastType reflection. Clone recurses into fields and stops at nulls,
 * immutable types and arrays, which are returned as is, and it uses a copy constructor when the
 * type reports one. ShallowCopyInto copies field values without recursion, CloneAs moves
 * deep-cloned fields into another type matched by name, and CloningVat<TValue> keeps one source to
 * clone on demand.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using SolvoVia.Common.Reflection;
using JetBrains.Annotations;

namespace SolvoVia.Common {
   [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
   public class IgnoreOnCopyAttribute : Attribute {
      public IgnoreOnCopyAttribute() {
      }
   }

   public static class CloningVat {
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      public static TValue Clone<TValue>(TValue source) {
         return (TValue)CloneImpl(source, null);
      }

      static object CloneImpl(object source, FastType type) {
         if (source == null)
            return source;

         type = type ?? source.GetFastType();

         if (type.IsImmutable)
            return source;

         // Arrays are returned by reference, so a clone shares its array fields with the source.
         if (type.IsArray) {
            return source;
         }

         var constructor = type.CopyConstructor;
         if (constructor != null)
            return constructor.Invoke(source);

         // Without a copy constructor, an instance is created and each instance field is cloned in
         // turn, with the field's declared type passed to GetFastType.
         var target = type.CreateInstance();
         var fields = type.GetAllInstanceFields();
         foreach (var fieldInfo in fields) {
            var value = fieldInfo.GetValue(source);
            var ftype = value.GetFastType(fieldInfo.FieldType);
            var copy = CloneImpl(value, ftype);
            fieldInfo.SetValue(target, copy);
         }
         return target;
      }

      public static void ShallowCopyInto<TValue>([NotNull] this TValue source, [NotNull] TValue target, Func<FastFieldInfo, bool> skipFields = null) where TValue : class {
         // Fields come from the source's runtime type; the predicate can exclude any of them, and
         // the values are copied as references.
         var fields = source.GetFastType().GetAllInstanceFields();
         foreach (var fieldInfo in fields) {
            if (skipFields != null && skipFields(fieldInfo)) continue;
            var value = fieldInfo.GetValue(source);
            fieldInfo.SetValue(target, value);
         }
      }

      public static object CloneAs(this object source, Type targetType, bool ignoreMissingFields = false) {
         var type = targetType.GetFastType();
         var target = type.CreateInstance();

         var targetAllFields = type.GetAllInstanceFields();
         var fields = source.GetFastType().GetAllInstanceFields();
         for (int i = 0; i < fields.Length; i++) {
            var fieldInfo = fields[i];
            // If the target has no field with a given name, true skips that field, and false falls
            // back to the source's own field descriptor.
            if (ignoreMissingFields) {
               if (targetAllFields.None(f => f.Name == fieldInfo.Name))
                  continue;
            }

            var value = Clone(fieldInfo.GetValue(source));
            var targetField = targetAllFields.FirstOrDefault(f => f.Name == fieldInfo.Name) ?? fieldInfo;
            targetField.SetValue(target, value);
         }

         // Methods marked OnDeserialized run on the result with a default StreamingContext, so
         // hooks that rebuild state after deserialization also run after a cross-type clone.
         foreach (var m in type.GetAllMethods().Where(m => m.GetCustomAttribute<OnDeserializedAttribute>() != null)) {
            m.Invoke(target, new StreamingContext());
         }

         return target;
      }

      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      public static TResult CloneAs<TResult>(this object source, bool ignoreMissingFields = false) where TResult : class {
         return (TResult)CloneAs(source, typeof(TResult), ignoreMissingFields);
      }
   }

   public class CloningVat<TValue> where TValue : class {
      readonly TValue source;

      public CloningVat(TValue source_) {
         this.source = source_;
      }

      public TValue Clone() {
         return CloningVat.Clone(source);
      }
   }
}
