/*
 * Wraps a FieldInfo and reads or writes it through an IValueProvider obtained from Platform. It
 * also records whether the field is readonly and whether it carries Transient.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;
using Newtonsoft.Json.Serialization;

namespace SolvoVia.Common.Reflection
{
    public class FastFieldInfo : FastValueMemberInfo
    {
        private readonly FieldInfo impl;
        private readonly IValueProvider valueProvider;
        /// <summary>
        /// Mirrors FieldInfo.IsInitOnly, which is true for readonly fields.
        /// </summary>
        public readonly bool IsInitOnly;
        public readonly bool IsTransient;

        public FastType FieldType => MemberType;

        public FastFieldInfo(FieldInfo fieldInfo) : base(fieldInfo)
        {
            impl = fieldInfo;
            valueProvider = Platform.GetReflectionValueProvider(impl);
            IsTransient = impl.GetCustomAttribute<Transient>() != null;
            IsInitOnly = impl.IsInitOnly;
        }

        public override void SetValue(object obj, object fieldValue)
        {
            if (FieldType.IsValueType && fieldValue == null)
            {
                //Из-за того что JSON.Net не почти никак не обрабатывает null value-types а просто присваивает null-value полю приводит к ошибкам, заменим null на Activator.Instance
                fieldValue = Activator.CreateInstance(FieldType);
            }
            valueProvider.SetValue(obj, fieldValue);
        }

        public override object GetValue(object obj)
        {
            // A null target yields null without calling the provider.
            if (obj == null) return null;
            return valueProvider.GetValue(obj);
        }

        /// <summary>
        /// Lets a FastFieldInfo be passed wherever a FieldInfo is expected by handing back the
        /// wrapped instance.
        /// </summary>
        public static implicit operator FieldInfo(FastFieldInfo ffi)
        {
            return ffi.impl;
        }
    }
}
