/*
 * Holds an outer Java-bound object through a weak reference so the holder does not keep it alive,
 * and Outer yields null once that object is collected or disposed.
 */
using System;
using Android.Core.Sources.Utils.Extension;
using Java.Lang;
using Object = Java.Lang.Object;

namespace Android.Core.Sources.Utils
{
    internal class JavaInnerClasss<T> : Object where T : Object
    {
        private readonly WeakReference<T> OuterReference;

        public JavaInnerClasss(T outer)
        {
            OuterReference = new WeakReference<T>(outer);
        }

        public T Outer
        {
            get
            {
                T outer;
                OuterReference.TryGetTarget(out outer);
                return (outer == null) || outer.IsDisposed() ? null : outer;
            }
        }
    }
}
