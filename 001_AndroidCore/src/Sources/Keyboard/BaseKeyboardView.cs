/*
 * Draws the keys of an Android Keyboard into an off-screen bitmap and turns touches into key
 * callbacks on an IOnKeyboardActionListener. invalidateAllKeys and invalidateKey grow a dirty
 * rectangle and set a pending flag. OnBufferDraw repaints the keys inside that rectangle into
 * mBuffer, and OnDraw copies the buffer to the screen. OnTouchEvent turns multi-pointer input into
 * single-pointer down and up events for onModifiedTouchEvent, which finds keys with getKeyIndices,
 * schedules repeat and long-press messages on a Handler, and sends keys through detectAndSendKey.
 * setKeyboard must run before touch or drawing, because those paths read mKeyboard and mKeys
 * without a null check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Color = Android.Graphics.Color;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using SolvoVia.Common;
using Android.Core.Sources.Utils;
using Mobile.Tools;
using Java.Lang;
using Java.Util;
using Android.InputMethodServices;
using Android.Core.Sources.Utils.Extension;

namespace Android.Core.Sources.Keyboard
{
	public class BaseKeyboardView : View
    {
		/// <summary>
		/// Single-code array sent with the Del key that detectAndSendKey emits before replacing a
		/// character during multi-tap.
		/// </summary>
		static readonly Keycode[] KEY_DELETE = {Keycode.Del};

		/// <summary>
		/// In milliseconds. On Up, if the finger stayed on the final key for less than this, and
		/// for less than it stayed on the previous key, the previous key is sent instead.
		/// </summary>
		private const int DEBOUNCE_TIME = 70;

		static readonly int[] LONG_PRESSABLE_STATE_SET = {Android.Resource.Attribute.StateLongPressable};

		// Timing constants
		static readonly int LONGPRESS_TIMEOUT = ViewConfiguration.LongPressTimeout;
		/// <summary>
		/// Message ids for the handler. The handler acts on MSG_REPEAT and MSG_LONGPRESS;
		/// MSG_SHOW_PREVIEW is only ever removed.
		/// </summary>
		private const int MSG_LONGPRESS = 4;

		private const int MSG_REMOVE_PREVIEW = 2;
		private const int MSG_REPEAT = 3;
		private const int MSG_SHOW_PREVIEW = 1;
		/// <summary>
		/// Sentinel for "no key". It is used both as an index into mKeys and, cast to Keycode, as
		/// an empty slot in code arrays.
		/// </summary>
		private const int NOT_A_KEY = -1;
		private const int REPEAT_INTERVAL = 50; // milliseconds
		/// <summary>
		/// The first repeat message fires 400 ms after Down, and later ones every 50 ms until
		/// removeMessages cancels them.
		/// </summary>
		private const int REPEAT_START_DELAY = 400; // milliseconds
		// Multi-tap constants
		private const int MULTITAP_INTERVAL = 800; // milliseconds

		// Key codes with special drawing
		private const int KEYCODE_SHIFT = -1;
		/// <summary>
		/// These custom codes get their own backgrounds, labels, fonts and colours in OnBufferDraw.
		/// </summary>
		private const int KEYCODE_MODE_CHANGE = -2;
		private const int KEYCODE_POSITIVE = 300;
		private const int KEYCODE_GIVE_UP = 301;

		// Number of entries in the queue of nearby keys distances buffer.
		static readonly int MAX_NEARBY_KEYS = 12;
		private Rect dirtyRect;
		private readonly Rect mClipRegion = new Rect(0, 0, 0, 0);
		/// <summary>
		/// Distances kept sorted in step with the allKeys array that getKeyIndices fills. Slot j
		/// holds the distance of the code in allKeys[j].
		/// </summary>
		private readonly int[] mDistances = new int[MAX_NEARBY_KEYS];
		/// <summary>
		/// Overlay drawn over the top 80% of ordinary keys when mShowDisabled is set.
		/// </summary>
		private readonly Drawable mEnabledBackground;
		/// <summary>
		/// Drawn in place of the shift key's icon while that key is on.
		/// </summary>
		private readonly Drawable mWhiteShift;
		private Handler _handler;
		private Drawable _keyBackground;

		private readonly Color mKeyTextColor;
		private readonly Color mEnabledKeyColor;
		private readonly Color mDisabledKeyColor;
		private readonly int mKeyTextSize;
		private readonly int mLabelTextSize;
		private readonly Rect mPadding;
		private readonly Paint mPaint;
		private readonly int mPopupLayout;
		private readonly Color mShadowColor;
		private readonly float mShadowRadius;
		/// <summary>
		/// Pixel offset added to touch Y in onModifiedTouchEvent before the key lookup.
		/// </summary>
		private readonly int mVerticalCorrection;
		/// <summary>
		/// Set by setKeyboard, Cancel and a handled long press. While true, Move events are ignored
		/// and Up sends no key; the next Down clears it.
		/// </summary>
		private bool mAbortKey;
		private float mBackgroundDimAmount;
		/// <summary>
		/// Off-screen bitmap that OnBufferDraw renders into through mCanvas. Setting it to null
		/// forces a full rebuild on the next OnDraw.
		/// </summary>
		private Bitmap mBuffer;
		private Canvas mCanvas;
		/// <summary>
		/// The key that touch tracking currently counts as under the finger, which Up sends.
		/// </summary>
		private int mCurrentKey = NOT_A_KEY;
		/// <summary>
		/// The key showPreview last put into the pressed state, kept separate from mCurrentKey.
		/// </summary>
		private int mCurrentKeyIndex = NOT_A_KEY;

		private long mCurrentKeyTime;
		private int mDownKey = NOT_A_KEY;
		private long mDownTime;
		/// <summary>
		/// Set by invalidateAllKeys and cleared by OnBufferDraw. It makes OnDraw repaint the buffer
		/// before copying it.
		/// </summary>
		private bool mDrawPending;
		private bool mInMultiTap;
		private readonly int[] mKeyIndices = new int[12];

		private Android.InputMethodServices.Keyboard mKeyboard;
		private InputMethodServices.KeyboardView.IOnKeyboardActionListener mKeyboardActionListener;
		/// <summary>
		/// Set by setKeyboard. It makes OnBufferDraw reallocate the bitmap if the size differs, and
		/// repaint every key.
		/// </summary>
		private bool mKeyboardChanged;
		private InputMethodServices.Keyboard.Key[] mKeys;
		/// <summary>
		/// When the dirty clip fits inside this key, OnBufferDraw redraws only this key.
		/// </summary>
		private InputMethodServices.Keyboard.Key mInvalidatedKey;
		/// <summary>
		/// Coordinates of the previous key, used as the send position when the Up debounce falls
		/// back to mLastKey.
		/// </summary>
		private int mLastCodeX;
		private int mLastCodeY;
		private int mLastKey;
		private long mLastKeyTime;
		private long mLastMoveTime;
		private int mLastSentIndex;
		private long mLastTapTime;
		private int mLastX;
		private int mLastY;
		private float mOldPointerX;
		private float mOldPointerY;
		private int mOldPointerCount = 1;

		/// <summary>
		/// Defaults to false. While false, getKeyIndices takes only keys that contain the touch
		/// point as candidates.
		/// </summary>
		private bool mProximityCorrectOn;
		/// <summary>
		/// Squared distance in pixels, so it can be compared directly with Key.SquaredDistanceFrom.
		/// </summary>
		private int mProximityThreshold;
		private int mRepeatKeyIndex = NOT_A_KEY;
		/// <summary>
		/// These protected flags choose the label, gradient and enabled state of the positive and
		/// Enter keys in OnBufferDraw.
		/// </summary>
		protected bool mShowDisabled;
		private int mTapCount;
		protected bool mIsSkipEnabled = false;
        protected bool mIsAnswerEnabled = false;
		protected bool mIsContinueEnabled = false;

		/// <summary>
		/// Recreates the backing Rect whenever it is null or its Java peer has been disposed, so
		/// callers always get a usable rectangle.
		/// </summary>
		private Rect mDirtyRect
		{
			get
			{
				if (dirtyRect == null || dirtyRect.IsDisposed())
				{
					dirtyRect = new Rect();
				}
				return dirtyRect;
			}
		}

		/// <summary>
		/// Reloads the default key drawable if the stored one has been disposed. The setter stores
		/// the styled-attribute drawable from the constructor.
		/// </summary>
		private Drawable mKeyBackground
		{
			get
			{
				if (_keyBackground.IsDisposed())
				{
					_keyBackground = Resources.GetDrawable(Resource.Drawable.btn_keyboard_key_lxx_light);
				}
				return _keyBackground;
			}
			set { _keyBackground = value; }
		}

		/// <summary>
		/// Creates the handler lazily, and again after disposal. What and Obj are copied out before
		/// Post, because the Message may be recycled once the callback returns. Post then runs the
		/// switch on the view's thread.
		/// </summary>
		private Handler handler
		{
			get
			{
				if (_handler == null || _handler.IsDisposed())
				{
					_handler = new Handler(msg =>
					{
						int what = msg.What;
						var obj = msg.Obj;
						Post(() =>
						{
							switch (what)
							{
								default:
									return;
								case MSG_REPEAT:
									// repeatKey always returns true, so each repeat schedules the
									// next one until removeMessages cancels MSG_REPEAT.
									if (repeatKey())
									{
										Message repeat = Message.Obtain(_handler, MSG_REPEAT);
										_handler.SendMessageDelayed(repeat, REPEAT_INTERVAL);
									}
									break;
								case MSG_LONGPRESS:
									openPopupIfRequired((MotionEvent) obj);
									break;
							}
						});
					});
				}
				return _handler;
			}
		}

		/// <summary>
		/// Keys with these codes never get the mShowDisabled overlay.
		/// </summary>
		private List<int> ServiceButtonsKeyCodes = new List<int>()
		{
			KEYCODE_MODE_CHANGE,
			KEYCODE_SHIFT,
			(int) Keycode.Del,
			(int) Keycode.Enter,
			KEYCODE_POSITIVE,
			KEYCODE_GIVE_UP
		};

		/// <summary>
		/// Constructor used by the Java interop layer when it wraps an existing native view.
		/// </summary>
		protected BaseKeyboardView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		/// <summary>
		/// Uses the keyboardViewStyle theme attribute as the default style.
		/// </summary>
		public BaseKeyboardView(Context context, IAttributeSet attrs) : this(context, attrs,
			Resource.Attribute.keyboardViewStyle)
		{
		}

		public BaseKeyboardView(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs,
			defStyleAttr, 0)
		{
		}

		public BaseKeyboardView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context,
			attrs, defStyleAttr)
		{
			mWhiteShift = ImageUtils.GetDrawableById(Resource.Drawable.sym_keyboard_shift_lxx_light_white, Context);
			mEnabledBackground = ImageUtils.GetDrawableById(Resource.Drawable.btn_keyboard_key_enabled, Context);
            mDisabledKeyColor = context.Resources.GetColor(Resource.Color.key_background_pressed_lxx_light);
            mEnabledKeyColor = context.Resources.GetColor(Resource.Color.primary_blue);
			// Only attributes actually present are visited, so any field whose attribute is
			// missing keeps its default value (zero or default Color).
			TypedArray a = context.ObtainStyledAttributes(attrs, Resource.Styleable.KeyboardView, defStyleAttr,
				Resource.Style.KeyboardView);
			int n = a.IndexCount;
			for (int i = 0; i < n; i++)
			{
				int attr = a.GetIndex(i);

				if (attr == Resource.Styleable.KeyboardView_keyBackground)
				{
					mKeyBackground = a.GetDrawable(attr);
				}
				else if (attr == Resource.Styleable.KeyboardView_verticalCorrection)
				{
					mVerticalCorrection = a.GetDimensionPixelOffset(attr, 0);
				}
				else if (attr == Resource.Styleable.KeyboardView_keyTextSize)
				{
					mKeyTextSize = a.GetDimensionPixelSize(attr, 18);
				}
				else if (attr == Resource.Styleable.KeyboardView_keyTextColor)
				{
					mKeyTextColor = a.GetColor(attr, (int)Color.Black);
				}
				else if (attr == Resource.Styleable.KeyboardView_labelTextSize)
				{
					// The value of this attribute is not read. Its presence only makes the label
					// size come from the base16_text dimension resource.
					mLabelTextSize = Resources.GetDimensionPixelSize(Resource.Dimension.base16_text);
				}
				else if (attr == Resource.Styleable.KeyboardView_popupLayout)
				{
					mPopupLayout = a.GetResourceId(attr, 0);
				}
				else if (attr == Resource.Styleable.KeyboardView_shadowColor)
				{
					mShadowColor = a.GetColor(attr, 0);
				}
				else if (attr == Resource.Styleable.KeyboardView_shadowRadius)
				{
					mShadowRadius = a.GetFloat(attr, 0f);
				}
			}
			// Reads backgroundDimAmount from the theme, with 0.5 when it is not set.
			a = context.ObtainStyledAttributes(Resource.Styleable.Theme);
			mBackgroundDimAmount = a.GetFloat(Resource.Styleable.Theme_backgroundDimAmount, 0.5f);
			a.Recycle();
			mPaint = new Paint
			{
				AntiAlias = true, TextSize = 0,
				TextAlign = Paint.Align.Center,
				Alpha = 255
			};
			mPadding = new Rect(0, 0, 0, 0);
			// The key background's padding becomes the inset used to centre labels and icons in
			// OnBufferDraw.
			mKeyBackground.GetPadding(mPadding);
			// Sets the multi-tap state to "nothing sent yet" (mLastTapTime -1, mLastSentIndex
			// NOT_A_KEY).
			resetMultiTap();
		}

		public void setOnKeyboardActionListener(InputMethodServices.KeyboardView.IOnKeyboardActionListener listener)
		{
			mKeyboardActionListener = listener;
		}

		public void setShowDisabled(bool mShowDisabled)
		{
			this.mShowDisabled = mShowDisabled;
		}

		/// <summary>
		/// Order matters here. The old pressed key is released and pending messages are dropped
		/// before the keys are swapped. Then the layout is redone, a full repaint is forced, the
		/// proximity threshold is recomputed, and any gesture in progress is aborted so it cannot
		/// send a key from the new layout.
		/// </summary>
		public void setKeyboard(Android.InputMethodServices.Keyboard keyboard)
		{
			if (mKeyboard != null)
			{
				showPreview(NOT_A_KEY);
			}
			removeMessages();
			mKeyboard = keyboard;
			var keysLengthLong = mKeyboard.Keys;
			// A snapshot array. Indices from GetNearestKeys and every mCurrentKey-style index
			// refer to positions in it.
			mKeys = keysLengthLong.ToArray();
			RequestLayout();
			mKeyboardChanged = true;
			invalidateAllKeys();
			computeProximityThreshold(keyboard);
			mAbortKey = true;
		}

		public Android.InputMethodServices.Keyboard GetKeyboard()
		{
			return mKeyboard;
		}

		/// <summary>
		/// Returns true and redraws every key only when the keyboard reports that its shift state
		/// actually changed.
		/// </summary>
		public bool setShifted(bool shifted)
		{
			if (mKeyboard != null)
			{
				if (mKeyboard.SetShifted(shifted))
				{
					invalidateAllKeys();
					return true;
				}
			}
			return false;
		}

		public bool isShifted()
		{
			return mKeyboard != null && mKeyboard.IsShifted;
		}

		private ICharSequence adjustCase(ICharSequence label)
		{
			// Uppercases only labels shorter than three characters that start with a lowercase
			// letter. For example "a" becomes "A", while "abc" stays "abc".
			if (mKeyboard.IsShifted && label != null && label.Length() < 3 && Character.IsLowerCase(label.CharAt(0)))
			{
				label = new Java.Lang.String(label.ToString().ToUpper());
			}
			return label;
		}

		/// <summary>
		/// The width is the keyboard's MinWidth plus padding, unless the offered size is less than
		/// that plus 10. Example: MinWidth 1080 with no padding and an offer of 1085 gives 1085
		/// (1085 &lt; 1090), while an offer of 1200 gives 1080.
		/// </summary>
		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			if (mKeyboard == null || mKeyboard.IsDisposed())
			{
				SetMeasuredDimension(PaddingLeft + PaddingRight, PaddingTop + PaddingBottom);
				return;
			}
			int width = mKeyboard.MinWidth + PaddingLeft + PaddingRight;
			if (MeasureSpec.GetSize(widthMeasureSpec) < width + 10)
			{
				width = MeasureSpec.GetSize(widthMeasureSpec);
			}
			SetMeasuredDimension(width, mKeyboard.Height + PaddingTop + PaddingBottom);
		}

		/// <summary>
		/// The threshold is 1.4 times the average of min(width, height) + gap, then squared.
		/// Example: 10 keys of 100x150 with gap 10 give a sum of 1100, an average of 110, times 1.4
		/// is 154, and squared is 23716.
		/// </summary>
		private void computeProximityThreshold(Android.InputMethodServices.Keyboard keyboard)
		{
			if (keyboard == null)
			{
				return;
			}
			InputMethodServices.Keyboard.Key[] keys = mKeys;
			if (keys == null)
			{
				return;
			}
			int length = keys.Length;
			int dimensionSum = 0;
			foreach (InputMethodServices.Keyboard.Key key in keys)
			{
				dimensionSum += Java.Lang.Math.Min(key.Width, key.Height) + key.Gap;
			}
			// With a negative sum or no keys, the previous threshold is kept.
			if (dimensionSum < 0 || length == 0)
			{
				return;
			}
			mProximityThreshold = (int) (dimensionSum*1.4f/length);
			mProximityThreshold *= mProximityThreshold; // Square it
		}

		protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
		{
			base.OnSizeChanged(w, h, oldw, oldh);
			// Dropping the buffer makes the next OnDraw allocate a bitmap that matches the new
			// size.
			mBuffer = null;
		}

		protected override void OnDraw(Canvas canvas)
		{
			base.OnDraw(canvas);
			if (mBuffer != null && mBuffer.IsDisposed())
			{
				mBuffer = null;
			}

			// The buffer is repainted only when something was invalidated, when it is missing, or
			// when the keyboard changed. Otherwise the cached bitmap is copied as is.
			if (mDrawPending || mBuffer == null || mKeyboardChanged)
			{
				OnBufferDraw();
			}
			canvas.DrawBitmap(mBuffer, 0, 0, null);
		}

		/// <summary>
		/// Renders the dirty part of the keyboard into mBuffer. It reallocates the bitmap when it
		/// was disposed, or when the keyboard changed and the size differs, and a keyboard change
		/// also widens the dirty area to the whole view. Each key is then drawn in its own
		/// translated coordinate space.
		/// </summary>
		private void OnBufferDraw()
        {
            if (mBuffer.IsDisposed() || mKeyboardChanged)
            {
                if (mBuffer.IsDisposed() || mKeyboardChanged &&
                    (mBuffer.Width != Width || mBuffer.Height != Height))
                {
                    // Make sure our bitmap is at least 1x1
                    int width = Java.Lang.Math.Max(1, Width);
                    int height = Java.Lang.Math.Max(1, Height);
                    // The bitmap is ARGB_8888 so the transparent clear below leaves real
                    // transparency.
                    mBuffer = Bitmap.CreateBitmap(width, height, Bitmap.Config.Argb8888);
                    mCanvas = new Canvas(mBuffer);
                }
                invalidateAllKeys();
                mKeyboardChanged = false;
            }
            var canvas = mCanvas;
            canvas.Save();
            // Clipping to the union of invalidated areas keeps untouched keys in the buffer as
            // they were.
            canvas.ClipRect(mDirtyRect);
            if (mKeyboard.IsDisposed() || mPadding.IsDisposed() || mPaint.IsDisposed())
            {
                return;
            }
            Paint paint = mPaint;
            Drawable keyBackground = mKeyBackground;
            Drawable enabledBackground = mEnabledBackground;
            Rect clipRegion = mClipRegion;
            Rect padding = mPadding;
            int kbdPaddingLeft = PaddingLeft;
            int kbdPaddingTop = PaddingTop;
            var keys = mKeys;
            InputMethodServices.Keyboard.Key invalidKey = mInvalidatedKey;
            paint.Color = mKeyTextColor;
            paint.TextAlign = Paint.Align.Center;
            bool drawSingleKey = false;
            // When the clip lies within the invalidated key, with 1 px of slack on each side, only
            // that key is drawn and the rest of the loop is skipped.
            if (invalidKey != null &&
                canvas.GetClipBounds(clipRegion))
            {
                if (invalidKey.X + kbdPaddingLeft - 1 <= clipRegion.Left &&
                    invalidKey.Y + kbdPaddingTop - 1 <= clipRegion.Top &&
                    invalidKey.X + invalidKey.Width + kbdPaddingLeft + 1 >= clipRegion.Right &&
                    invalidKey.Y + invalidKey.Height + kbdPaddingTop + 1 >= clipRegion.Bottom)
                {
                    drawSingleKey = true;
                }
            }
			
            // Clears only the clipped area to transparent, so old pixels of the keys being redrawn
            // are wiped before they are painted again.
            canvas.DrawColor(Color.Transparent, PorterDuff.Mode.Clear);
            int keyCount = keys.Length;
            for (int i = 0; i < keyCount; i++)
            {
                InputMethodServices.Keyboard.Key key = keys[i];
                if (drawSingleKey && invalidKey != key)
                {
                    continue;
                }
                string text = null;
                // The first code alone decides the background, label, font and colour of the key.
                int codeKey = key.Codes[0];
                int[] drawableState = key.GetCurrentDrawableState();
                switch (codeKey)
                {
	                case KEYCODE_POSITIVE:
	                    // The positive key is enabled if any of the three flags is set. Its label
	                    // takes Skip first, then Answer, then Continue.
	                    keyBackground = BrandingGradientStateDrawable(mIsAnswerEnabled || mIsSkipEnabled || mIsContinueEnabled, mIsSkipEnabled);
	                    text = mIsSkipEnabled
		                    ? Mobile.Tools.Localized.Practice.Skip
		                    : mIsAnswerEnabled ? Mobile.Tools.Localized.Practice.Answer : 
								Mobile.Tools.Localized.Practice.Continue;
	                        break;
                    case KEYCODE_GIVE_UP: //give_up
	                    keyBackground = ContextCompat.GetDrawable(Context, Resource.Drawable.give_up_key);
	                    text = Mobile.Tools.Localized.Practice.GiveUp;
	                        break;
                    // Enter is enabled only by the answer or skip flag, and always reads Answer.
                    case (int) Keycode.Enter: //enter
	                    keyBackground = BrandingGradientStateDrawable(mIsAnswerEnabled || mIsSkipEnabled,
		                    mIsSkipEnabled);
	                    text = Mobile.Tools.Localized.Practice.Answer;
                        break;
                    default:
	                    keyBackground = mKeyBackground;
	                    break;
                }

                // Applying the key's pressed or checked state lets a StateListDrawable pick its
                // pressed layer.
                keyBackground.SetState(drawableState);
                // A custom label wins. Otherwise the key's own label is used with adjustCase; a
                // key with no label falls through to the icon branch.
                if (text.IsNullOrEmpty())
                {
                    text = key.Label == null ? null : adjustCase(key.Label).ToString();
                }
				
                Rect bounds = keyBackground.Bounds;
                // The shared background is resized only when its bounds differ from the key's
                // size.
                if (key.Width != bounds.Right ||
                    key.Height != bounds.Bottom)
                {
									
                    keyBackground.SetBounds(0, 0, key.Width, key.Height);
                }
                // Moves into the key's coordinate space. The matching negative translate at the
                // end of the loop undoes it.
                canvas.Translate(key.X + kbdPaddingLeft, key.Y + kbdPaddingTop);
                keyBackground.Draw(canvas);
                // Example: a key 100 px tall gets the overlay down to y = 80.
                if (mShowDisabled && !ServiceButtonsKeyCodes.Contains(codeKey))
                {
                    enabledBackground.Bounds = keyBackground.Bounds;
                    enabledBackground.Bounds.Bottom = (int) (enabledBackground.Bounds.Bottom * 0.8);
                    enabledBackground.Draw(canvas);
                }
                if (text != null)
                {
                    // Service labels and multi-character keys with a single code use the label
                    // size. Single characters, or keys with several codes, use the key text size.
                    if (codeKey == KEYCODE_POSITIVE
                        || codeKey == KEYCODE_GIVE_UP)
                    {
                        paint.TextSize = mLabelTextSize;
                        paint.SetTypeface(Utils.FontsUtil.BaufraDemibold);
                    }
                    else if (codeKey == (int) Keycode.Enter)
                    {
                        paint.TextSize = mLabelTextSize;
                        paint.SetTypeface(Utils.FontsUtil.BaufraMedium);
                    }
                    else if (text.Length > 1 && key.Codes.Count < 2)
                    {
                        paint.TextSize = mLabelTextSize;
                        paint.SetTypeface(Utils.FontsUtil.BaufraDemibold);
                    }
                    else
                    {
                        paint.TextSize = mKeyTextSize;
                        paint.SetTypeface(Utils.FontsUtil.BaufraMedium);
                    }
                    paint.SetShadowLayer(mShadowRadius, 0, 0, mShadowColor);
                    // The mode-change key uses the disabled colour and Enter is white. Give-up and
                    // positive are white only while their text is Answer or Continue.
                    if (codeKey == KEYCODE_MODE_CHANGE)
                    {
                        paint.Color = mDisabledKeyColor;
                    }
                    else if (codeKey == (int) Keycode.Enter)
                    {
	                    paint.Color = GetPaintColor(Resource.Color.white);
                    }
                    else if (codeKey == KEYCODE_GIVE_UP ||
                             codeKey == KEYCODE_POSITIVE)
					{
						paint.Color = GetPaintColor(text.Equals(Mobile.Tools.Localized.Practice.Answer) || text.Equals(Mobile.Tools.Localized.Practice.Continue)
							? Resource.Color.white : Resource.Color.black_lighter);
                    }
                    else
                    {
                        paint.Color = mKeyTextColor;
                    }
                    paint.TextAlign = Paint.Align.Center;
                    // X is the centre of the padded key. The baseline is the padded centre plus
                    // (textSize - descent) / 2. Example: height 100, no padding, textSize 40 and
                    // descent 10 give 50 + 15 = 65.
                    canvas.DrawText(text,
                        (key.Width - padding.Left - padding.Right) / 2
                        + padding.Left,
                        (key.Height - padding.Top - padding.Bottom) / 2 +
                        (paint.TextSize - paint.Descent()) / 2 + padding.Top,
                        paint);
                    // Clears the shadow so later keys and icons are not drawn with it.
                    paint.SetShadowLayer(0, 0, 0, Color.Transparent);
                }
                else if (key.Icon != null)
                {
                    // Centres the icon in the padded key. Example: width 100, no padding and an
                    // icon 40 wide give dx = 30.
                    int dx = (key.Width - padding.Left - padding.Right - key.Icon.IntrinsicWidth) / 2
                             + padding.Left;
                    int dy = (key.Height - padding.Top - padding.Bottom - key.Icon.IntrinsicHeight) / 2
                             + padding.Top;
                    canvas.Translate(dx, dy);
                    key.Icon.SetBounds(0, 0, key.Icon.IntrinsicWidth, key.Icon.IntrinsicHeight);
                    // While the shift key is on, its icon is replaced by the white shift drawable
                    // at the same bounds.
                    if (codeKey == KEYCODE_SHIFT && key.On)
                    {
                        mWhiteShift.Bounds = key.Icon.Bounds;
                        mWhiteShift.Draw(canvas);
                    }
                    else
                    {
                        key.Icon.Draw(canvas);
                    }
                    canvas.Translate(-dx, -dy);
                }
                canvas.Translate(-key.X - kbdPaddingLeft, -key.Y - kbdPaddingTop);
            }
            // Resets single-key mode, the pending flag and the dirty rectangle so the next
            // invalidation starts from nothing.
            mInvalidatedKey = null;

            mDrawPending = false;
            mDirtyRect.SetEmpty();
            canvas.Restore();
        }

		/// <summary>
		/// Below API 23 it uses Resources.GetColor; from 23 on it goes through
		/// ContextCompat.GetColor.
		/// </summary>
		private Color GetPaintColor(int id)
		{
			if (Build.VERSION.SdkInt < BuildVersionCodes.M)
			{
				return Context.Resources.GetColor(id);
			}
			else
			{
				return new Color(ContextCompat.GetColor(Context, id));
			}
		}

		/// <summary>
		/// Builds a fresh background for each draw. The default state is a top-to-bottom gradient
		/// inset by 8 dp with 2 dp corners: white when skip is set, otherwise blue at full alpha
		/// when enabled or 0.4 when not. A light-gray pressed layer is added only for enabled keys,
		/// and before the wildcard state, because StateListDrawable uses the first matching state.
		/// </summary>
		private StateListDrawable BrandingGradientStateDrawable(bool keyEnabled, bool skip)
        {
            int cornerRadius = (int) (2 * Resources.DisplayMetrics.Density);
            int layerInset = (int) (8 * Resources.DisplayMetrics.Density);

            GradientDrawable gradientDrawable = new GradientDrawable();
            gradientDrawable.SetCornerRadius(cornerRadius);
            gradientDrawable.SetColors(new[]
            {
                skip
                    ? Color.White.ToArgb()
                    : Mobile.Tools.Colors.Lead.PracticeButtonTopGradientBlue.ToAndroidColor(keyEnabled ? 1.0f : 0.4f)
                        .ToArgb(),
                skip
                    ? Color.White.ToArgb()
                    : Mobile.Tools.Colors.Lead.PracticeButtonBottomGradientBlue.ToAndroidColor(keyEnabled ? 1.0f : 0.4f)
                        .ToArgb()
            });
            gradientDrawable.SetGradientType(GradientType.LinearGradient);
            gradientDrawable.SetOrientation(GradientDrawable.Orientation.TopBottom);

            LayerDrawable topBottomLightGradient = new LayerDrawable(new Drawable[] {gradientDrawable});
            topBottomLightGradient.SetLayerInset(0, layerInset, layerInset, layerInset, layerInset);

            GradientDrawable lightBlueDrawable = new GradientDrawable();
            lightBlueDrawable.SetCornerRadius(cornerRadius);
            lightBlueDrawable.SetColor(Color.LightGray.ToArgb());

            LayerDrawable lightBlue = new LayerDrawable(new Drawable[] {lightBlueDrawable});
            lightBlue.SetLayerInset(0, layerInset, layerInset, layerInset, layerInset);

            StateListDrawable stateListDrawable = new StateListDrawable();

            if (keyEnabled)
            {
                int[] pressedStateSet = new[] { Android.Resource.Attribute.StatePressed };
                stateListDrawable.AddState(pressedStateSet, lightBlue);
            }

            int[] defaultStateSet = StateSet.WildCard.ToArray();
            stateListDrawable.AddState(defaultStateSet, topBottomLightGradient);

            return stateListDrawable;
        }

		/// <summary>
		/// Returns the index of the key containing (x, y), or else the closest candidate within the
		/// threshold, or NOT_A_KEY. When allKeys is non-null it is also filled with candidate codes
		/// ordered by distance.
		/// </summary>
		private int getKeyIndices(int x, int y, Keycode[] allKeys)
		{
			InputMethodServices.Keyboard.Key[] keys = mKeys;
			int primaryIndex = NOT_A_KEY;
			int closestKey = NOT_A_KEY;
			// Starts just above the threshold, so only a candidate within it can become
			// closestKey.
			int closestKeyDist = mProximityThreshold + 1;
			Arrays.Fill(mDistances, int.MaxValue);
			int[] nearestKeyIndices = mKeyboard.GetNearestKeys(x, y);
			int keyCount = nearestKeyIndices.Length;
			for (int i = 0; i < keyCount; i++)
			{
				InputMethodServices.Keyboard.Key key = keys[nearestKeyIndices[i]];
				// Stays 0 when proximity correction is off, so keys that contain the touch all tie
				// at distance 0.
				int dist = 0;
				bool isInside = key.IsInside(x, y);
				if (isInside)
				{
					primaryIndex = nearestKeyIndices[i];
				}
				// Only keys whose first code is above 32 become candidates. A key containing the
				// point always qualifies; others qualify only with proximity correction on and a
				// squared distance under the threshold.
				if (((mProximityCorrectOn
				      && (dist = key.SquaredDistanceFrom(x, y)) < mProximityThreshold)
				     || isInside)
				    && key.Codes[0] > 32)
				{
					// Find insertion point
					int nCodes = key.Codes.Count;
					if (dist < closestKeyDist)
					{
						closestKeyDist = dist;
						closestKey = nearestKeyIndices[i];
					}
					if (allKeys == null) continue;
					// Insertion into sorted order. It finds the first slot with a larger distance,
					// shifts the tail right by nCodes, and writes every code of the key there.
					// Example: distances [5, 9, MAX, ...] and a one-code key at 7 give [5, 7, 9,
					// ...].
					for (int j = 0; j < mDistances.Length; j++)
					{
						if (mDistances[j] <= dist) continue;
						// Make space for nCodes codes
						Array.Copy(mDistances, j, mDistances, j + nCodes,
							mDistances.Length - j - nCodes);
						Array.Copy(allKeys, j, allKeys, j + nCodes,
							allKeys.Length - j - nCodes);
						for (int c = 0; c < nCodes; c++)
						{
							allKeys[j + c] = (Keycode) key.Codes[c];
							mDistances[j + c] = dist;
						}
						break;
					}
				}
			}
			if (primaryIndex == NOT_A_KEY)
			{
				primaryIndex = closestKey;
			}
			return primaryIndex;
		}

		/// <summary>
		/// Keys with text send OnText followed by OnRelease(NOT_A_KEY). Other keys send OnKey with
		/// the nearby codes, then OnRelease. The index and time recorded at the end are what
		/// checkMultiTap compares the next tap against.
		/// </summary>
		private void detectAndSendKey(int index, int x, int y, long eventTime)
		{
			if (index != NOT_A_KEY && index < mKeys.Length)
			{
				InputMethodServices.Keyboard.Key key = mKeys[index];

				if (key.Text != null)
				{

					mKeyboardActionListener.OnText(key.Text);
					mKeyboardActionListener.OnRelease(((Keycode) NOT_A_KEY));
				}
				else
				{
					int code = key.Codes[0];
					Keycode[] codes = new Keycode[MAX_NEARBY_KEYS];
					// Fills the array with NOT_A_KEY so slots that getKeyIndices does not fill
					// read as empty.
					Utils.Utils.Populate(codes, (Keycode) NOT_A_KEY);
					getKeyIndices(x, y, codes);
					// Multi-tap
					if (mInMultiTap)
					{
						// A mTapCount of -1 marks the first tap of a new sequence, which sends
						// code 0 with no delete. A later tap first deletes the previous character.
						// Example: codes [a, b, c] and a second quick tap give Del, then b.
						if (mTapCount != -1)
						{
							mKeyboardActionListener.OnKey(Keycode.Del, KEY_DELETE);
						}
						else
						{
							mTapCount = 0;
						}
						code = key.Codes[mTapCount];
					}
					mKeyboardActionListener.OnKey(((Keycode) code), codes);
					mKeyboardActionListener.OnRelease(((Keycode) code));
				}
				mLastSentIndex = index;
				mLastTapTime = eventTime;
			}
		}

		/// <summary>
		/// Only moves the pressed state. The old key is released (its argument is true when no key
		/// replaces it) and the new key is pressed, each redrawn through invalidateKey. The same
		/// index twice does nothing.
		/// </summary>
		private void showPreview(int keyIndex)
		{
			int oldKeyIndex = mCurrentKeyIndex;
			mCurrentKeyIndex = keyIndex;
			var keys = mKeys;
			if (oldKeyIndex != mCurrentKeyIndex)
			{
				if (oldKeyIndex != NOT_A_KEY && keys.Length > oldKeyIndex)
				{
					var oldKey = keys[oldKeyIndex];
					oldKey.OnReleased(mCurrentKeyIndex == NOT_A_KEY);
					invalidateKey(oldKeyIndex);
				}
				if (mCurrentKeyIndex != NOT_A_KEY && keys.Length > mCurrentKeyIndex)
				{
					var newKey = keys[mCurrentKeyIndex];
					newKey.OnPressed();
					invalidateKey(mCurrentKeyIndex);
				}
			}
		}

		/**
		 * Requests a redraw of the entire keyboard. Calling {@link #invalidate} is not sufficient
		 * because the keyboard renders the keys to an off-screen buffer and an invalidate() only
		 * draws the cached buffer.
		 * @see #invalidateKey(int)
		 */

		public void invalidateAllKeys()
		{
			// Widens the dirty area to the whole view. OnDraw then repaints the buffer because
			// mDrawPending is set.
			mDirtyRect.Union(0, 0, Width, Height);
			mDrawPending = true;
			Invalidate();
		}

		/**
		 * Invalidates a key so that it will be redrawn on the next repaint. Use this method if only
		 * one key is changing it's content. Any changes that affect the position or size of the key
		 * may not be honored.
		 * @param keyIndex index of the key in the attached {@link Keyboard}.
		 * @see #invalidateAllKeys
		 */

		public void invalidateKey(int keyIndex)
		{
			// Indices out of range are ignored. A valid key is recorded as the single invalidated
			// key, its area is added to the dirty rectangle, the buffer is repainted at once, and
			// only that screen area is invalidated.
			if (mKeys == null) return;
			if (keyIndex < 0 || keyIndex >= mKeys.Length)
			{
				return;
			}
			InputMethodServices.Keyboard.Key key = mKeys[keyIndex];
			mInvalidatedKey = key;
			mDirtyRect.Union(key.X + PaddingLeft, key.Y + PaddingTop,
				key.X + key.Width + PaddingLeft, key.Y + key.Height + PaddingTop);
			OnBufferDraw();
			Invalidate(key.X + PaddingLeft, key.Y + PaddingTop,
				key.X + key.Width + PaddingLeft, key.Y + key.Height + PaddingTop);
		}

		/// <summary>
		/// Acts only when a popup layout is set and mCurrentKey is a valid index. If onLongPress
		/// handles the key, the gesture is aborted so the later Up sends nothing.
		/// </summary>
		private bool openPopupIfRequired(MotionEvent me)
		{
			// Check if we have a popup layout specified first.
			if (mPopupLayout == 0)
			{
				return false;
			}
			if (mCurrentKey < 0 || mCurrentKey >= mKeys.Length)
			{
				return false;
			}
			InputMethodServices.Keyboard.Key popupKey = mKeys[mCurrentKey];
			bool result = onLongPress(popupKey);
			if (result)
			{
				mAbortKey = true;
				showPreview(NOT_A_KEY);
			}
			return result;
		}

		/**
		 * Called when a key is long pressed. By default the long press is not handled.
		 * @param popupKey the key that was long pressed
		 * @return true if the long press is handled, false otherwise.
		 */

		protected bool onLongPress(InputMethodServices.Keyboard.Key popupKey)
		{
			// Always returns false here, so openPopupIfRequired returns false and leaves the
			// gesture running.
			return false;
		}

		public override bool OnTouchEvent(MotionEvent me)
		{
			// Convert multi-pointer up/down events to single up/down events to
			// deal with the typical multi-pointer behavior of two-thumb typing

			int pointerCount = me.PointerCount;
			MotionEventActions action = me.Action;
			bool result;
			long now = me.EventTime;

			if (pointerCount != mOldPointerCount)
			{
				// Example: one finger is typing when a second lands. That count change sends an Up
				// at the first finger's last position, which types its key. When the count drops
				// back to one, a Down starts at the remaining pointer.
				if (pointerCount == 1)
				{
					// Send a down event for the latest pointer
					MotionEvent down = MotionEvent.Obtain(now, now, MotionEventActions.Down, me.GetX(),
						me.GetY(), me.MetaState);
					result = onModifiedTouchEvent(down, false);
					down.Recycle();
					// If it's an up action, then deliver the up as well.
					if (action == MotionEventActions.Up)
					{
						result = onModifiedTouchEvent(me, true);
					}
				}
				else
				{
					// Send an up event for the last pointer
					MotionEvent up = MotionEvent.Obtain(now, now, MotionEventActions.Up, mOldPointerX,
						mOldPointerY, me.MetaState);
					result = onModifiedTouchEvent(up, true);
					up.Recycle();
				}
			}
			else
			{
				if (pointerCount == 1)
				{
					result = onModifiedTouchEvent(me, false);
					// Saved so a synthetic Up can be placed where the single pointer last was.
					mOldPointerX = me.GetX();
					mOldPointerY = me.GetY();
				}
				else
				{
					// Don't do anything when 2 pointers are down and moving.
					result = true;
				}
			}
			// Remembered so the next event can tell whether the pointer count changed.
			mOldPointerCount = pointerCount;

			return result;
		}

		/// <summary>
		/// Converts to coordinates relative to the keyboard, with padding removed.
		/// </summary>
		private bool onModifiedTouchEvent(MotionEvent me, bool possiblePoly)
		{
			int touchX = (int) me.GetX() - PaddingLeft;
			int touchY = (int) me.GetY() - PaddingTop;
			// The vertical correction is added unless the touch lies above -mVerticalCorrection.
			if (touchY >= -mVerticalCorrection)
				touchY += mVerticalCorrection;
			MotionEventActions action = me.Action;
			long eventTime = me.EventTime;
			if (mKeyboard.IsDisposed()) return true;
			// Looked up before the action is checked. Passing null skips filling the sorted code
			// list.
			int keyIndex = getKeyIndices(touchX, touchY, null);
			// Track the last few movements to look for spurious swipes.
			if (mAbortKey &&
			    action != MotionEventActions.Down && action != MotionEventActions.Cancel &&
			    action != MotionEventActions.Up)
			{
				// While aborted, moves are swallowed; only Down, Up and Cancel go on.
				return true;
			}

			switch (action)
			{
				// Resets all tracking for a new gesture, updates multi-tap state, and reports
				// OnPress with the key's first code, or 0 when off any key.
				case MotionEventActions.Down:
					mAbortKey = false;
					mLastCodeX = touchX;
					mLastCodeY = touchY;
					mLastKeyTime = 0;
					mCurrentKeyTime = 0;
					mLastKey = NOT_A_KEY;
					mCurrentKey = keyIndex;
					mDownKey = keyIndex;
					mDownTime = me.EventTime;
					mLastMoveTime = mDownTime;
					checkMultiTap(eventTime, keyIndex);
					mKeyboardActionListener.OnPress((Keycode) (keyIndex != NOT_A_KEY
						? mKeys[keyIndex].Codes[0]
						: 0));
					// A repeatable key is sent at once and again by the timer. If sending it
					// aborted the gesture, the repeat and long-press setup stop here.
					if (mCurrentKey >= 0 && mKeys[mCurrentKey].Repeatable)
					{
						mRepeatKeyIndex = mCurrentKey;
						Message msg = handler.ObtainMessage(MSG_REPEAT);
						handler.SendMessageDelayed(msg, REPEAT_START_DELAY);
						repeatKey();
						// Delivering the key could have caused an abort
						if (mAbortKey)
						{
							mRepeatKeyIndex = NOT_A_KEY;
							break;
						}
					}
					if (mCurrentKey != NOT_A_KEY)
					{
						Message msg = handler.ObtainMessage(MSG_LONGPRESS, me);
						handler.SendMessageDelayed(msg, LONGPRESS_TIMEOUT);
					}
					showPreview(keyIndex);
					break;
				// Tracks how long the finger stays on each key. These times feed the debounce on
				// Up.
				case MotionEventActions.Move:
					bool continueLongPress = false;
					if (keyIndex != NOT_A_KEY)
					{
						if (mCurrentKey == NOT_A_KEY)
						{
							mCurrentKey = keyIndex;
							mCurrentKeyTime = eventTime - mDownTime;
						}
						else
						{
							// Staying on the same key keeps the pending long press. Moving to
							// another key switches keys only when no key is repeating.
							if (keyIndex == mCurrentKey)
							{
								mCurrentKeyTime += eventTime - mLastMoveTime;
								continueLongPress = true;
							}
							else if (mRepeatKeyIndex == NOT_A_KEY)
							{
								resetMultiTap();
								mLastKey = mCurrentKey;
								mLastCodeX = mLastX;
								mLastCodeY = mLastY;
								mLastKeyTime =
									mCurrentKeyTime + eventTime - mLastMoveTime;
								mCurrentKey = keyIndex;
								mCurrentKeyTime = 0;
							}
						}
					}
					// Any change cancels the pending long press, and a new one starts if the
					// finger is over a key.
					if (!continueLongPress)
					{
						// Cancel old longpress
						handler.RemoveMessages(MSG_LONGPRESS);
						// Start new longpress if key has changed
						if (keyIndex != NOT_A_KEY)
						{
							Message msg = handler.ObtainMessage(MSG_LONGPRESS, me);
							handler.SendMessageDelayed(msg, LONGPRESS_TIMEOUT);
						}
					}
					showPreview(mCurrentKey);
					mLastMoveTime = eventTime;
					break;
				// Folds the final stretch of time into the current key, or switches to keyIndex if
				// the finger moved.
				case MotionEventActions.Up:
					removeMessages();
					if (keyIndex == mCurrentKey)
					{
						mCurrentKeyTime += eventTime - mLastMoveTime;
					}
					else
					{
						resetMultiTap();
						mLastKey = mCurrentKey;
						mLastKeyTime =
							mCurrentKeyTime + eventTime - mLastMoveTime;
						mCurrentKey = keyIndex;
						mCurrentKeyTime = 0;
					}
					// Example: mLastKeyTime 200 ms and mCurrentKeyTime 30 ms (under 70) make the
					// previous key and its coordinates the ones sent.
					if (mCurrentKeyTime < mLastKeyTime && mCurrentKeyTime < DEBOUNCE_TIME &&
					    mLastKey != NOT_A_KEY)
					{
						mCurrentKey = mLastKey;
						touchX = mLastCodeX;
						touchY = mLastCodeY;
					}
					showPreview(NOT_A_KEY);
					Arrays.Fill(mKeyIndices, NOT_A_KEY);
					// If we're not on a repeating key (which sends on a DOWN event)
					if (mRepeatKeyIndex == NOT_A_KEY && !mAbortKey)
					{
						// Repeatable keys were already sent on Down and by the timer, so they are
						// not sent again here.
						detectAndSendKey(mCurrentKey, touchX, touchY, eventTime);
					}
					invalidateKey(keyIndex);
					mRepeatKeyIndex = NOT_A_KEY;
					break;
				// Drops pending messages, aborts the gesture and releases the pressed key without
				// sending anything.
				case MotionEventActions.Cancel:
					removeMessages();
					mAbortKey = true;
					showPreview(NOT_A_KEY);
					invalidateKey(mCurrentKey);
					break;
			}
			// Becomes mLastCodeX/Y if the next move switches keys.
			mLastX = touchX;
			mLastY = touchY;
			return true;
		}

		/// <summary>
		/// Sends mCurrentKey using the repeat key's top-left corner as the touch point. It always
		/// returns true, so the timer keeps rescheduling.
		/// </summary>
		private bool repeatKey()
		{
			InputMethodServices.Keyboard.Key key = mKeys[mRepeatKeyIndex];
			detectAndSendKey(mCurrentKey, key.X, key.Y, mLastTapTime);
			return true;
		}

		/// <summary>
		/// Drops pending messages and the off-screen buffer. The next OnDraw rebuilds the buffer.
		/// </summary>
		public void closing()
		{
			removeMessages();
			mBuffer = null;
			mCanvas = null;
		}

		private void removeMessages()
		{
			handler.RemoveMessages(MSG_REPEAT);
			handler.RemoveMessages(MSG_LONGPRESS);
			handler.RemoveMessages(MSG_SHOW_PREVIEW);
		}

		public void OnDetachedFromWindow()
		{
			// Calls the base method first, then closing to drop messages and the buffer.
			base.OnDetachedFromWindow();
			closing();
		}

		/// <summary>
		/// Puts multi-tap state back to "nothing sent": no last key, tap count 0, last tap time -1.
		/// </summary>
		private void resetMultiTap()
		{
			mLastSentIndex = NOT_A_KEY;
			mTapCount = 0;
			mLastTapTime = -1;
			mInMultiTap = false;
		}

		/// <summary>
		/// For a key with several codes, a tap within 800 ms on the last sent key advances
		/// mTapCount cyclically (3 codes: 2 becomes 0). Any other tap sets it to -1 to start a
		/// sequence. For single-code keys the state resets once the interval has passed or the key
		/// differs.
		/// </summary>
		private void checkMultiTap(long eventTime, int keyIndex)
		{
			if (keyIndex == NOT_A_KEY)
			{
				return;
			}
			InputMethodServices.Keyboard.Key key = mKeys[keyIndex];
			if (key.Codes.Count > 1)
			{
				mInMultiTap = true;
				if (eventTime < mLastTapTime + MULTITAP_INTERVAL
				    && keyIndex == mLastSentIndex)
				{
					mTapCount = (mTapCount + 1) % key.Codes.Count;
					return;
				}
				mTapCount = -1;
				return;
			}
			if (eventTime > mLastTapTime + MULTITAP_INTERVAL || keyIndex != mLastSentIndex)
			{
				resetMultiTap();
			}
		}
	}
}
