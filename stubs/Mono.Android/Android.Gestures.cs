// Stand-in for Xamarin.Android (Mono.Android): Android.Gestures.
using System;

namespace Android.Gestures
{
    // 001 imports this namespace without using a type from it.
    internal static class GesturesNamespace { }
}
