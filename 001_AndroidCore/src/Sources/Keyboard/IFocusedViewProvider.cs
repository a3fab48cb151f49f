/*
 * Contract for supplying the EditText that currently has focus.
 */
using Android.Widget;

namespace Android.Core.Sources.Keyboard
{
    public interface IFocusedViewProvider
    {
        EditText GetFocusedView();
    }
}
