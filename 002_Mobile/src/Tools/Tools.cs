/*
 * Provides shared UI and app-wide helpers: an RGBA color value with a static palette and a
 * two-color gradient, a publish/subscribe hub keyed by name, a singleton that holds the chosen
 * branding target, prefix and color scheme, feature switches read from that target's
 * configuration, and loaders that turn XML into tutorial pages, configured objects or build
 * details. The Application singleton has to be set up first, because most Preferences methods, the
 * config shortcuts and the Colors property read through it on every call. InitTarget and
 * InitColors each keep only the first usable value they receive. Observers register callbacks
 * under a string name on NotificationCenter.Default, and PostNotification calls them synchronously
 * in registration order. The base color scheme takes most of its defaults from one primary color
 * or from the static palette, so a subclass can recolor many screens by overriding a few members.
 */
using System;
using System.Collections.Generic;
using SolvoVia.Common;
using SolvoVia.Configuration;
using System.Linq;
using System.Xml.Linq;
using System.Diagnostics;
using Mobile.ViewModel;

namespace Mobile.Tools
{
    /// <summary>
    /// Immutable RGBA value. Each channel is a plain int with no range check, so values outside
    /// 0–255 are stored exactly as given.
    /// </summary>
    public struct Color
	{

	    /// <summary>
        /// Red in range [0-255]
        /// </summary>
        public readonly int Red;

        /// <summary>
        /// Green in range [0-255]
        /// </summary>
        public readonly int Green;

        /// <summary>
        /// Blue in range [0-255]
        /// </summary>
        public readonly int Blue;

        /// <summary>
        /// Alpha in range [0-255]
        /// </summary>
        public readonly int Alpha;

        /// <summary>
        /// alpha defaults to 255, so a call with three arguments gives a fully opaque color.
        /// </summary>
        public Color(int red, int green, int blue, int alpha = 255)
        {
            Red = red;
            Green = green;
            Blue = blue;
            Alpha = alpha;
        }

        /// <summary>
        /// Copies the four channel fields of the configured color one-to-one through the main
        /// constructor, with no conversion or clamping.
        /// </summary>
        public Color(PublisherBrandingConfiguration.MobileConfiguration.Color c) : this(c.red, c.green, c.blue, c.alpha)
        {

        }

        /// <summary>
        /// This function is needed for simple calling from Xaml.
        /// </summary>
        /// <param name="red">Red in range [0-255]</param>
        /// <param name="green">Green in range [0-255]</param>
        /// <param name="blue">Blue in range [0-255]</param>
        /// <param name="alpha">Alpha in range [0-255]</param>
        public static Color FromRGB(int red, int green, int blue, int alpha = 255)
        {
            return new Color(red, green, blue, alpha);
        }

        /// <summary>
        /// Alpha is always 255 here, so a gradient or color built from hex text is fully opaque.
        /// </summary>
        public static Color FromHexString(string hexColor)
        {
            // Every '#' is removed before the rest is parsed as a hexadecimal int. Text that is
            // not hex makes int.Parse throw, and a null string throws on Replace.
            int hex = int.Parse(hexColor.Replace("#", ""), System.Globalization.NumberStyles.HexNumber);

            // Example: "#FF8000" parses to 0xFF8000, giving red 0xFF = 255, green 0x80 = 128 and
            // blue 0. Digits above the low six are masked away, so an extra leading byte in an
            // eight-digit string is ignored.
            int r = (hex & 0xFF0000) >> 16;
            int g = (hex & 0x00FF00) >> 8;
            int b = (hex & 0x0000FF);

            return new Color(r, g, b);
        }

        /// <summary>
        /// Compares by value across all four channels. A boxed Color can be equal, while null or
        /// any other type gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj) || !(obj is Color)) {
                return false;
            }

            var other = (Color)obj;

            return this.Red == other.Red && this.Green == other.Green && this.Blue == other.Blue && this.Alpha == other.Alpha;
        }

        /// <summary>
        /// Combines the same four fields that Equals compares, so equal colors always get equal
        /// hashes. Different colors can share a hash: (1,2,3,255) and (3,2,1,255) both give
        /// 1^2^3^255 = 255.
        /// </summary>
        public override int GetHashCode()
        {
            return this.Red ^ this.Green ^ this.Blue ^ this.Alpha;
        }

        /// <summary>
        /// Both operators go through Equals, so == and != always agree with it and with
        /// GetHashCode.
        /// </summary>
        public static bool operator ==(Color lhs, Color rhs)
        {
            return lhs.Equals(rhs);
        }

        public static bool operator !=(Color lhs, Color rhs)
        {
            return !lhs.Equals(rhs);
        }

        /// <summary>
        /// These accessors return a copy of a Colors field as it stands at the time of the call, so
        /// reassigning that field changes what they return afterwards. The field is not always the
        /// one the method's name suggests: this one returns BlueSecondary, and BlueLight returns
        /// Colors.Blue, not Colors.BlueLight.
        /// </summary>
        public static Color DorlezoBlueColor() {
            return Colors.BlueSecondary;
        }

        public static Color DorlezoGeenColor() {
            return Colors.DorlezoGreen;
        }

        public static Color Bronze() {
            return Colors.Bronze;
        }

        public static Color GreenMedium() {
            return Colors.GreenMedium;
        }

        public static Color Orange() {
            return Colors.Orange;
        }

        public static Color BlueLight() {
            return Colors.Blue;
        }

        public static Color RedLight() {
            return Colors.RedLight;
        }

        /// <summary>
        /// The two chart colors are built anew on each call rather than read from the palette, so
        /// reassigning palette fields does not affect them.
        /// </summary>
        public static Color ChartGreen() {
            return Color.FromRGB(49, 146, 8, 255);
        }

        public static Color ChartRed() {
            return Color.FromRGB(222, 32, 16, 255);
        }
	}

    /// <summary>
    /// The palette is a set of public static fields that are not readonly, so any code can reassign
    /// them. A field initialized from another field copies that field's value during type
    /// initialization, which runs in declaration order within each class.
    /// </summary>
    public static class Colors
    {
        public static Color WellerelYellow = Color.FromRGB(255, 204, 21);
        public static Color WellerelDarkYellow = Color.FromRGB(222, 157, 0);
        public static Color WellerelBlue = Color.FromRGB(0, 151, 190);

        public static Color Phase6DarkGreenColor = Color.FromRGB(0, 154, 44);
        public static Color Phase6GreenColor = Color.FromRGB(63, 188, 85);
        public static Color Phase6OrangeColor = Color.FromRGB(252, 124, 0);
        public static Color Phase6GrayBackground = Color.FromRGB(248, 248, 248);

        /// <summary>
        /// Each nested class initializes on its own. When a field here reads a Colors field, that
        /// read makes Colors finish its own initialization first. SearchbarGray therefore receives
        /// the finished GrayLight value, even though GrayLight is declared further down in Colors.
        /// </summary>
        public static class Dictionary
        {
            public static Color SearchbarGray = Colors.GrayLight;
            public static Color SearchbarGrayLead = Color.FromRGB(250, 250, 250);
            public static Color GTInstructionBgColor = Color.FromRGB(255, 242, 206);
            public static Color GTInstructionTextColor = Color.FromRGB(122, 89, 1);
        }

        public static Color DorlezoPrimaryCorporate = Color.FromRGB(19, 171, 215);
        public static Color DorlezoSecondaryCorporate = Color.FromRGB(11, 136, 172);
        public static Color DorlezoGreen = Color.FromRGB(142, 198, 66);

        public static Color TorritoBlueCorporate = Color.FromRGB(1, 153, 230);

        public static Color TorritoGray = Color.FromRGB(102, 112, 125);

        public static Color WhiteGray = Color.FromRGB(239, 239, 239);
        /// <summary>
        /// Clear is the only palette entry with alpha 0. Every other entry uses the default 255.
        /// </summary>
        public static Color Clear = Color.FromRGB(0, 0, 0, 0);
        public static Color WhiteComplete = Color.FromRGB(255, 255, 255);
        public static Color White = Color.FromRGB(249, 249, 249);
        public static Color BronzeWhite = Color.FromRGB(236, 233, 224);
        public static Color Bronze = Color.FromRGB(165, 158, 135);
        public static Color BronzeDark = Color.FromRGB(135, 127, 105);
        public static Color RedStatic = Color.FromRGB(242, 150, 122);
        public static Color RedLight = Color.FromRGB(250, 84, 96);
        public static Color Red = Color.FromRGB(255, 0, 0);
        public static Color Brown = Color.FromRGB(60, 59, 57);
        public static Color BrownDark = Color.FromRGB(23, 23, 23);
        public static Color BlueGray = Color.FromRGB(113, 184, 220);
        public static Color BrownLight = Color.FromRGB(235, 232, 223);
        public static Color BrownMedium = Color.FromRGB(157, 149, 125);
        public static Color Gray = Color.FromRGB(44, 44, 43);
        public static Color GrayLightUltra = Color.FromRGB(235, 232, 223);
        public static Color GrayLightSuper = Color.FromRGB(172, 170, 166);
        public static Color GrayLightDashed = Color.FromRGB(228, 225, 217);
        public static Color GrayBackground = Color.FromRGB(250, 250, 250);
        public static Color GrayDark = Color.FromRGB(71, 107, 118);
        public static Color Yellow = Color.FromRGB(238, 226, 182);
        public static Color YellowLight = Color.FromRGB(210, 206, 193);
        public static Color YellowMedium = Color.FromRGB(255, 168, 0);
        public static Color YellowStatic = Color.FromRGB(255, 198, 24);
        public static Color YellowDark = Color.FromRGB(185, 169, 139);
        public static Color GreenLight = Color.FromRGB(82, 197, 72);
        public static Color GreenLightUltra = Color.FromRGB(142, 198, 66);
        public static Color GreenMedium = Color.FromRGB(120, 193, 75);
        public static Color GreenAlert = Color.FromRGB(62, 187, 84);
        public static Color Black = Color.FromRGB(45, 45, 44);
        public static Color DarkBlack = Color.FromRGB(23, 23, 23);
        public static Color Orange = Color.FromRGB(235, 181, 68);
        public static Color Blue = Color.FromRGB(1, 155, 212);
        public static Color BlueLight = Color.FromRGB(127, 198, 221);
        public static Color GreenLightLight = Color.FromRGB(196, 222, 175);
        public static Color OrangeLight = Color.FromRGB(245, 233, 200);
        public static Color RaspberryLight = Color.FromRGB(252, 202, 206);
        public static Color LightGreen = Color.FromRGB(127, 176, 97);
        public static Color BlueSecondary = Color.FromRGB(11, 136, 172);
        public static Color RedDeactivatedUnit = Color.FromRGB(239, 78, 34);
        public static Color GreenActivatedUnit = Color.FromRGB(95, 200, 53);

        public static class Chat
        {
            public static Color IncomingGrayBackground = Colors.GrayBackground;
            public static Color IncomingLightGreen = Color.FromRGB(219, 255, 215);
            public static Color OutgoingLightBlue = Color.FromRGB(204, 233, 250);
            public static Color Background = Color.FromRGB(213, 215, 219);
            public static Color InputView = Color.FromRGB(248, 250, 255);
        }

        public static class Settings
        {
            public static Color AppleBackgroundColor = Color.FromRGB(239, 239, 243);
            public static Color AppleHeaderTextColor = Color.FromRGB(118, 118, 123);
            public static Color BackgroundColor = Color.FromRGB(230, 227, 215);
            /// <summary>
            /// Copies BrownMedium once, when Settings is initialized. Reassigning
            /// Colors.BrownMedium afterwards does not change this field.
            /// </summary>
            public static Color HeaderTextColor = Colors.BrownMedium;
        }

        public static Color GreenSummary = Color.FromRGB(109, 163, 77);
        /// <summary>
        /// The statistics screens' on-track text and target line; the summary green, declared after
        /// it so the copy is made once GreenSummary is set.
        /// </summary>
        public static Color OxfordGreen = GreenSummary;

        public static Color GrayLight = Color.FromRGB(244, 241, 233);

        public static class Lead
        {
            public static Color PracticeButtonTopGradientOrange = Color.FromRGB(251, 128, 18);
            public static Color PracticeButtonBottomGradientOrange = Color.FromRGB(245, 99, 19);

            public static Color PracticeButtonTopGradientBlue = Color.FromRGB(19, 171, 215);
            public static Color PracticeButtonBottomGradientBlue = Color.FromRGB(17, 168, 210);

            public static Color PracticeButtonTopGradientGreen = Color.FromRGB(116, 211, 79);
            public static Color PracticeButtonBottomGradientGreen = Color.FromRGB(80, 185, 37);

            public static Color PracticeButtonTopGradientRed = Color.FromRGB(238, 94, 55);
            public static Color PracticeButtonBottomGradientRed = Color.FromRGB(199, 53, 22);

            public static Color DashboardTextColor = Color.FromRGB(71, 107, 118);
        }

        public static class Practice
        {
            public static Color ChosenWordBgRed = Color.FromRGB(247, 224, 222);
            public static Color ChosenWordFontRed = Color.FromRGB(222, 0, 1);

            public static Color ChosenWordBgGreen = Color.FromRGB(216, 241, 208);
            public static Color ChosenWordFontGreen = Color.FromRGB(32, 148, 29);

            public static Color ChosenWordBgYellow = Color.FromRGB(250, 240, 222);
            public static Color ChosenWordFontYellow = Color.FromRGB(255, 177, 42);

            public static Color SnippetBgBlue = Color.FromRGB(152, 217, 237);
        }

        public static Color DeselectedHomeIcon = Color.FromRGB(190, 200, 203);
    }

    /// <summary>
    /// Needed for simple usage from Xaml
    /// </summary>
    public struct ColorGradient
    {
        public readonly Color TopColor;
        public readonly Color BottomColor;

        /// <summary>
        /// Each string goes through Color.FromHexString, so both ends are opaque and the same parse
        /// exceptions apply.
        /// </summary>
        public static ColorGradient FromHex(string top, string bottom)
        {
            return new ColorGradient(Color.FromHexString(top), Color.FromHexString(bottom));
        }

        public static ColorGradient FromColors(Color top, Color bottom)
        {
            return new ColorGradient(top, bottom);
        }

        /// <summary>
        /// The constructor is private, so callers build gradients through FromHex or FromColors.
        /// </summary>
        private ColorGradient(Color top, Color bottom)
        {
            TopColor = top;
            BottomColor = bottom;
        }
    }


    /// <summary>
    /// Carries a name plus an optional sender and payload. NotificationCenter routes only on Name,
    /// using the default string comparer of its dictionary, so matching is exact and
    /// case-sensitive. The static name properties give posters and observers one shared string
    /// each.
    /// </summary>
    public class Notification
    {
        //Notifications
        public static string ActiveSubjectChanged { get; } = "notification_ActiveSubjectChanged";
        public static string ShouldTryToShowOnboarding { get; } = "notification_OnboardingShouldTryToShow";
        public static string UserDidLogout { get; } = "notification_UserDidLogout";
        public static string UserDidLoginViaToken { get; } = "notification_UserDidLoginViaToken";

        //Purchase
        public static string PurchaseStatusChanged { get; } = "notification_PurchaseStatusChanged";

        //Freemium
        public static string FreemiumStatusRequested { get; } = "notification_FreemiumStatusRequested";

        public readonly object Sender;
        public readonly object InfoObject;
        public readonly string Name;

        public Notification(string name, object sender, object infoObject)
        {
            // The assert stops debug runs at the point of misuse. The check below still throws in
            // release builds, so a constructed Notification never holds a null or empty name.
            System.Diagnostics.Debug.Assert(!string.IsNullOrEmpty(name), "Notification.Name is null or emply");

            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("Notification: Notification.Name is null or emply");
            }

            this.Name = name;
            this.Sender = sender;
            this.InfoObject = infoObject;
        }

        /// <summary>
        /// Shortcut that sets only the name. It serves posts that need no sender or payload, and
        /// RemoveObservers, which reads nothing but the name.
        /// </summary>
        public static Notification FromName(string name)
        {
            return new Notification(name, null, null);
        }
    }

    public sealed class NotificationCenter
    {
        #region Singleton

        /// <summary>
        /// Lazy creates the shared instance on first access to Default. The class keeps its
        /// implicit public constructor, so an instance made with new gets its own separate observer
        /// table.
        /// </summary>
        static readonly Lazy<NotificationCenter> pv_lazyInstance = new Lazy<NotificationCenter> (() => new NotificationCenter ());

        public static NotificationCenter Default {
            get {
                return pv_lazyInstance.Value;
            }
        }
        #endregion

        public delegate void NotificationDelegate(Notification notification);

        /// <summary>
        /// Maps each name to its observers in registration order. After removals, a name can stay
        /// in the table with an empty list, which a post simply walks zero times.
        /// </summary>
        readonly Dictionary<string, List<NotificationDelegate>> pv_hashtable = new Dictionary<string, List<NotificationDelegate>>();

        /// <summary>
        /// A null or empty name, or a null delegate, throws before anything changes. Duplicates are
        /// not filtered, so adding the same delegate twice makes it run twice on each post.
        /// </summary>
        public void AddObserver(NotificationDelegate notificationDelegate, string notificationName) {
            if (string.IsNullOrEmpty (notificationName) || notificationDelegate == null) {
                throw new ArgumentNullException ("AddObserver: notificationDelegate or notificationName is null");
            }

			if (!pv_hashtable.ContainsKey (notificationName)) {
				pv_hashtable.Add (notificationName, new List<NotificationDelegate> {
					notificationDelegate
				});
			} else {
                this.pv_hashtable[notificationName].Add(notificationDelegate);
            }
        }

        /// <summary>
        /// List.Remove takes out only the first matching entry, compared by delegate equality (same
        /// target and method). A new delegate for the same method and instance still matches, but
        /// each duplicate registration needs its own call. A name that was never registered is
        /// ignored.
        /// </summary>
        public void RemoveObserver(NotificationDelegate notificationDelegate, string notificationName) {
            if (string.IsNullOrEmpty (notificationName) || notificationDelegate == null) {
                throw new ArgumentNullException ("RemoveObserver: notificationDelegate or notificationName is null");
            }

            if (pv_hashtable.ContainsKey (notificationName)) {
                pv_hashtable[notificationName]?.Remove(notificationDelegate);
            }
        }

        /// <summary>
        /// Drops every observer of each given name at once, whoever registered them. Only
        /// Notification.Name is read, and an absent name is a no-op. A null entry in the array
        /// throws partway through, leaving the earlier names already removed.
        /// </summary>
        public void RemoveObservers(params Notification[] notifications) {
            foreach (var notification in notifications) {
                this.pv_hashtable.Remove(notification.Name);
            }
        }

        /// <summary>
        /// Dispatch runs synchronously on the caller's thread. An exception from an observer leaves
        /// this method, and the observers after it are not called for this post.
        /// </summary>
        public void PostNotification(Notification notification) {
            if (notification == null) {
                throw new ArgumentNullException ("PostNotification: notification is null");
            }

			if (!this.pv_hashtable.ContainsKey(notification.Name)) {
				return;
			}

            var notificationDelegates = this.pv_hashtable[notification.Name];

            // The count is read again on each pass, so an observer added to this same name during
            // dispatch is also called in this post. An observer that removes itself shifts the
            // list, and the index is stepped back so the next observer still runs in this post.
            for (int index = 0; index < notificationDelegates.Count; index++)
            {
                var notificationDelegate = notificationDelegates[index];

                notificationDelegate?.Invoke(notification);

                // Example: with observers [A, B, C], A removes itself at index 0 and the list
                // becomes [B, C]. Slot 0 now holds B, so index drops to -1, and the loop's
                // increment brings it back to 0 to run B. If instead B at index 1 removes A, slot
                // 1 holds C, so index goes to 0 and then back to 1, and C still runs.
                if (index >= notificationDelegates.Count || !ReferenceEquals(notificationDelegates[index], notificationDelegate)) {
                    index--;
                }
            }
        }
    }

    public sealed class Application
    {
        #region Singleton

        static readonly Lazy<Application> pv_lazyInstance = new Lazy<Application> (() => new Application ());

        /// <summary>
        /// Stays None until InitTarget receives some other value. Until then, every reader gets
        /// None.
        /// </summary>
        PublisherBranding pv_target = PublisherBranding.None;

        public static Application Current
        {
            get {
                return pv_lazyInstance.Value; 
            }
        }

        /// <summary>
        /// When the target is unset, this only writes a warning to the debug output and still
        /// returns None, so callers carry on with None.
        /// </summary>
        public PublisherBranding GetTarget
        {
			get {
                if (pv_target == PublisherBranding.None) {
                    Debug.WriteLine("Please, set application target!");
                }

				return pv_target;
			}
        }

        /// <summary>
        /// The first setting wins: once the target is no longer None, later calls are ignored.
        /// Passing None leaves it open for a later call.
        /// </summary>
        public void InitTarget(PublisherBranding target)
        {
            if (pv_target == PublisherBranding.None) {
                pv_target = target;
            }
        }
        #endregion

        string pv_brandingPrefix = string.Empty;

        public string BrandingPrefix {
            get {
                return pv_brandingPrefix;
            }
        }

		/// <summary>
		/// Unlike InitTarget and InitColors, this overwrites the prefix on every call. Before any
		/// call the prefix is string.Empty.
		/// </summary>
		public void InitBrandingPrefix(string prefix)
        {
            pv_brandingPrefix = prefix;
        }

        /// <summary>
        /// Both static shortcuts go through Current.GetTarget on every read. They reflect whatever
        /// InitTarget stored, and they log its debug warning when nothing is set yet.
        /// </summary>
        public static PublisherBrandingConfiguration config {
            get {
                return Current.GetTarget.config;
            }
        }

        public static PublisherBrandingConfiguration.MobileConfiguration mobileConfig {
            get {
                return Current.GetTarget.config.mobile;
            }
        }

        AbstractCustomColors pv_colors;

        /// <summary>
        /// Throws until InitColors has stored a scheme, so InitColors must run before any screen
        /// reads colors. Inside this class the name Colors means this property. In the other types
        /// it names the static palette.
        /// </summary>
        public AbstractCustomColors Colors {
            get {
                if (pv_colors == null) {
                    throw new NotImplementedException("Please, set colors!");
                }

                return pv_colors;
            }
        }

        /// <summary>
        /// The first non-null scheme wins and later calls are ignored. Passing null leaves the slot
        /// open.
        /// </summary>
        public void InitColors(AbstractCustomColors colors)
        {
            if (pv_colors == null) {
                pv_colors = colors;
            }
        }
    }

    /// <summary>
    /// Every property body is evaluated on each read, so defaults that point at palette fields
    /// follow any later reassignment of those fields. Subclasses must supply PrimaryCorporate and
    /// SecondaryCorporate. Many defaults return PrimaryCorporate, among them image tint, navigation
    /// buttons, alert top, intro buttons, confirmation, practice progress and the segmented control
    /// background, so overriding that one color recolors all of them.
    /// </summary>
    public abstract class AbstractCustomColors
    {
        public abstract Color PrimaryCorporate { get; }
        public abstract Color SecondaryCorporate { get; }

        public virtual Color ImageTintColor => this.PrimaryCorporate;
        public virtual Color NavigationButtonsTintColor => this.PrimaryCorporate;

        public virtual Color AlertTopBackgroundColor => this.PrimaryCorporate;
        public virtual Color AlertTopTextColor => Colors.White;

        public virtual Color TutorialButtonTextColor => Colors.GrayLightUltra;
        public virtual Color TutorialButtonBackgroundColor => Colors.Phase6OrangeColor;

        /// <summary>
        /// An alpha of 215 out of 255 makes the popover background partly transparent, unlike the
        /// opaque defaults around it.
        /// </summary>
        public virtual Color PopoverBackgroudColor => Color.FromRGB(95, 79, 66, 215);
        public virtual Color TutorialBackgroudColor => Color.FromRGB(235, 232, 223);

        public virtual Color SignInTextFieldTextColor => Color.FromRGB(0, 0, 0);
        public virtual Color CreateAccountButtonTextColor => Colors.White;

        public virtual Color IntroBackgroundColor => Color.FromRGB(255, 255, 255);
        public virtual Color IntroCloseButtonColor => PrimaryCorporate;
        public virtual Color IntroSignInButtonTextColor => PrimaryCorporate;
        public virtual Color IntroSignInButtonBorderColor => PrimaryCorporate;
        public virtual Color IntroSignInButtonBackgroundColor => Colors.WhiteComplete;

        public virtual Color ForgotPasswordButtonColor => PrimaryCorporate;

        public virtual Color ThankYouScreenNamesColor => Color.FromRGB(45, 45, 44);
        public virtual Color ThankYouScreenHeaderColor => Color.FromRGB(71, 107, 118);

        public virtual Color AboutHeaderColor => Colors.GrayLightUltra;
        public virtual Color AboutDetailHeaderColor => Colors.White;

        public virtual Color DefaultHintColor => Colors.White;
        public virtual Color SelectedHintColor => Colors.Phase6OrangeColor;
        public virtual Color DeselectedHintColor => Colors.WhiteGray;

        public virtual Color ActivationProgressColor => Colors.Phase6GreenColor;
        public virtual Color ActivationTopColor => Colors.Phase6DarkGreenColor;

        public virtual Color TopBarColor => Colors.BrownDark;

        public virtual Color ConfirmationBackgroundColor => PrimaryCorporate;
        public virtual Color ConfirmationImageTintColor => Colors.White;
        public virtual Color SelectedHintImageTintColor => Colors.White;

        public virtual Color SummaryHeadTextColor => Colors.GreenSummary;
        public virtual Color SummaryButtonTextColor => Colors.White;
        public virtual Color SummaryButtonBorderColor => Colors.White;
        public virtual Color SummaryButtonContainerColor => Colors.GreenSummary;
        public virtual Color SummaryImageTintColor => this.PrimaryCorporate;

        public virtual Color PracticeTrackTintColor => Colors.Black;
        public virtual Color PracticeProgressTintColor => this.PrimaryCorporate;
        public virtual Color PracticeProgressLabelTintColor => this.PrimaryCorporate;
        public virtual Color PracticeCloseButtonTintColor => this.PrimaryCorporate;

        public virtual Color ExerciseBackgroundColor => Colors.GrayLight;
        public virtual Color DefinitionBackgroundColor => Colors.White;
        public virtual Color DefinitionTitleColor => Colors.Black;

        public virtual Color SettingsSwitchColor => Colors.Phase6GreenColor;
        public virtual Color SettingsBackgroundColor => Colors.Settings.BackgroundColor;
        public virtual Color SettingsHeaderTextColor => Colors.Settings.HeaderTextColor;

        public virtual Color HomeStartButtonContainerColor => Colors.White;

        public virtual Color StartButtonBorderColor => Colors.Phase6OrangeColor;
        public virtual Color StartButtonBackgroundColor => Colors.Phase6OrangeColor;
        public virtual Color StartButtonTextColor => Colors.White;

        public virtual Color StartButtonBadgeTextColor => Colors.White;
        public virtual Color StartButtonBadgeBackgroundColor => Colors.Black;
        public virtual Color StartButtonBadgeBorderColor => Colors.White;

        public virtual Color BorderedButtonContainerColor => PrimaryCorporate;

        public virtual Color WordCellBackgrountColor => Colors.White;
        public virtual Color SearchbarBackgrountColor => Colors.Dictionary.SearchbarGray;

        public virtual Color DictionaryBackgroundColor => Colors.Brown;

        public virtual Color SenseCellInactiveColor => Color.FromRGB(244, 244, 235);
        public virtual Color SenseCellInactiveNumberViewColor => Color.FromRGB(251, 251, 246);
        public virtual Color SenseCellSwitchInactiveColor => Colors.Bronze;
        public virtual Color SenseBottomViewColor => Color.FromRGB(248, 248, 248);

        public virtual Color StatisticsBackgroundColor => Color.FromRGB(250, 250, 250);
        public virtual Color StatisticsChartBackgroundColor => Colors.BrownLight;

        public virtual Color StatrSegmentedControlTitleColor => Colors.White;
        public virtual Color StatrSegmentedControlBackgroundColor => PrimaryCorporate;

        public virtual Color ChartSegmentedControlTintColor => Color.FromRGB(170, 165, 151);

        public virtual Color JoinClassAlertColor => Colors.GreenAlert;
    }

    /// <summary>
    /// Most methods read the branding configuration through Application on each call, with no
    /// caching, so InitTarget must already have run when they are first used.
    /// </summary>
    public static class Preferences
    {
		public static bool ShowWikipediaUrl()
		{
			return Application.mobileConfig.showWikipediaUrl;
		}

		public static bool ShowPersonalDictionaryOnTheFirstPage()
        {
            return Application.mobileConfig.showPersonalDictionaryOnTheFirstPage;
        }

        public static bool ShowDictionaryTopics()
        {
            return Application.mobileConfig.showDictionaryTopics;
        }

        public static bool ShowAmericanDictionary()
        {
            return Application.mobileConfig.enableAmericanDictionary;
        }

        /// <summary>
        /// Reads the registration settings nested inside the mobile configuration. IsVoucherMode,
        /// by contrast, reads the top-level registration section.
        /// </summary>
        public static bool ShowFacebookButton()
        {
            return Application.mobileConfig.registration.facebookRegistration;
        }

        public static bool IsWizardEnabled()
        {
            return Mobile.Tools.Application.Current.GetTarget.config.mobile.learningObjectiveWizardEnabled;
        }

        public static bool IsWizardCourseBooksOnly()
        {
            return Mobile.Tools.Application.Current.GetTarget.config.mobile.wizardCourseBooksOnly;
        }

        public static string GetTutorialButtonText()
        {
            return Mobile.Tools.Application.Current.GetTarget.config.mobile.tutorialButtonText;
        }

        public static bool IsHomeSearchBoxVisible()
        {
            return Mobile.Tools.Application.Current.GetTarget.config.mobile.showDictionarySearchBox;
        }

        public static bool IsOptimizedOnboardingEnabled()
        {
            return Mobile.Tools.Application.Current.GetTarget.config.mobile.optimizedOnboardingEnabled;
        }

        public static bool IsOldOnboardingEnabled()
        {
            return Mobile.Tools.Application.Current.GetTarget.config.mobile.oldOnboardingEnabled;
        }

        public static bool IsTapAWordEnabled()
        {
            return Mobile.Tools.Application.Current.GetTarget.config.mobile.tapAWordEnabled;
        }

        public static bool IsJoinClassEnabled()
        {
            return Mobile.Tools.Application.Current.GetTarget.config.mobile.joinClassEnabled;
        }

        /// <summary>
        /// Counts as enabled whenever the shareFeature object is present. Its contents are not
        /// inspected.
        /// </summary>
        public static bool IsShareFeatureEnabled()
        {
            return Mobile.Tools.Application.Current.GetTarget.config.mobile.shareFeature != null;
        }

		public static bool IsSupportEnabled()
		{
            // Any non-null supportUrl counts as enabled, an empty string included.
            return Mobile.Tools.Application.Current.GetTarget.config.mobile.supportUrl != null;
		}

		/// <summary>
		/// Fixed at true regardless of configuration. IsAddToPracticeFromSensesListEnabled only
		/// forwards to it, so both always return true.
		/// </summary>
		public static bool IsOneTabDictionaryEnabled()
        {
            return true;
        }

        public static bool IsRequestWordEnabled()
        {
            return Mobile.Tools.Application.Current.GetTarget.config.mobile.requestWordEnabled;
        }

        public static bool IsAddToPracticeFromSensesListEnabled()
        {
            return IsOneTabDictionaryEnabled();
        }

        /// <summary>
        /// As with sharing, chat counts as enabled purely because its feature object is present.
        /// </summary>
        public static bool IsChatEnabled()
        {
            return Application.Current.GetTarget.config.mobile.chatFeature != null;
        }

        public static bool IsVoucherMode()
        {
            // Only the voucher registration type gives true. Any other registration type gives
            // false.
            return Mobile.Tools.Application.Current.GetTarget.config.registration.registrationType == PublisherBrandingConfiguration.Registration.RegistrationType.VOUCHER_MODE;
        }

        /// <summary>
        /// These methods return the configured strings as they are stored, with no defaults or
        /// checks added.
        /// </summary>
        public static class Factory
        {
            public static string CreateDashboardName(){
                return Application.mobileConfig.dashboardName;
            }

            public static string CreateFullName(){
                return Application.mobileConfig.fullName;
            }

            public static string CreateSupportEmail(){
                return Application.mobileConfig.supportEmail;
            }

            public static string CreateSurveyURLString(){
                return Application.mobileConfig.surveyUrl;
            }

            public static string CreateSupportURL(){
                return Application.mobileConfig.supportUrl;
            }
        }
    }

    public static class TutorialXMLLoader {

        public const string TutorialFileName = "Tutorial.xml";
        public const string TutorialFilePath = "Xmls/Tutorial";

        /// <summary>
        /// A null path returns null instead of an empty list. A path that cannot be read or parsed
        /// lets XDocument.Load throw.
        /// </summary>
        public static List<PageViewItem> LoadTutorialItems(string resoucePath )
        {
            if (resoucePath != null)
            {
                XDocument xmlDoc = XDocument.Load(resoucePath);
                return LoadTutorialItems(xmlDoc);
            }
            else
            {
                return null;
            }
        }


        /// <summary>
        /// The stream is read but not disposed here, so the caller keeps ownership of it. A null
        /// stream returns null.
        /// </summary>
        public static List<PageViewItem> LoadTutorialItems(System.IO.Stream resourceStream)
        {
            if (resourceStream != null)
            {
                XDocument xmlDoc = XDocument.Load(resourceStream);
                return LoadTutorialItems(xmlDoc);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Takes only direct children of the root that are named exactly "Page", in document order.
        /// A missing image, title or description attribute becomes null through the explicit string
        /// conversion. A document with no Page elements gives an empty list.
        /// </summary>
        static List<PageViewItem> LoadTutorialItems(XDocument xmlDoc){
            return xmlDoc.Root.Elements("Page").Select<XElement, PageViewItem>(element => new PageViewItem(
                (string)element.Attribute("image"),
                (string)element.Attribute("title"),
                (string)element.Attribute("description"))).ToList<PageViewItem>();
        }
    }

    public sealed class XMLLoader<T> where T: new()
    {
        readonly string ResoucePath;

        public XMLLoader(string resoucePath)
        {
            this.ResoucePath = resoucePath;
        }

        public static XMLLoader<T> FromPath(string resoucePath)
        {
            return new XMLLoader<T>(resoucePath);
        }

		/// <summary>
		/// A null or empty path returns null. The document is loaded at once, but the result is a
		/// deferred query: each enumeration creates new T instances and runs configurator again, so
		/// call ToList to keep one set. With no matching elements the result is an empty sequence,
		/// not null.
		/// </summary>
		public IEnumerable<T> Load(string xmlItemKey, Action<T, System.Xml.Linq.XElement> configurator)
        {
            if (string.IsNullOrEmpty(this.ResoucePath)) {
                return null;
            }

            var xmlDoc = System.Xml.Linq.XDocument.Load(this.ResoucePath);

            var elements = xmlDoc?.Root.Elements(xmlItemKey);

            if (elements == null) {
                return null;
            }

            return from xElement in elements
                select ApplyConfig(typeof(T),configurator, xElement);
        }

        /// <summary>
        /// The instance comes from T's parameterless constructor, and configurator then fills it
        /// from the element. If T is a struct, configurator receives a copy, so only reference
        /// types keep the changes it makes.
        /// </summary>
        T ApplyConfig(Type type,Action<T, System.Xml.Linq.XElement> configurator, System.Xml.Linq.XElement xElement)
        {
            T item = (T)Activator.CreateInstance(type);

            configurator(item, xElement);

            return item;
        }

    }

    /// <summary>
    /// Holds the build details read by GitInfoXMLLoader. Each property is null when its attribute
    /// is missing from the file.
    /// </summary>
    public class GitInfo
    {
        public string ShortHash { get; set; }
        public string BranchName { get; set; }
        public string BuildTime { get; set; }
    }

    public static class GitInfoXMLLoader<T>
    {
        /// <summary>
        /// Branches on the runtime type of aPath. A Stream is parsed directly and left open for the
        /// caller. Anything else is tried as a string, so a null value, an empty string or a value
        /// of some other type returns null, and that includes a null Stream, because "is" fails on
        /// null.
        /// </summary>
        public static Mobile.Tools.GitInfo Load(T aPath)
        {
            System.Xml.Linq.XDocument xDoc;

            if (aPath is System.IO.Stream)
            {
                xDoc = System.Xml.Linq.XDocument.Load(aPath as System.IO.Stream);
            }
            else
            {
                var path = aPath as string;

                if (string.IsNullOrEmpty(path))
                {
                    return null;
                }

                xDoc = System.Xml.Linq.XDocument.Load(path);
            }

            // Each property comes from an attribute on the root element: "hash", "branch" and
            // "time".
            return new GitInfo
            {
                ShortHash = GetAttribute(xDoc, "hash"),
                BranchName = GetAttribute(xDoc, "branch"),
                BuildTime = GetAttribute(xDoc, "time")
            };
        }

        private static string GetAttribute(System.Xml.Linq.XDocument xmlDoc, string name)
        {
            // The string converts to an XName with no namespace, so only unqualified root
            // attributes match. Attribute names are unique per element, so at most one value is
            // found, and FirstOrDefault yields null when there is none.
            return xmlDoc.Root.Attributes().Where(att => att.Name == name).Select(att => att.Value).FirstOrDefault();
        }
    }
}
