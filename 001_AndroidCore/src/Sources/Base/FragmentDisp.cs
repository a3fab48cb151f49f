/*
 * Adds an IsDisposed flag to a navigation fragment; it is set by Dispose and also reads true once
 * the underlying Java handle is zero.
 */
using System;
using Android.OS;
using Android.Runtime;

namespace Android.Core.Sources.Base
{
    public class FragmentDisp : NavigationFragment
    {
        private bool isDisposed;
        public bool IsDisposed
        {
            get { return isDisposed || Handle == IntPtr.Zero; }
            set
            {
                isDisposed = value;
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // Set after the base disposal, so the flag only reports true once base cleanup has
            // run.
            IsDisposed = true;
        }
    }
}
