/*
 * Wraps a reflection Type with lazily cached lookups of its members, interfaces and generic
 * arguments, plus derived facts such as immutability and whether it defines its own GetHashCode.
 * Callers get wrappers through the static GetFastType, which calls GetOrAdd on a static dictionary
 * keyed by Type and builds a new FastType as the fallback. Each cached accessor returns its field
 * when set, otherwise builds an array from TypeInfo and stores it. No lock is taken, so concurrent
 * first readers may each build the array and one write wins. Member gathering walks BaseType
 * upward in GetAllMembers, which the instance-field, property and method lists reuse.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;

namespace SolvoVia.Common.Reflection
{
    [SkipValidateEquals]
    public class FastType
    {
        #region type extensions

        /// <summary>
        /// TypeInfo view of implType; nearly all reflection queries go through it.
        /// </summary>
        private readonly TypeInfo impl;

        /// <summary>
        /// The wrapped Type, used for identity checks against string, DateTime and object and for
        /// the conversions back to Type.
        /// </summary>
        private readonly Type implType;

        /// <summary>
        /// Lazy caches: null means not yet computed, and once an accessor assigns a value it
        /// returns that value from then on.
        /// </summary>
        private volatile FastType _baseType;

        private volatile FastType[] _implementedInterfaces;

        private volatile FastFieldInfo[] _declaredFields;

        private volatile FastPropertyInfo[] _declaredProperties;

        private volatile FastMethodInfo[] _declaredMethods;

        private volatile FastMemberInfo[] _declaredMembers;

        private volatile FastMethodInfo[] _runtimeMethods;

        private volatile FastType[] _genericTypeArguments;

        private volatile FastType _collectionElementType;

        /// <summary>
        /// Nullable so that a false result can be cached too; null means DefinesHashCode has not
        /// run yet.
        /// </summary>
        private bool? _definesHashCode;

        /// <summary>
        /// Same scheme for IsImmutable: null until GetReadonly has run once.
        /// </summary>
        private bool? isReadOnly;

        private volatile FastFieldInfo[] _allInstanceFields;

        private volatile FastPropertyInfo[] _allInstanceProperties;

        private volatile FastMethodInfo[] _allMethods;

        private volatile FastValueMemberInfo[] _allInstanceFieldsAndProperties;

        private FastConstructorInfo[] _allConstructors;

        /// <summary>
        /// Null for object and for interfaces, because GetFastType maps a null Type to null;
        /// GetAllMembers relies on this to end its walk.
        /// </summary>
        public FastType BaseType => _baseType ?? (_baseType = GetFastType(impl.BaseType));

        public FastType[] ImplementedInterfaces => _implementedInterfaces ??
                                                   (_implementedInterfaces =
                                                       impl.ImplementedInterfaces.Select(i => GetFastType(i))
                                                           .ToArray());

        /// <summary>
        /// Declared members only; GetAllMembers merges in what base types declare.
        /// </summary>
        public FastFieldInfo[] DeclaredFields => _declaredFields ??
                                                 (_declaredFields =
                                                     impl.DeclaredFields.Select(f => new FastFieldInfo(f)).ToArray());

        public FastPropertyInfo[] DeclaredProperties => _declaredProperties ??
                                                        (_declaredProperties =
                                                            impl.DeclaredProperties.Select(p => new FastPropertyInfo(p))
                                                                .ToArray());

        public FastMethodInfo[] DeclaredMethods => _declaredMethods ??
                                                   (_declaredMethods =
                                                       impl.DeclaredMethods.Select(m => new FastMethodInfo(m))
                                                           .ToArray());

        /// <summary>
        /// Properties come first, then fields.
        /// </summary>
        public FastMemberInfo[] DeclaredMembers=> _declaredMembers ??
                                                  (_declaredMembers =
                                                      DeclaredProperties.Cast<FastMemberInfo>().Concat(DeclaredFields).ToArray());

        /// <summary>
        /// Unlike DeclaredMethods, this includes methods inherited from base types, which
        /// DefinesHashCode needs to find object's or ValueType's GetHashCode.
        /// </summary>
        public FastMethodInfo[] GetRuntimeMethods() => _runtimeMethods ?? (_runtimeMethods =
                                                                              this.AsType()
                                                                                  .GetRuntimeMethods()
                                                                                  .Select(m => new FastMethodInfo(m))
                                                                                  .ToArray());

        /// <summary>
        /// Matches the exact, case-sensitive name over the instance fields and properties of the
        /// whole base chain, so inherited members are found too.
        /// </summary>
        public FastMemberInfo GetRuntimeMember(string name)
        {
            return GetAllInstanceFieldsAndProperties().VerifySingle(p => p.Name == name);
        }

        /// <summary>
        /// Empty for non-generic types and for open generic definitions, since reflection lists
        /// arguments only for constructed types.
        /// </summary>
        public FastType[] GenericTypeArguments => _genericTypeArguments ??
                                                  (_genericTypeArguments =
                                                      impl.GenericTypeArguments.Select(t => GetFastType(t)).ToArray());

        public bool IsGenericType => impl.IsGenericType;

        public string Name => impl.Name;
        public string FullName => impl.FullName;
        #endregion type extensions

        #region custom attributes

        public TypeAttributes Attributes => impl.Attributes;
        public bool IsAbstract => impl.IsAbstract;
        public bool IsArray => impl.IsArray;

        public bool IsInterface => impl.IsInterface;

        public bool IsValueType => impl.IsValueType;
        public bool IsEnum => impl.IsEnum;

        /// <summary>
        /// The one-argument reflection overload also searches base classes, and more than one match
        /// makes it throw AmbiguousMatchException.
        /// </summary>
        public TAttribute GetCustomAttribute<TAttribute>() where TAttribute : Attribute
        {
            return impl.GetCustomAttribute<TAttribute>();
        }
        public IEnumerable<TAttribute> GetCustomAttributes<TAttribute>() where TAttribute : Attribute
        {
            return impl.GetCustomAttributes<TAttribute>();
        }

        public TAttribute GetCustomAttribute<TAttribute>(bool inherit) where TAttribute : Attribute
        {
            return impl.GetCustomAttribute<TAttribute>(inherit);
        }

        #endregion custom attributes

        #region calculated properties
        
        /// <summary>
        /// Element type taken from the type's IEnumerable&lt;T&gt; interface, e.g. List&lt;int&gt;
        /// gives int; when there is none, GetFastType(null) gives null, and a null result is not
        /// cached, so the search reruns on each call.
        /// </summary>
        public FastType CollectionElementType
        {
            get
            {
                if (_collectionElementType != null)
                {
                    return _collectionElementType;
                }

                var implementedInterfacesOfType = impl.ImplementedInterfacesOfType(typeof(IEnumerable<>)).ToList();
                _collectionElementType = GetFastType(implementedInterfacesOfType.FirstOrDefault()?.GenericTypeArguments[0]);
                // The check comes after the assignment, so the first match is cached whatever
                // Verify does.
                AlpDebug.Verify(implementedInterfacesOfType.Count() <= 1);
                return _collectionElementType;
            }
        }

        /// <summary>
        /// Union drops members that compare equal, so a member seen at several levels appears once;
        /// this type's members come first, then each base type's in turn.
        /// </summary>
        public List<FastMemberInfo> GetAllMembers(Func<FastType, IEnumerable<FastMemberInfo>> memberExtractor)
        {
            IEnumerable<FastMemberInfo> res = Enumerable.Empty<FastMemberInfo>();
            for (var type = this; type != null; type = type.BaseType)
            {
                res = res.Union(memberExtractor(type));
            }

            // Interfaces have no BaseType, so their parent interfaces are merged instead;
            // ImplementedInterfaces already lists every ancestor interface, so one level is
            // enough.
            if (IsInterface && ImplementedInterfaces.Any())
            {
                foreach (var interfaz in ImplementedInterfaces)
                {
                    res = res.Union(memberExtractor(interfaz));
                }
            }

            // ToList runs the deferred Union chain once.
            return res.ToList();
        }

        // we check if a class defines @GetHashCode
        //
        // we use "Reflection.GetRuntimeMethods" because it also includes explicit interface member implementations
        // e.g.  "class X : ICustomEquals { bool ICustomEquals.Equals(X other) {} }" 
        public bool DefinesHashCode()
        {
            if (!_definesHashCode.HasValue)
            {
                // Primitives count as defining it without any method lookup.
                if (impl.IsPrimitive)
                {
                    _definesHashCode = true;
                }
                else
                {
                    // Reflection reports only the most derived override, so this is the method the
                    // type actually uses, or object's own when nothing overrides it.
                    var hashCodeMethodInfo = GetRuntimeMethods().FirstOrDefault(m => m.Name == "GetHashCode");

                    // False when the method comes from object, ValueType or a constructed
                    // ReflectionEquatable<>; e.g. a struct with no override finds
                    // ValueType.GetHashCode and yields false.
                    _definesHashCode = (hashCodeMethodInfo != null)
                                       && (hashCodeMethodInfo.DeclaringType != typeof (object))
                                       && (!hashCodeMethodInfo.DeclaringType.AsType().IsConstructedGenericType ||
                                           hashCodeMethodInfo.DeclaringType.AsType().GetGenericTypeDefinition() != typeof (ReflectionEquatable<>))
                                       && (hashCodeMethodInfo.DeclaringType != typeof (ValueType));
                }
            }
            return _definesHashCode.Value;
        }

        /// <summary>
        /// string, DateTime, primitives, enums and names beginning with "Immutable" are immutable;
        /// arrays, interfaces and object are not; any other type needs every instance field along
        /// the base chain to be readonly and of an immutable type.
        /// </summary>
        private bool GetReadonly()
        {
            if (implType == typeof(string))
            {
                return true;
            }

            if (implType == typeof(DateTime))
            {
                return true;
            }

            if (impl.IsPrimitive)
            {
                return true;
            }

            if (impl.IsEnum)
            {
                return true;
            }

            // A name test only, e.g. ImmutableList`1 passes without its fields being inspected.
            if (Name.StartsWith("Immutable"))
            {
                return true;
            }

            // Array elements can be reassigned, so arrays count as mutable whatever their element
            // type.
            if (impl.IsArray)
            {
                return false;
            }

            // An interface or object has no fields of its own, but its values may be mutable.
            if (impl.IsInterface || implType == typeof(object))
            {
                return false;
            }

            // GetAllInstanceFields leaves out static and transient fields, so they do not affect
            // the answer, and a type with no such fields is immutable.
            foreach (var fieldInfo in GetAllInstanceFields())
            {
                if (!fieldInfo.IsInitOnly)
                {
                    return false;
                }
                // Recurses through each field type's IsImmutable, which caches its own result per
                // type.
                if (!fieldInfo.FieldType.IsImmutable)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The null-coalescing assignment stores the first result, so later reads skip GetReadonly.
        /// </summary>
        public bool IsImmutable => (isReadOnly = isReadOnly ?? GetReadonly()).Value;

        public bool IsPrimitive => impl.IsPrimitive;

        #endregion calculated properties

        #region methods

        /// <summary>
        /// Casting back is valid because the extractor yields only FastFieldInfo values.
        /// </summary>
        public FastFieldInfo[] GetAllInstanceFields()
        {
            return _allInstanceFields ?? (_allInstanceFields =
                                          GetAllMembers(t => t.DeclaredFields.Where(f => !f.IsStatic && !f.IsTransient))
                                              .Select(m => (FastFieldInfo) m)
                                              .ToArray());
        }
        /// <summary>
        /// A property counts as an instance property when either accessor is non-static.
        /// </summary>
        public FastPropertyInfo[] GetAllInstanceProperties()
        {
            return _allInstanceProperties ?? (_allInstanceProperties =
                                              GetAllMembers(
                                                  t =>
                                                      t.DeclaredProperties.Where(
                                                          p =>
                                                              (p.SetMethod != null && !p.SetMethod.IsStatic) ||
                                                              (p.GetMethod != null && !p.GetMethod.IsStatic)))
                                                  .Select(m => (FastPropertyInfo) m)
                                                  .ToArray());
        }
        /// <summary>
        /// Declared methods of every level, static ones included.
        /// </summary>
        public FastMethodInfo[] GetAllMethods()
        {
            return _allMethods ?? (_allMethods =
                                   GetAllMembers(t => t.DeclaredMethods).Select(m => (FastMethodInfo) m).ToArray());
        }
        /// <summary>
        /// Unlike GetAllInstanceFields, transient fields are kept here; fields come before
        /// properties in the array.
        /// </summary>
        public FastValueMemberInfo[] GetAllInstanceFieldsAndProperties()
        {
            if (_allInstanceFieldsAndProperties == null)
            {
                var fields =
                    GetAllMembers(t => t.DeclaredFields.Where(m => !m.IsStatic)).Cast<FastValueMemberInfo>();
                // A property is judged by its getter, or by its setter when it is write-only.
                var properties =
                    GetAllMembers(t => t.DeclaredProperties.Where(p =>
                        (p.GetMethod != null && !p.GetMethod.IsStatic) ||
                        (p.GetMethod == null && p.SetMethod != null && !p.SetMethod.IsStatic))).Cast<FastValueMemberInfo>();

                _allInstanceFieldsAndProperties = fields.Concat(properties).ToArray();
            }
            return _allInstanceFieldsAndProperties;
        }
        #endregion methods

        #region construction

        /// <summary>
        /// Declared instance constructors, non-public ones included; the static type initializer is
        /// filtered out.
        /// </summary>
        public FastConstructorInfo[] GetConstructors() => _allConstructors ?? (_allConstructors =
            impl.DeclaredConstructors.Where(c => !c.IsStatic).Select(c => new FastConstructorInfo(c)).ToArray());

        /// <summary>
        /// First constructor whose single parameter type accepts this type, e.g.
        /// List&lt;T&gt;(IEnumerable&lt;T&gt;) for List&lt;T&gt;; a constructor taking object also
        /// matches, and null means none.
        /// </summary>
        public FastConstructorInfo CopyConstructor
        {
            get
            {
                // .NET Core collections have two copy constructors (Dictionary takes an IDictionary
                // or an IEnumerable of pairs); either copies, so the first is taken.
                return
                    GetConstructors().FirstOrDefault(
                        c =>
                            c.GetParameters().Length == 1 &&
                            c.GetParameters()[0].ParameterType.GetTypeInfo().IsAssignableFrom(impl));
            }
        }

        /// <summary>
        /// Each parameter type must accept the runtime type of the argument at the same position,
        /// so ("a", 3) matches both (string, int) and (object, object); a null argument makes
        /// GetType throw NullReferenceException.
        /// </summary>
        public object CreateInstance(params object[] args)
        {
            return GetConstructors()
                .VerifySingle(
                    c =>
                        c.GetParameters().Length == args.Length &&
                        c.GetParameters().Select((p, idx) => p.ParameterType.GetTypeInfo().IsAssignableFrom(args[idx].GetType().GetTypeInfo())).All(x => x))
                         .Invoke(args);
        }

        #endregion construction

        #region factory methods

        /// <summary>
        /// Static, so all threads share one map, keyed by the exact Type: List&lt;int&gt; and
        /// List&lt;&gt; are separate entries.
        /// </summary>
        private static readonly WriteOnceReadManyDictionary<Type, FastType> typeMapping =
            new WriteOnceReadManyDictionary<Type, FastType>();

        /// <summary>
        /// Private, so other code gets instances through GetFastType and typeMapping.
        /// </summary>
        private FastType(Type type)
        {
            implType = type;
            impl = type.GetTypeInfo();
        }

        /// <summary>
        /// Instance methods win over extension methods, so GetFastType() called on a FastType lands
        /// here, not on a wrapper for typeof(FastType); after the Verify it returns this.
        /// </summary>
        public FastType GetFastType()
        {
            // if this triggers the object was cast up (e.g. to object type) and then GetType() was called which returns
            // the dynamic type of the (original) instance but rarely this is what you want 
            AlpDebug.Verify(false, "Trying to call type.GetType() is most probably a bug");
            return this;
        }
        /// <summary>
        /// Strict: false for the type itself and for interfaces it implements, as in reflection's
        /// IsSubclassOf.
        /// </summary>
        public bool IsSubclassOf(Type type)
        {
            return impl.IsSubclassOf(type);
        }

        public bool IsSubclassOf(FastType type)
        {
            return IsSubclassOf(type.implType);
        }

        /// <summary>
        /// Adds the equality case, so typeof(Foo) gives true for Foo's own wrapper.
        /// </summary>
        public bool IsSameOrSubclassOf(Type type)
        {
            return impl.IsSubclassOf(type) || implType == type;
        }

        public bool IsSameOrSubclassOf(FastType type)
        {
            return IsSameOrSubclassOf(type.implType);
        }

        /// <summary>
        /// Null in gives null out, which lets BaseType and CollectionElementType pass reflection's
        /// nulls through.
        /// </summary>
        public static FastType GetFastType(Type type)
        {
            if (type == null)
            {
                return null;
            }
            return typeMapping.GetOrAdd(type, () => new FastType(type));
        }
        public Type AsType()
        {
            return implType;
        }

        public TypeInfo GetTypeInfo()
        {
            return impl;
        }

        /// <summary>
        /// Lets a FastType be passed where a Type or TypeInfo is expected; a null wrapper converts
        /// to null.
        /// </summary>
        public static implicit operator Type(FastType ft)
        {
            return ft?.AsType();
        }

        public static implicit operator TypeInfo(FastType ft)
        {
            return ft?.GetTypeInfo();
        }
        #endregion factory methods

        #region Object methods
        public override string ToString()
        {
            return impl.FullName;
        }

        /// <summary>
        /// Wrappers are equal when their TypeInfos are equal, even if they are distinct objects.
        /// </summary>
        protected bool Equals(FastType other)
        {
            return impl.Equals(other.impl);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != this.GetType()) return false;
            return Equals((FastType) obj);
        }

        public override int GetHashCode()
        {
            return impl.GetHashCode();
        }

        /// <summary>
        /// The static object.Equals handles null on either side before calling the override.
        /// </summary>
        public static bool operator ==(FastType left, FastType right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(FastType left, FastType right)
        {
            return !Equals(left, right);
        }

        /// <summary>
        /// Compares the wrapped Type with Type's own operator; a null FastType equals only a null
        /// Type.
        /// </summary>
        public static bool operator ==(FastType a, Type b)
        {
            return a?.AsType() == b;
        }
        public static bool operator !=(FastType a, Type b)
        {
            return !(a==b);
        }
        #endregion Object methods
    }

    /// <summary>
    /// Extension entry points into GetFastType for objects, Types and TypeInfos.
    /// </summary>
    public static class FastTypeExt
    {
        #region attribute extensions

        /// <summary>
        /// Uses the runtime type, not the static type, and null gives null.
        /// </summary>
        public static FastType GetFastType(this object obj)
        {
            return FastType.GetFastType(obj?.GetType());
        }

        /// <summary>
        /// Returns possibleType when it is exactly obj's runtime type, skipping the dictionary
        /// lookup; a subclass instance gets its own wrapper, and a null obj returns possibleType.
        /// </summary>
        public static FastType GetFastType(this object obj, FastType possibleType)
        {
            if (obj != null)
            {
                if (possibleType == obj.GetType())
                {
                    return possibleType;
                }
                return obj.GetFastType();
            }
            return possibleType;
        }

        public static FastType GetFastType(this Type type)
        {
            return FastType.GetFastType(type);
        }

        /// <summary>
        /// AsType is called on type, so a null TypeInfo throws NullReferenceException.
        /// </summary>
        public static FastType GetFastType(this TypeInfo type)
        {
            return FastType.GetFastType(type.AsType());
        }

        #endregion attributes
    }
}
