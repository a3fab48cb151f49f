/*
 * Wraps a MethodInfo and calls it through a compiled expression lambda that takes the target and
 * arguments as objects and returns an object. The lambda is compiled on the first Invoke and
 * cached in one field, and the return type is also cached lazily. CreateDelegate instead returns a
 * typed delegate through plain reflection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace SolvoVia.Common.Reflection
{
    public class FastMethodInfo : FastMemberInfo
    {
        private readonly MethodInfo impl;
        private volatile FastType _returnType;
        /// <summary>
        /// Holds one compiled delegate whose Func takes one more argument than the method has
        /// parameters. Every Invoke must pass exactly the method's parameter count, or building the
        /// lambda or casting it below throws.
        /// </summary>
        private volatile object lambda;
        public MethodInfo AsMethodInfo() => impl;
        public ParameterInfo[] GetParameters() => impl.GetParameters();

        public FastType ReturnType
        {
            get
            {
                var result = _returnType;
                if (result == null)
                {
                    result = _returnType = FastType.GetFastType(impl.ReturnType);
                }
                return result;
            }
        }

        public bool IsPrivate => impl.IsPrivate;
        public bool IsPublic => impl.IsPublic;
        public bool IsFamily => impl.IsFamily;

        public FastMethodInfo(MethodInfo methodInfo) : base(methodInfo)
        {
            impl = methodInfo;
        }

        private TLambda BuildExpression<TLambda>()
        {
            if (lambda == null)
            {
                // The instance parameter comes first in every lambda, even for static methods,
                // which accept it and ignore it, so the lambda's shape is the same for both kinds.
                var instanceParam = Expression.Parameter(typeof(object), "INSTANCE");
                var paramList = GetParameters().Select(p => Expression.Parameter(typeof(object), p.Name)).ToArray();
                var convertedParamList = new List<Expression>();
                for (int i = 0; i < paramList.Length; i++)
                {
                    convertedParamList.Add(Expression.Convert(paramList[i], impl.GetParameters()[i].ParameterType));
                }

                Expression body;
                if (IsStatic)
                {
                    body = Expression.Call(impl, convertedParamList);
                }
                else
                {
                    // For Calc.Sum(int a, int b) this gives (object INSTANCE, object a, object b)
                    // => ((Calc)INSTANCE).Sum((int)a, (int)b), boxed to object below, so
                    // Invoke(calc, 2, 3) returns 5.
                    body = Expression.Call(Expression.Convert(instanceParam, impl.DeclaringType), impl, convertedParamList);
                }
                if (impl.ReturnType != typeof(void))
                {
                    // Boxes value-type results so the body fits a Func that returns object.
                    body = Expression.Convert(body, typeof(object));
                }
                else
                {
                    // FFS, when a method returns void, you need "something" to return so that your lambda
                    // can be stuffed into a Func<blah> where something is actually returned.
                    body = Expression.Block(body, Expression.Constant(null));
                }

                var allParams = new[] { instanceParam }.Concat(paramList).ToArray();

                lambda = Expression.Lambda<TLambda>(body, allParams).Compile();
            }
            return (TLambda)lambda;
        }

        public object Invoke(object obj, params object[] parameters)
        {
            // Up to six arguments are supported, and a null parameters array counts as zero.
            switch (parameters?.Length ?? 0)
            {
                case 0:
                    return BuildExpression<Func<object, object>>()(obj);
                case 1:
                    return BuildExpression<Func<object, object, object>>()(obj, parameters[0]);
                case 2:
                    return BuildExpression<Func<object, object, object, object>>()(obj, parameters[0], parameters[1]);
                case 3:
                    return BuildExpression<Func<object, object, object, object, object>>()(obj, parameters[0], parameters[1], parameters[2]);
                case 4:
                    return BuildExpression<Func<object, object, object, object, object, object>>()(obj, parameters[0], parameters[1], parameters[2], parameters[3]);
                case 5:
                    return BuildExpression<Func<object, object, object, object, object, object, object>>()(obj, parameters[0], parameters[1], parameters[2], parameters[3], parameters[4]);
                case 6:
                    return BuildExpression<Func<object, object, object, object, object, object, object, object>>()(obj, parameters[0], parameters[1], parameters[2], parameters[3], parameters[4], parameters[5]);
                default:
                    throw new InvalidOperationException("This number of Invoke() parameters is not supported");

            }
        }

        public TDelegate CreateDelegate<TDelegate>()
        {
            // The cast goes through object because TDelegate has no Delegate constraint and cannot
            // be cast to directly.
            return (TDelegate)(object)impl.CreateDelegate(typeof(TDelegate));
        }

        public Delegate CreateDelegate(Type delegateType)
        {
            return impl.CreateDelegate(delegateType);
        }
    }
}
