/*
 * Reads a JSON string from a Bundle and deserializes it; when the value is missing, empty or fails
 * to deserialize, it pops the fragment off its back stack and returns default(T).
 */
using System;
using Android.OS;
using Android.Support.V4.App;
using SolvoVia.Common;

namespace Android.Core.Sources.Utils
{
    public static class BundleJsonHelper
    {
        public static T ExtractObjectOrHandleNull<T>(this Bundle b, string key, Fragment f, bool dummyNull = false)
        {
            // dummyNull forces the failure path without reading the bundle.
            var json = dummyNull ? null : b.GetString(key);
            try
            {
                if (json.IsNullOrEmpty())
                {
                    throw new Exception();
                }
                return Json.DeserializeSimple<T>(json);
            }
            catch (Exception)
            {
                if (f != null)
                {
                    HandleNull(f);
                }
                return default(T);
            }
        }

        private static void HandleNull(Fragment f)
        {
            if (f.ParentFragment != null)
            {
                // A nested fragment is removed through its parent's child manager, and a top-level
                // one through its own manager.
                f.ParentFragment.ChildFragmentManager?.PopBackStack();
            }
            else
            {
                f.FragmentManager?.PopBackStack();
            }
        }
    }
}
