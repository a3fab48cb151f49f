/*
 * A Button subclass whose three constructors, for creation from code, from XML attributes and from
 * XML with a default style, all lead into one Initialize hook.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Android.Core
{
	public class LeftImageButton : Button
	{
		public LeftImageButton(Context context) : base(context)
		{
			Initialize();
		}

		public LeftImageButton(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			Initialize();
		}

		public LeftImageButton(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
		{
			Initialize();
		}

		private void Initialize()
		{
			
		}
	}
}
