/*
 * Holds the part shared by the reflection wrappers. It accepts fields, methods, constructors and
 * properties, works out whether the member is static, and lazily caches the declaring type, custom
 * attributes and value type. Equality and hashing go by the wrapped MemberInfo, so two separately
 * built wrappers of the same class for one member compare equal.
 */
using System;
using System.Linq;
using System.Reflection;
using JetBrains.Annotations;

namespace SolvoVia.Common.Reflection
{
    [SkipValidateEquals]
    public abstract class FastMemberInfo
    {
        private readonly MemberInfo impl;
        public readonly bool IsStatic;
        public readonly bool IsInstance;

        public MemberInfo AsMemberInfo()
        {
            return impl;
        }

        protected FastMemberInfo([NotNull] MemberInfo memberInfo)
        {
            impl = memberInfo;
            if (memberInfo is FieldInfo)
            {
                IsStatic = ((FieldInfo)memberInfo).IsStatic;
            }
            else if (memberInfo is MethodBase)
            {
                IsStatic = ((MethodBase)memberInfo).IsStatic;
            }
            else if (memberInfo is PropertyInfo)
            {
                var pi = (PropertyInfo)memberInfo;
                // A property has no IsStatic of its own, so the getter decides, or the setter when
                // the property is write-only.
                IsStatic = (pi.GetMethod ?? pi.SetMethod).IsStatic;
            }
            else throw new InvalidOperationException("Type " + memberInfo.GetType() + " not supported as FastMemberInfo");
            
            // IsInstance is false for static members and also for members marked Transient, so it
            // is not simply the negation of IsStatic.
            IsInstance = !IsStatic && memberInfo.GetCustomAttribute<Transient>() == null;
        }

        private volatile FastType _declaringType;

        public FastType DeclaringType
        {
            get
            {
                // The volatile field is read once into a local so the null check and the return
                // see the same value. Concurrent first calls may each compute it, and the last
                // write wins.
                var result = _declaringType;
                if (result == null)
                {
                    result = _declaringType = impl.DeclaringType.GetFastType();
                }
                return result;
            }
        }

        private volatile Attribute[] _customAttributes;

        public Attribute[] CustomAttributes
        {
            get
            {
                var result = _customAttributes;
                if (result == null)
                {
                    result = _customAttributes = impl.GetCustomAttributes(true).Cast<Attribute>().ToArray();
                }
                return result;
            }
        }

        [CanBeNull]
        public TAttribute GetCustomAttribute<TAttribute>()
            where TAttribute : Attribute
        {
            // Also matches subclasses of TAttribute, returning the first one found, or null when
            // none is present.
            return (TAttribute)CustomAttributes.FirstOrDefault(a => a is TAttribute);
        }

        public string Name => impl.Name;

        private volatile FastType _memberType;

        public FastType MemberType
        {
            get
            {
                // Only properties and fields have a value type; methods and constructors reach the
                // throw below.
                if (_memberType == null)
                {
                    if (impl is PropertyInfo)
                    {
                        var pi = (PropertyInfo)impl;
                        _memberType = FastType.GetFastType(pi.PropertyType);
                    }
                    if (impl is FieldInfo)
                    {
                        var fi = (FieldInfo)impl;
                        _memberType = FastType.GetFastType(fi.FieldType);
                    }
                    if (_memberType == null) throw new InvalidOperationException("Can't get a member type from " + impl.GetType().Name);
                }
                return _memberType;
            }
        }

        public override string ToString()
        {
            return impl.ToString();
        }

        protected bool Equals(FastMemberInfo other)
        {
            return Equals(impl, other.impl);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Different wrapper classes never compare equal, even for the same MemberInfo.
            if (obj.GetType() != GetType()) return false;
            return Equals((FastMemberInfo)obj);
        }

        public override int GetHashCode()
        {
            return impl?.GetHashCode() ?? 0;
        }

        public static bool operator ==(FastMemberInfo left, FastMemberInfo right)
        {
            // This resolves to the static object.Equals, which handles nulls before calling the
            // override, so two nulls compare equal.
            return Equals(left, right);
        }

        public static bool operator !=(FastMemberInfo left, FastMemberInfo right)
        {
            return !Equals(left, right);
        }
    }
}
