/*
 * Static helpers shared by Android screens: string and array extensions, connectivity and storage
 * checks, mapping asset paths to drawable resource ids, unit and screen-metric conversions,
 * keyboard, clipboard and store links. Most dialog helpers build a non-cancelable AlertDialog with
 * CreateDialog and then pass it to AdjustDialogStyleAndShow. That method styles whichever buttons
 * exist and shows the dialog only while the activity is alive; helpers that may run off the main
 * thread wrap this in RunOnUiThread. A reflection-based Cast helper and a lazily initialised
 * text-to-speech wrapper follow the static class.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.IO;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Views.InputMethods;
using Android.Graphics.Drawables.Shapes;
using Android.Support.V4.Widget;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Widget;
using Android.Speech.Tts;

using SolvoVia.UserData;
using static SolvoVia.UserData.GooglePlayPurchase;

using MobileBackend;
using Plugin.InAppBilling.Abstractions;

using Java.Util;
using Java.Lang;
using Mobile.Tools;
using Java.IO;
using SolvoVia.Common;
using Microsoft.AppCenter.Crashes;
using static Mobile.Tools.Localized;
using Mobile.Core.Tools;
using Android.Core.Sources.Utils.Extension;
using Android.Core;

using AlertDialog = Android.App.AlertDialog;

namespace Android.Core.Sources.Utils
{
	public static class Utils
	{
		/// <summary>
		/// Every slot receives the same value; for reference types that means the same shared
		/// instance, and an empty array is left unchanged.
		/// </summary>
		public static void Populate<T>(this T[] arr, T value)
		{
			for (int i = 0; i < arr.Length; i++) {
				arr [i] = value;
			}
		}

		/// <summary>
		/// Only the first ordinal match is replaced: "a-b-c" with "-" → "+" gives "a+b-c". An empty
		/// search string matches at 0, so replace is prepended.
		/// </summary>
		public static string ReplaceFirst(this string text, string search, string replace)
		{
			int pos = text.IndexOf(search, StringComparison.Ordinal);
			if (pos < 0) {
				return text;
			}
			return text.Substring(0, pos) + replace + text.Substring(pos + search.Length);
		}

		/// <summary>
		/// Marking every touch as handled keeps touches from passing through this view to what lies
		/// behind it, for example under an overlay.
		/// </summary>
		public static void ConsumeAllClicks(this View rootView)
		{
			rootView.Touch += (s, e) => {
				e.Handled = true;
			};
		}

		/// <summary>
		/// Returns true when any network whose type name is WIFI or MOBILE (case-insensitive) is
		/// connected or connecting; a null context gives false.
		/// </summary>
		public static bool HasNetworkConnection(Context c)
		{
			bool haveConnectedWifi = false;
			bool haveConnectedMobile = false;
			NetworkInfo[] netInfo = null;

			if (c == null) {
				return false;
			}

			try {
				ConnectivityManager cm = (ConnectivityManager)c.GetSystemService(Context.ConnectivityService);
				netInfo = cm.GetAllNetworkInfo();
				if (netInfo != null && netInfo.Length != 0) {
					foreach (NetworkInfo ni in netInfo) {
						if (ni != null && ni.TypeName != null && ni.TypeName.Equals("WIFI", StringComparison.InvariantCultureIgnoreCase)) {
							if (ni.IsConnectedOrConnecting) {
								haveConnectedWifi = true;
							}
						}
						if (ni != null && ni.TypeName != null && ni.TypeName.Equals("MOBILE", StringComparison.InvariantCultureIgnoreCase)) {
							if (ni.IsConnectedOrConnecting) {
								haveConnectedMobile = true;
							}
						}
					}
				}
			} catch (System.Exception e) {
				// If the scan fails after the network list was read, the device is treated as
				// connected rather than offline.
				if (netInfo != null && netInfo.Length != 0) {
					haveConnectedWifi = true;
					haveConnectedMobile = true;
				}

			}
			return haveConnectedWifi || haveConnectedMobile;
		}

		public static int GetDrawableIdByName(Context c, string name)
		{
			return c.Resources.GetIdentifier(name, "drawable", c.PackageName);
		}

		/// <summary>
		/// Example: "Images/Covers/my-book_wizard" becomes "cover_my_book_wizard", then
		/// "cover_my_book", and "book_my_book" when forWizard or foregrndBook is set. A result of 0
		/// means no such drawable.
		/// </summary>
		public static int BookCoverImagePathToDrawableId(Context c, string path, bool foregrndBook = false, bool forWizard = false)
		{
			path = path.
						Replace("Images/Covers/", "cover_").
						Replace("-", "_");

			path = path.Replace("_wizard", "");

			if (forWizard || foregrndBook) {
				path = path.Replace("cover_", "book_");
			}

			int res = GetDrawableIdByName(c, path);

			if (res == 0) {
				System.Console.WriteLine("Missing resource file: " + path);
			}

			return res;
		}

		public static int ImagePathToDrawableId(Context c, string path)
		{
			// Only the last path segment is kept, with dashes turned into underscores, since
			// resource names cannot contain "-": "Images/Icons/star-big" gives "star_big".
			string resourceName = path.Split('/').Last().Replace("-", "_");

			int res = GetDrawableIdByName(c, resourceName);

			if (res == 0) {
				System.Console.WriteLine("Missing resource file: " + path);
			}

			return res;
		
		}

		public static long DateTimeToMillis(DateTime date)
		{

			// A DateTime of Unspecified kind is treated as local time by ToUniversalTime before
			// the epoch offset is taken.
			DateTime utcTime = date.ToUniversalTime();

			DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

			// Fractional milliseconds are dropped by the cast to long.
			return (long) utcTime.Subtract(epoch).TotalMilliseconds;
		}

		/// <summary>
		/// The pixel value is truncated: 16 dp at density 2.625 gives 42 px.
		/// </summary>
		public static int DpToPx(Context c, int dp)
		{
			return (int) TypedValue
				.ApplyDimension(ComplexUnitType.Dip, dp, c.Resources.DisplayMetrics);
		}

		public static void RefreshSegmentText(Sources.Widgets.SegmentedControlButton button)
		{
			// Clearing the text and setting it back makes the button process a text change even
			// though the final text is the same.
			var text = button.Text;
			button.Text = "";
			button.Text = text;
		}

		public static void AdjustDialogStyleAndShow(this AlertDialog dialog, Activity activity)
		{
			// The null checks let the method style dialogs that lack either button.
			var pos_button = dialog.GetButton((int)DialogButtonType.Positive);
			var neg_button = dialog.GetButton((int)DialogButtonType.Negative);
			var txtColor = dialog.Context.Resources.GetColor(Resource.Color.alert_button_text);
            if (pos_button != null)
            {
                pos_button.SetTextColor(txtColor);
                FontsUtil.applyCustomFont(pos_button, FontsUtil.BaufraMedium);
            }
            if (neg_button != null)
            {
                neg_button.SetTextColor(txtColor);
				FontsUtil.applyCustomFont(neg_button, FontsUtil.BaufraMedium);
			}
			// Showing a dialog on a finishing or destroyed activity is rejected by the window
			// manager, so in that case the dialog is styled but never shown.
			if(!activity.IsFinishing && !activity.IsDestroyed)
				dialog.Show();
		}

		public static void ShowErrorDlg(string msg, Activity ctx)
		{
			// The OK handler is empty because a button click dismisses an AlertDialog on its own;
			// SetCancelable(false) means back or an outside tap cannot close it.
			AdjustDialogStyleAndShow(new AlertDialog.Builder(ctx)
				.SetTitle(FontsUtil.getFontStyledString(Localized.Common.Alert.Error, FontsUtil.BaufraDemibold)).SetMessage(msg)
				.SetPositiveButton(CommonResources.ButtonText.Ok, (a, b) => { })
				.SetCancelable (false).Create(), ctx);
		}

		public static void ChangeLocale(Context ctx, Locale locale)
		{
			var config = ctx.Resources.Configuration;
			var dm = ctx.Resources.DisplayMetrics;
			// Both the process-wide Java default locale and this context's resource configuration
			// are changed, so later Locale.Default lookups follow the new locale too.
			Locale.Default = locale;
			config.Locale = locale;
			ctx.Resources.UpdateConfiguration(config, dm);
		}

		public static void PrintCertHashKey(Context c)
		{
			try
			{
				PackageInfo info = c.PackageManager.GetPackageInfo(c.PackageName, PackageInfoFlags.Signatures);
				foreach (Signature signature in info.Signatures)
				{
					// A digest is computed for each signing certificate; "SHA" selects SHA-1, and
					// the Base64 result is written to the info log.
					Java.Security.MessageDigest md = Java.Security.MessageDigest.GetInstance("SHA");
					md.Update(signature.ToByteArray());
					Log.Info("Utils", "KeyHash: " + Android.Util.Base64.EncodeToString(md.Digest(), Base64Flags.Default));
				}
			} catch (PackageManager.NameNotFoundException e)
			{
				Log.Error("Utils", e.ToString());
			} catch (Java.Security.NoSuchAlgorithmException e)
			{
				Log.Error("Utils", e.ToString());
			}
		}

		public static string GetAppLabel(Context context)
		{
			var pm = context.PackageManager;
			ApplicationInfo ai = null;
			try
			{
				ai = pm.GetApplicationInfo(context.ApplicationInfo.PackageName, 0);
			}
			catch(PackageManager.NameNotFoundException e)
			{
				// Ignore
			}
			// "Unknown" is returned when the package lookup fails.
			return ai == null ? "Unknown" : pm.GetApplicationLabel(ai);
		}

		public static bool Is480_800(Context c)
		{
			// These flags come from boolean resources, so the platform's resource qualifiers
			// decide them for the current screen.
			return c.Resources.GetBoolean(Resource.Boolean.screen_480);
		}


		public static bool IsSw600(Context c)
		{
			return c.Resources.GetBoolean(Resource.Boolean.screen_600);
		}

		public static bool IsSw720(Context c)
		{
			return c.Resources.GetBoolean(Resource.Boolean.screen_720);
		}

		public static bool IsTablet(Context c)
		{
			// A device counts as a tablet when either the sw600 or the sw720 flag is set.
			return IsSw600(c) || IsSw720(c);
		}

        public static bool IsValidEmail(string email)
        {
            if (TextUtils.IsEmpty(email))
            {
                return false;
            }

            // Null or empty input returns false before the platform email pattern is tried, and
            // the pattern has to match the whole string.
            return Patterns.EmailAddress.Matcher(email).Matches();
        }

        /// <summary>
        /// The url parameter is used as the single recipient address; the message/rfc822 type
        /// limits the chooser to email apps, and when none is installed a toast appears instead.
        /// </summary>
        public static void SendEmail(Context c, string url)
        {
            Intent i = new Intent(Intent.ActionSend);
            i.SetType("message/rfc822");
            i.PutExtra(Intent.ExtraEmail, new string[] { url });
            i.PutExtra(Intent.ExtraSubject, "Hello Support");
            try
            {
                c.StartActivity(i);
            }
            catch (ActivityNotFoundException ex)
            {
                Toast.MakeText(c, Localized.Common.Error.NoEmailApps, ToastLength.Short).Show();
            }
        }

        #region Movement

        public static void OpenBrowser(Context c, string url)
        {
            Intent i = new Intent(Intent.ActionView, Android.Net.Uri.Parse(url));
            // Nothing is caught here, so an exception from StartActivity reaches the caller.
            c.StartActivity(i);
        }

        #endregion Movement

        public static void CopyToClipBoard(Context c, string text)
        {
            Android.Content.ClipboardManager clipBoard = (Android.Content.ClipboardManager)c.GetSystemService(Context.ClipboardService);
            var clip = ClipData.NewPlainText("Copied Text", text);
            // Assigning PrimaryClip replaces whatever the clipboard held, using the label "Copied
            // Text".
            clipBoard.PrimaryClip = clip;
        }

        public static int GetOsApiVersion()
        {
            return (int)Android.OS.Build.VERSION.SdkInt;
        }

        public static void HideKeyboard(this View view, bool clearFocus = false)
        {
            if (view == null) {
                return;
            }

            if (clearFocus) {
                view.ClearFocus();
            }
            // The window token ties the request to the view's window, so the view must be attached
            // for the keyboard to hide.
            InputMethodManager imm = (InputMethodManager)view.Context.GetSystemService(Context.InputMethodService);
            imm.HideSoftInputFromWindow(view.WindowToken, HideSoftInputFlags.None);
        }

        public static void ShowSoftKeyboard(View view)
        {
            if (view == null) {
                return;
            }

            var imm = (InputMethodManager)view.Context.GetSystemService(Context.InputMethodService);
            // Implicit marks the request as not started directly by the user.
            imm.ShowSoftInput(view, Android.Views.InputMethods.ShowFlags.Implicit);
        }


        public static void OpenMarketActivity(Context c)
        {

            var appPackageName = c.PackageName;

            try
            {
                c.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse("market://details?id=" + appPackageName)));
            }
            catch (System.Exception e)
            {
                c.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse("https://play.google.com/store/apps/details?id=" + appPackageName)));
            }
        }

	    public static StoreData PurchaseToStoreData(Context context, InAppBillingPurchase p, string signature)
	    {
		    // purchaseTime holds .NET ticks (100-ns units since year 1) of the UTC transaction
		    // date, not Unix milliseconds, and the purchase state enum is passed as its integer
		    // value.
		    return new StoreData(
			    context.PackageName,
			    orderId: p.Id,
			    productId: p.ProductId,
			    developerPayload: p.Payload,
			    purchaseTime: p.TransactionDateUtc.Ticks,
			    purchaseState: (int)p.State,
			    purchaseToken: p.PurchaseToken,
			    signature: signature);
	    }

		public static AlertDialog HandleManagedErrorAndCreateDialog(Context ctx, System.Exception exception, EventHandler<DialogClickEventArgs> positiveHandler, string positiveButtonText)
		{
			// TrySendReport also sends a crash report when the handler asks for one, so building
			// this dialog can have that side effect.
			var mesageStr = exception.TrySendReport();
			var titleStr = Localized.Common.Alert.Error;
			return CreateDialog(ctx, titleStr, mesageStr, positiveHandler, positiveButtonText);
		}

		#region DLG

		public static void ShowExceptionHandledDlg(System.Exception e, Activity c)
		{
			if (c == null) {
				return;
			}
			// Only one level of wrapping is removed: the inner exception is used when present,
			// otherwise the exception itself.
			System.Exception javaException = e.InnerException ?? e;
			var dialog = HandleManagedErrorAndCreateDialog(c, javaException, null, CommonResources.ButtonText.Ok);
			AdjustDialogStyleAndShow(dialog, c);
		}

		public static void ShowServerExceptionDialog(System.Exception e, Activity c)
		{
			if (c == null) {
				return;
			}
            // A fixed no-connection message is shown whatever e contains.
            AdjustDialogStyleAndShow(CreateDialog(c, Localized.Common.Alert.Error, Localized.Common.Error.NoConnection,
				null, CommonResources.ButtonText.Ok), c);
		}

		public static AlertDialog CreateDialog(Context ctx, string title, string message,
			EventHandler<DialogClickEventArgs> positiveHandler, string positiveButtonText,
			EventHandler<DialogClickEventArgs> negativeHandler, string negativeButtonText)
		{
			// Both overloads create non-cancelable dialogs, so the user has to press a button; the
			// caller is responsible for showing the dialog.
			return new AlertDialog.Builder(ctx)
				.SetTitle(FontsUtil.getFontStyledString(title, FontsUtil.BaufraDemibold)).SetMessage(message)
					.SetPositiveButton(positiveButtonText, positiveHandler)
					.SetNegativeButton(negativeButtonText, negativeHandler)
						.SetCancelable (false).Create();
		}

		public static AlertDialog CreateDialog(Context ctx, string title, string message,
			EventHandler<DialogClickEventArgs> positiveHandler, string positiveButtonText)
		{
			return new AlertDialog.Builder(ctx)
				.SetTitle(FontsUtil.getFontStyledString(title, FontsUtil.BaufraDemibold)).SetMessage(message)
					.SetPositiveButton(positiveButtonText, positiveHandler)
									.SetCancelable (false).Create();
		}

		#endregion

        public static void PrintListToLog(IEnumerable items)
        {
            if (items == null)
            {
                // A null sequence logs a single marker line instead of throwing.
                Android.Util.Log.Debug("Utils.PrintListToLog", "## List is NULL");
                return;
            }

			foreach (var item in items)
			{
                Android.Util.Log.Debug("Utils.PrintListToLog", "## " + item);
            }

        }

		/// <summary>
		/// Background callbacks are cleared recursively so drawables no longer hold references to
		/// the views, and then children are detached.
		/// </summary>
		public static void UnbindDrawables(View view)
		{
			if (view == null)
			{
				return;
			}

			if (view.Background != null)
			{
				view.Background.SetCallback(null);
			}

			var group = view as ViewGroup;

			// AdapterView is skipped because its children belong to the adapter and RemoveAllViews
			// is unsupported on it.
			if ( group != null && !(view is AdapterView))
			{
				for (int i = 0; i < group.ChildCount; i++)
				{
					UnbindDrawables(group.GetChildAt(i));
				}
				group.RemoveAllViews();
			}
		}

		public static int GetActionBarHeight(Context ctx)
		{
			var tv = new TypedValue();
			int actionBarHeight = 0;
			// Returns 0 when the theme does not define actionBarSize; otherwise the complex
			// dimension is converted to pixels for this display.
			if (ctx.Theme.ResolveAttribute(Android.Resource.Attribute.ActionBarSize, tv, true))
			{
				actionBarHeight = TypedValue.ComplexToDimensionPixelSize(tv.Data, ctx.Resources.DisplayMetrics);
			}
			return actionBarHeight;
		}

		public static void CheckForMemmoryPressure(float threshold = 0.75f)
		{
			var runtime = Java.Lang.Runtime.GetRuntime();
			// Example: total 160 MB, free 10 MB and max 192 MB give 150/192 ≈ 0.78, which exceeds
			// the default 0.75 and triggers the pressure signal and a managed GC.
			var usageRatio = (double) (runtime.TotalMemory() - runtime.FreeMemory()) / runtime.MaxMemory();
			if (usageRatio > threshold)
			{
				MemoryPressureMonitor.ForceMemoryPressure();
				GC.Collect();
			}
		}

		public static long FreeSpaceAvailable()
		{
			// Measures the usable bytes on the volume that holds the app's external files
			// directory.
			var path = new Java.IO.File(Android.App.Application.Context.GetExternalFilesDir(null).AbsoluteFile.ToString());
			return path.UsableSpace;
		}

		public static long SpaceAvailableAfterDw(long neededSpace)
		{
			// A negative result is the shortfall: 100 MB free and 150 MB needed give -50 MB.
			return FreeSpaceAvailable() - neededSpace;
		}

		public static string CurrencyCodeToSymbol(string currCode)
		{
			// The process-wide default locale is switched to UK before the lookup, so the symbol
			// reflects that locale and the change stays in effect afterwards; a code that is not a
			// valid ISO 4217 currency makes GetInstance throw.
			Locale.Default = Locale.Uk;
			var cur = Currency.GetInstance(currCode);
			return cur.Symbol;
		}

		public static void HandleNotEnoughSpace(Activity c, long spaceNeeded, bool shouldFinish = false)
		{
			// RunOnUiThread lets download code running on worker threads call this.
			c.RunOnUiThread( () => {
				AdjustDialogStyleAndShow(CreateDialog(c, Localized.FirstLaunch.Downloading.NotEnoughSpace,
					Localized.FirstLaunch.Downloading.AdditionalSpaceNeeded(System.Math.Round(spaceNeeded / 1024.0 / 1024, 2)),
					(a, b) => {
						if(shouldFinish)
						{
							c.Finish();
						}
					}, 
					Localized.Common.Button.Ok), c);
			});
		}

		public static int GetScreenWidth(Activity c)
		{
			var screenDimen = GetScreenDimens(c);
			return screenDimen[0];
		}

		public static int[] GetScreenDimens(Activity c)
		{
			// GetSize reports the application display area in pixels, returned as [width, height].
			var display = c.WindowManager.DefaultDisplay;
			var size = new Android.Graphics.Point();
			display.GetSize(size);
			return new int[] { size.X, size.Y };
		}

		public static float GetScreenDensity(Context c)
		{
			return c.Resources.DisplayMetrics.Density;
		}

		public static bool IsQuadHD(Context c)
		{
			// A density of 4 or more is the xxxhdpi bucket.
			return GetScreenDensity(c) >= 4f;
		}

		public static void HandleNoConnection(Activity a, bool mustFinish, string customMessage = null)
		{
			// A null or empty customMessage falls back to the standard check-connection text.
			string msg = customMessage.IsNullOrEmpty() ? Localized.FirstLaunch.Downloading.CheckConnection : customMessage;

			a.RunOnUiThread(() => {
				AdjustDialogStyleAndShow(CreateDialog(a, Localized.Common.Error.NoConnection,
					msg,
					(sender, args) =>
				{
					if (mustFinish)
					{
                        a.Finish();
                    }
				},
					Localized.Common.Button.Ok), a);
			});
		}

		public static void RetryNoConnection(Activity a, System.Action onRetryClick)
		{
			a.RunOnUiThread(() => {
				AdjustDialogStyleAndShow(CreateDialog(a, Localized.Common.Error.NoConnection,
				 Localized.FirstLaunch.Downloading.CheckConnection,
					(sender, args) =>
					{
						// Retry only invokes the callback; a null callback makes it a plain
						// dismiss.
						onRetryClick?.Invoke();
					},
					Localized.Common.Button.Retry,
					(sender, args) =>
					{
						// Exit kills the current process at once, without finishing activities or
						// running their lifecycle callbacks.
						Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
					},
					Localized.Common.Button.Exit), a);
			});
		}

		public static void DeleteFile(string path)
		{
			try
			{
				// Any failure to delete is swallowed, so callers get no signal when the file
				// remains.
				System.IO.File.Delete(path);
			}
			catch (System.Exception e)
			{
				
			}
		}

		public static void AdjustSearchViewTextSize(Android.Support.V7.Widget.SearchView serachView)
		{
			// The search view's inner text field is found by its support-library id so the custom
			// font and size can be applied to it.
			Android.Support.V7.Widget.SearchView.SearchAutoComplete autoCompleteText = (Android.Support.V7.Widget.SearchView.SearchAutoComplete)serachView.FindViewById(Resource.Id.search_src_text);
			FontsUtil.applyCustomFont(autoCompleteText, FontsUtil.BaufraDemibold);
			FontsUtil.ApplyFontSize(autoCompleteText, Resource.Dimension.registr_text_medium_small);
		}

		public static void UpdateActionbarBackArrowVisibility(AppCompatActivity a, bool visible)
		{
			// Does nothing for a null activity or one without a support action bar; otherwise both
			// the up arrow and the home icon follow the visible flag.
			if (a?.SupportActionBar == null) {
				return;
			}
			a.SupportActionBar.SetDisplayHomeAsUpEnabled(visible);
			a.SupportActionBar.SetDisplayShowHomeEnabled(visible);
		}

		/// <summary>
		/// Determines whether it is safe to load content into this Activity,
		/// or whether it has been destroyed.
		/// </summary>
		/// <returns><c>true</c> if this instance is destroyed.</returns>
		public static bool IsActivityDestroyed(InitializerActivity a)
		{
			if (a == null || a.IsFinishing)
			{
				return true;
			}
			// IsDestroyed exists only from API 17, so older devices rely on the activity's own
			// WasDestroyed flag.
			if ((int)Build.VERSION.SdkInt < 17)
			{
				return a.WasDestroyed;
			}
			return a.IsDestroyed;
		}

		public static bool IsLollipopOrAbove()
		{
			// API level 21 is Android 5.0 Lollipop.
			return (int)Build.VERSION.SdkInt >= 21;
		}

		/// <summary>
		/// Picks an image bucket from density and the tablet flag: density 2.625 on a phone gives
		/// ANDROID_XHDPI. A null context gives MDPI, and densities below 1.5 land in the HDPI
		/// bucket as well.
		/// </summary>
		public static ImageResolution GetDeviceScreenResulotion(Context ctx)
		{
			if (ctx == null)
			{
				return ImageResolution.ANDROID_MDPI;
			}

			var dnesity = ctx.Resources.DisplayMetrics.Density;
			var isTablet = IsTablet(ctx);

			if (dnesity >= 4)
			{
				return isTablet ? ImageResolution.ANDROID_XXXHDPI_TABLET : ImageResolution.ANDROID_XXXHDPI;
			}
			if (dnesity >= 3)
			{
				return isTablet ? ImageResolution.ANDROID_XXHDPI_TABLET : ImageResolution.ANDROID_XXHDPI;
			}
			if (dnesity >= 2)
			{
				return isTablet ? ImageResolution.ANDROID_XHDPI_TABLET : ImageResolution.ANDROID_XHDPI;
			}
			if (dnesity >= 1.5)
			{
				return isTablet ? ImageResolution.ANDROID_HDPI_TABLET : ImageResolution.ANDROID_HDPI;
			}
			else
			{
				return isTablet ? ImageResolution.ANDROID_HDPI_TABLET : ImageResolution.ANDROID_HDPI;
			}
		}
    }

    public static class ObjectTypeHelper
    {
        /// <summary>
        /// Reads a public property named "Instance" through reflection; a missing property or a
        /// value that is not a T gives null.
        /// </summary>
        public static T Cast<T>(this Java.Lang.Object obj) where T : class
        {
            var propInfo = obj.GetType().GetProperty("Instance");
            return propInfo == null ? null : propInfo.GetValue(obj, null) as T;
        }
    }

    /// <summary>
    /// The speech engine is created on the first Speak call and initialises asynchronously, so the
    /// text is kept in toSpeak and spoken by OnInit. Later calls speak at once, and Flush drops
    /// anything still queued.
    /// </summary>
    public class TextToSpeeh : Java.Lang.Object, Mobile.Tools.ITextToSpeech, TextToSpeech.IOnInitListener
    {
        Context _context;

        public TextToSpeeh(Context context)
        {
            _context = context;
        }

        const float SPEECH_RATE = 1f;
        TextToSpeech speaker;
        string toSpeak;

        public Java.Util.Locale GetLanguageLocale
        {
            get
            {
                // The locale is re-read from the stored user profile each time, but OnInit is its
                // only caller, so it is applied once, when the engine initialises.
                var lang = (MobileBackend.UserData.UserProfile.Retrieve() as UserProfileData).audioProfileLanguage;
                if (lang == SolvoVia.Dictionaries.Oxford.AudioGeoInfo.NorthAmericanEnglish)
                {
                    return Java.Util.Locale.Us;
                }
                else 
                {
                    return Java.Util.Locale.English;
                }
            }

        }

        public void Speak(string text, System.Action onFinish)
        {
            toSpeak = text;
            if (speaker == null)
            {
                // If Speak is called again before initialisation finishes, only the latest text is
                // spoken, because OnInit reads toSpeak when it runs.
                speaker = new TextToSpeech(_context, this);
            }
            else
            {
                var map = new Dictionary<string, string>();
                speaker.Speak(toSpeak, QueueMode.Flush, map);
            }
        }

        public void OnInit(OperationResult status)
        {
            // When initialisation fails, nothing is spoken and speaker stays set, so later Speak
            // calls go straight to the engine without another init.
            if (status.Equals(OperationResult.Success))
            {
                speaker.SetSpeechRate(SPEECH_RATE);
                speaker.SetLanguage(GetLanguageLocale);
                var map = new Dictionary<string, string>();
                speaker.Speak(toSpeak, QueueMode.Flush, map);
            }
        }
    }
}
