using System;
using System.Linq;
using SolvoVia.Common.Reflection;

namespace SolvoVia.Common
{
    /// <summary>
    /// Base class whose equality, hash code and text form are taken over all instance fields of the
    /// runtime type (transient fields left out), through FastType.
    /// </summary>
    public abstract class ReflectionEquatable<T> : IEquatable<T> where T : class
    {
        public bool Equals(T other)
        {
            return Utils.Reflection.ReflectionEquals(this, other);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as T);
        }

        public override int GetHashCode()
        {
            return Utils.Reflection.ReflectionHashCode(this);
        }

        public override string ToString()
        {
            var fastType = this.GetFastType();
            return fastType.Name + "(" + string.Join(", ", fastType.GetAllInstanceFields().Select(f => f.Name + ": " + (f.GetValue(this) ?? "null"))) + ")";
        }
    }
}
