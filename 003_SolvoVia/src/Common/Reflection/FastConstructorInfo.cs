/*
 * Wraps a ConstructorInfo and calls it through a compiled expression lambda that takes and returns
 * plain objects. The lambda is built on the first Invoke and cached, and later calls reuse it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace SolvoVia.Common.Reflection
{
    public class FastConstructorInfo : FastMemberInfo
    {
        private readonly ConstructorInfo impl;
        /// <summary>
        /// Holds one compiled delegate whatever its Func type. It only fits the Func whose arity
        /// equals the constructor's parameter count, so every Invoke must pass exactly that many
        /// arguments.
        /// </summary>
        private volatile object lambda;

        public ParameterInfo[] GetParameters() => impl.GetParameters();

        public FastConstructorInfo(ConstructorInfo memberInfo) : base(memberInfo)
        {
            impl = memberInfo;
        }

        private TLambda BuildExpression<TLambda>()
        {
            if (lambda == null)
            {
                var paramList = GetParameters().Select(p => Expression.Parameter(typeof(object), p.Name)).ToArray();
                var convertedParamList = new List<Expression>();
                for (int i = 0; i < paramList.Length; i++)
                {
                    // Each object argument is cast to the declared parameter type, so Foo(int x,
                    // string s) becomes (object x, object s) => new Foo((int)x, (string)s).
                    convertedParamList.Add(Expression.Convert(paramList[i], impl.GetParameters()[i].ParameterType));
                }

                Expression body = Expression.New(impl, convertedParamList);
                lambda = Expression.Lambda<TLambda>(body, paramList).Compile();
            }
            return (TLambda)lambda;
        }

        public object Invoke(params object[] parameters)
        {
            // A null parameters array counts as zero arguments, and calling Invoke(null) passes
            // exactly that.
            switch (parameters?.Length ?? 0)
            {
                case 0:
                    return BuildExpression<Func<object>>()();
                case 1:
                    return BuildExpression<Func<object, object>>()(parameters[0]);
                case 2:
                    return BuildExpression<Func<object, object, object>>()(parameters[0], parameters[1]);
                case 3:
                    return BuildExpression<Func<object, object, object, object>>()(parameters[0], parameters[1], parameters[2]);
                case 4:
                    return BuildExpression<Func<object, object, object, object, object>>()(parameters[0], parameters[1], parameters[2], parameters[3]);
                case 5:
                    return BuildExpression<Func<object, object, object, object, object, object>>()(parameters[0], parameters[1], parameters[2], parameters[3], parameters[4]);
                default:
                    throw new InvalidOperationException("This number of Invoke() parameters is not supported");
            }
        }
    }
}
