// Stand-in for Xamarin.Android (Mono.Android): Java.Interop.
using System;
using Android.Runtime;

namespace Java.Interop
{
    public static class JavaObjectExtensions
    {
        public static TResult JavaCast<TResult>(this IJavaObject instance) where TResult : class, IJavaObject
            => Android.Runtime.Extensions.JavaCast<TResult>(instance);
    }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public sealed class ExportAttribute : Attribute
    {
        public ExportAttribute() { }
        public ExportAttribute(string name) { Name = name; }
        public string Name { get; }
    }
}
