// Stand-in for Xamarin.Android (Mono.Android): Android.Runtime. The JNI bridge types, as plain .NET types.
using System;

namespace Android.Runtime
{
    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
        TransferLocalRef = 1,
        TransferGlobalRef = 2,
        DoNotRegister = 16,
    }

    public interface IJavaObject : IDisposable
    {
        IntPtr Handle { get; }
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.Property, AllowMultiple = false)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Constructor | AttributeTargets.Field | AttributeTargets.Interface | AttributeTargets.Method | AttributeTargets.Property, AllowMultiple = false)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name) { Name = name; }
        public RegisterAttribute(string name, string signature, string connector) { Name = name; Signature = signature; Connector = connector; }
        public string Name { get; }
        public string Signature { get; set; }
        public string Connector { get; set; }
        public bool DoNotGenerateAcw { get; set; }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public sealed class PreserveAttribute : Attribute
    {
        public bool AllMembers;
        public bool Conditional;
    }

    public static class Extensions
    {
        // Java's checked cast: every stand-in object is its own .NET type, so this is a .NET cast.
        public static TResult JavaCast<TResult>(this IJavaObject instance) where TResult : class, IJavaObject
        {
            if (instance == null) return null;
            if (instance is TResult result) return result;
            throw new InvalidCastException($"Unable to convert instance of type '{instance.GetType().FullName}' to type '{typeof(TResult).FullName}'.");
        }
    }

    public static class CharSequence
    {
        public static Java.Lang.ICharSequence[] ArrayFromStringArray(string[] val) =>
            val == null ? null : Array.ConvertAll(val, s => s == null ? null : (Java.Lang.ICharSequence)new Java.Lang.String(s));

        public static string[] ArrayToStringArray(Java.Lang.ICharSequence[] val) =>
            val == null ? null : Array.ConvertAll(val, s => s?.ToString());
    }

    public static class JNIEnv
    {
        /// <summary>
        /// Always zero in this stub; in Xamarin.Android it is the current thread's JNIEnv pointer.
        /// </summary>
        public static IntPtr Handle => IntPtr.Zero;
    }
}
