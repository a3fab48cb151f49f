/*
 * Adapts a C# delegate to Android's item-click listener interface, so a lambda can be used where a
 * Java listener object is required.
 */
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Object = Java.Lang.Object;

namespace Android.Core.Sources.Utils
{
    public class CallbackWrapers
    {
        /// <summary>
        /// Derives from Java.Lang.Object so the instance can be handed to Java, and every click is
        /// forwarded unchanged to the delegate.
        /// </summary>
        public class OnItemClickListener : Object, AdapterView.IOnItemClickListener
        {
            public delegate void ItemClick(AdapterView parent, View view, int position, long id);

            public OnItemClickListener(ItemClick itemClickDelegate)
            {
                ItemClickDelegate = itemClickDelegate;
            }

            public ItemClick ItemClickDelegate { get; }

            public void OnItemClick(AdapterView parent, View view, int position, long id)
            {
                ItemClickDelegate(parent, view, position, id);
            }
        }
    }
}
