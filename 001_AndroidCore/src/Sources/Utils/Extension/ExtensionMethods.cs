/*
 * Extension helpers for Android objects. They check whether a Java peer is gone, unregister
 * receivers without failing, give TextViews rounded, state-dependent colors, and send handled
 * exceptions to App Center Crashes. Every TextView style method routes into
 * AddSelectorBackgroundColors and AddSelectorTextColors. Those build a pressed entry followed by a
 * catch-all entry, and the GradientDrawable extensions shape each background rectangle.
 * ExceptionExtension asks the server exception handler for a user-facing message and reports the
 * exception only when that handler says to.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Database;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Telephony;
using Android.Views;
using Android.Util;
using Android.Widget;

using Java.Lang;
using SolvoVia.Common;
using Microsoft.AppCenter.Crashes;

namespace Android.Core.Sources.Utils.Extension
{
    static class ExtensionMethods
    {
        /// <summary>
        /// A null reference and a wrapper whose Java handle is zero both count as disposed, so
        /// callers can test before touching the Java side.
        /// </summary>
        public static bool IsDisposed(this IJavaObject javaObject)
        {
            return javaObject == null || javaObject.Handle == IntPtr.Zero;
        }


        /// <summary>
        /// Only IllegalArgumentException is swallowed; any other exception still reaches the
        /// caller.
        /// </summary>
        public static void UnregisterReceiverSafe(this Context ctx, BroadcastReceiver receiver)
        {
            try
            {
                ctx.UnregisterReceiver(receiver);
            }
            catch (IllegalArgumentException e)
            {
                // receiver wasn't registered or already unregistered
            }
        }
    }

    public static class TextViewStyleExtension
    {
        /// <summary>
        /// The background gets a filled rounded rectangle that turns to AddAlpha(0.7f) of the same
        /// color while pressed; the text color stays the same in both states.
        /// </summary>
        public static void AddRoundedStyleFillColor(this TextView textView, Color backgroundColor, Color textColor)
        {
            textView.AddSelectorBackgroundColors(backgroundColor, backgroundColor.AddAlpha(0.7f));
            textView.AddSelectorTextColors(textColor, textColor);
        }

        /// <summary>
        /// This is the inverse of the fill style: the background never changes, and only the text
        /// switches to AddAlpha(0.3f) of its color while pressed.
        /// </summary>
        public static void AddRoundedStyleTextColor(this TextView textView, Color backgroundColor, Color textColor)
        {
            textView.AddSelectorBackgroundColors(backgroundColor, backgroundColor);
            textView.AddSelectorTextColors(textColor, textColor.AddAlpha(0.3f));
        }

        /// <summary>
        /// This is the only style here that draws a border: a white background with a stroke in the
        /// corporate primary color, and text that fades to that color at 0.3 when pressed.
        /// </summary>
        public static void AddBrandingRoundedStrokeStyle(this TextView textView)
        {
            textView.AddSelectorBackgroundColors(Color.White, Color.White, Mobile.Tools.Application.Current.Colors.PrimaryCorporate.ToAndroidColor());
            textView.AddSelectorTextColors(Mobile.Tools.Application.Current.Colors.PrimaryCorporate.ToAndroidColor(), Mobile.Tools.Application.Current.Colors.PrimaryCorporate.ToAndroidColor(0.3f));
        }

        public static void AddBrandingRoundedFillStyle(this TextView textView)
        {
            textView.AddSelectorBackgroundColors(Mobile.Tools.Application.Current.Colors.PrimaryCorporate.ToAndroidColor(), Mobile.Tools.Application.Current.Colors.PrimaryCorporate.ToAndroidColor(0.7f));
            textView.AddSelectorTextColors(Color.White, Color.White);
        }

        /// <summary>
        /// Both states use the same faded corporate color, so pressing gives no visual feedback,
        /// which suits a disabled look.
        /// </summary>
        public static void AddBrandingRoundedFillDisabledStyle(this TextView textView)
        {
            textView.AddSelectorBackgroundColors(Mobile.Tools.Application.Current.Colors.PrimaryCorporate.ToAndroidColor(0.3f), Mobile.Tools.Application.Current.Colors.PrimaryCorporate.ToAndroidColor(0.3f));
            textView.AddSelectorTextColors(Color.White, Color.White);
        }

        /// <summary>
        /// The pressed entry must come before the wildcard, because a ColorStateList uses the first
        /// state set that matches and the wildcard matches every state.
        /// </summary>
        public static void AddSelectorTextColors(this TextView textView, Color normalColor)
        {
            var colors = new global::Android.Content.Res.ColorStateList(
                    new int[][]
                    {
                        new int[]{ Android.Resource.Attribute.StatePressed },
                                StateSet.WildCard.ToArray()
                    },
                    new int[]
                    {
                 normalColor.AddAlpha(0.3f),
                 normalColor
            });
            textView.SetTextColor(colors);
        }

        /// <summary>
        /// The colors array is in the same order as the states: pressedColor pairs with
        /// StatePressed and normalColor with the wildcard.
        /// </summary>
        public static void AddSelectorTextColors(this TextView textView, Color normalColor, Color pressedColor)
        {
            var colors = new global::Android.Content.Res.ColorStateList(
                    new int[][]
                    {
                        new int[]{ Android.Resource.Attribute.StatePressed },
                                StateSet.WildCard.ToArray()
                    },
                    new int[]
                    {
                pressedColor,
                            normalColor
                    });
            textView.SetTextColor(colors);
        }

        /// <summary>
        /// A Transparent stroke makes AddStroke skip the border, so this overload draws plain
        /// rounded fills.
        /// </summary>
        public static void AddSelectorBackgroundColors(this TextView textView, Color normalColor, Color pressedColor)
        {
            textView.AddSelectorBackgroundColors(normalColor, pressedColor, Color.Transparent);
        }

        public static void AddSelectorBackgroundColors(this TextView textView, Color normalColor, Color pressedColor, Color strokeColor)
        {
            var states = new StateListDrawable();
            // Each state gets its own GradientDrawable from Rectangle(), so the pressed and normal
            // shapes share no mutable state.
            states.AddState(new int[] { Android.Resource.Attribute.StatePressed }, Rectangle()
                            .AddBackgroundColor(pressedColor)
                        .AddCornerRadius()
                            .AddStroke(strokeColor));
            // The wildcard entry is added last, because StateListDrawable picks the first matching
            // entry and an earlier wildcard would hide the pressed state.
            states.AddState(StateSet.WildCard.ToArray(), Rectangle()
                        .AddBackgroundColor(normalColor)
                            .AddCornerRadius()
                            .AddStroke(strokeColor));
            textView.Background = states;
        }

        static Android.Graphics.Drawables.GradientDrawable Rectangle()
        {
            var gradientDrawable = new Android.Graphics.Drawables.GradientDrawable();
            gradientDrawable.SetShape(ShapeType.Rectangle);
            return gradientDrawable;
        }
    }

    static class GradientDrawableExtension
    {
        /// <summary>
        /// The radius is in dp and is scaled by the system display density; the default 4 dp
        /// becomes 8 px at density 2.0.
        /// </summary>
        public static GradientDrawable AddCornerRadius(this GradientDrawable gradientDrawable, float radius = 4f)
        {
            gradientDrawable.SetCornerRadius(radius * Resources.System.DisplayMetrics.Density);
            return gradientDrawable;
        }

        public static GradientDrawable AddStroke(this GradientDrawable gradientDrawable, Color color, float width = 1f)
        {
            // Color.Transparent acts as a "no border" marker, so the drawable keeps no stroke at
            // all.
            if (color != Color.Transparent)
            {
                // The pixel width is truncated; 1 dp at density 2.625 gives (int)2.625 = 2 px.
                gradientDrawable.SetStroke((int)(width * Resources.System.DisplayMetrics.Density), color);
            }
            return gradientDrawable;
        }

        public static GradientDrawable AddBackgroundColor(this GradientDrawable gradientDrawable, Color color)
        {
            gradientDrawable.SetColor((int)color);
            return gradientDrawable;
        }
    }

    public static class ExceptionExtension
    {
        /// <summary>
        /// Returns the handler's message whether or not a report was sent, so callers always have
        /// text to show.
        /// </summary>
        public static string TrySendReport(this System.Exception exception)
        {
            bool shouldSendReport;
            var messageShownToUser = JallatiaServerExceptionHandler.GetMessage(exception, out shouldSendReport);

            if (shouldSendReport)
            {
                exception.Report();
            }

            return messageShownToUser;
        }

        public static void Report(this System.Exception exception)
        {
            // The exception message is attached as a property named "Handled exception" so the
            // report carries the text next to the stack trace.
            var dict = new System.Collections.Generic.Dictionary<string, string>
            {
                {
                    "Handled exception",
                    exception.Message
                }

            };
            Crashes.TrackError(exception, dict);
        }
    }
}
