/*
 * Exposes a property's value through its getter and setter, each wrapped as a FastMethodInfo and
 * called through compiled lambdas.
 */
using System.Reflection;

namespace SolvoVia.Common.Reflection
{
    public class FastPropertyInfo : FastValueMemberInfo
    {
        public readonly FastMethodInfo GetMethod;
        public readonly FastMethodInfo SetMethod;

        public FastPropertyInfo(PropertyInfo propertyInfo) : base(propertyInfo)
        {
            GetMethod = propertyInfo.GetMethod != null ? new FastMethodInfo(propertyInfo.GetMethod) : null;
            SetMethod = propertyInfo.SetMethod != null ? new FastMethodInfo(propertyInfo.SetMethod) : null;
        }

        public FastType PropertyType => MemberType;

        /// <summary>
        /// GetMethod is null for a property without a getter, and SetMethod is null without a
        /// setter, so each call needs that accessor to exist.
        /// </summary>
        public override object GetValue(object obj)
        {
            return GetMethod.Invoke(obj);
        }

        public override void SetValue(object obj, object value)
        {
            SetMethod.Invoke(obj, value);
        }
    }
}
