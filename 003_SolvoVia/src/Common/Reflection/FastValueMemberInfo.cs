/*
 * Adds object-based get and set of a member's value to FastMemberInfo, which fields and properties
 * implement.
 */
using System.Reflection;

namespace SolvoVia.Common.Reflection
{
    public abstract class FastValueMemberInfo : FastMemberInfo
    {
        public abstract object GetValue(object obj);
        public abstract void SetValue(object obj, object value);

        public FastValueMemberInfo(MemberInfo memberInfo) : base(memberInfo)
        {
        }
    }
}
