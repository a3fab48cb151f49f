// Stand-in for Xamarin.Android (Mono.Android): Java.Util (+ .Regex, .Zip, .Concurrent). Locale and Calendar sit on the
// BCL's CultureInfo and DateTime.
using System;
using System.Globalization;
using System.Linq;
using Android.Runtime;

namespace Java.Util
{
    public sealed class Locale : Java.Lang.Object
    {
        public static readonly Locale English = new Locale("en");
        public static readonly Locale French = new Locale("fr");
        public static readonly Locale German = new Locale("de");
        public static readonly Locale Italian = new Locale("it");
        public static readonly Locale Japanese = new Locale("ja");
        public static readonly Locale Chinese = new Locale("zh");
        public static readonly Locale Us = new Locale("en", "US");
        public static readonly Locale Uk = new Locale("en", "GB");
        public static readonly Locale Canada = new Locale("en", "CA");
        public static readonly Locale France = new Locale("fr", "FR");
        public static readonly Locale Germany = new Locale("de", "DE");
        public static readonly Locale Italy = new Locale("it", "IT");
        public static readonly Locale Root = new Locale("");

        static Locale defaultLocale;

        public Locale(string language) : this(language, "") { }
        public Locale(string language, string country) : this(language, country, "") { }
        public Locale(string language, string country, string variant)
        {
            Language = (language ?? "").ToLowerInvariant();
            Country = (country ?? "").ToUpperInvariant();
            Variant = variant ?? "";
        }

        public string Language { get; }
        public string Country { get; }
        public string Variant { get; }

        public static Locale Default
        {
            get
            {
                if (defaultLocale != null) return defaultLocale;
                var c = CultureInfo.CurrentCulture;
                var parts = c.Name.Split('-');
                return new Locale(parts[0], parts.Length > 1 ? parts[parts.Length - 1] : "");
            }
            set => defaultLocale = value ?? throw new Java.Lang.NullPointerException();
        }

        public static Locale ForLanguageTag(string languageTag)
        {
            // Splits on '_' as well as '-' and takes the second subtag as the country, so
            // "zh-Hant-TW" gives country HANT and "und" stays a language, unlike Java, which
            // accepts only '-', reads scripts and maps "und" to the root locale.
            var parts = (languageTag ?? "").Split('-', '_');
            return new Locale(parts[0], parts.Length > 1 ? parts[1] : "");
        }

        CultureInfo Culture
        {
            get
            {
                try { return CultureInfo.GetCultureInfo(ToLanguageTag()); }
                catch (CultureNotFoundException) { return CultureInfo.InvariantCulture; }
            }
        }

        public string DisplayLanguage => Language.Length == 0 ? "" : CultureInfo.GetCultureInfo(Language).EnglishName;
        public string DisplayName => Culture.EnglishName;
        public string DisplayCountry => Country.Length == 0 ? "" : new RegionInfo(Country).EnglishName;
        public string ISO3Language => Language.Length == 0 ? "" : CultureInfo.GetCultureInfo(Language).ThreeLetterISOLanguageName;
        public string ISO3Country => Country.Length == 0 ? "" : new RegionInfo(Country).ThreeLetterISORegionName;
        /// <summary>
        /// The argument is ignored and the English name returned, where Java names the language in
        /// inLocale's language.
        /// </summary>
        public string GetDisplayLanguage(Locale inLocale) => DisplayLanguage;
        public string GetDisplayName(Locale inLocale) => DisplayName;
        public string ToLanguageTag() => Language.Length == 0 ? "und" : Country.Length == 0 ? Language : Language + "-" + Country;

        /// <summary>
        /// A variant with no country is dropped, where Java keeps it after a double underscore, as
        /// "en__POSIX".
        /// </summary>
        public override string ToString() => Country.Length == 0 ? Language : Language + "_" + Country + (Variant.Length == 0 ? "" : "_" + Variant);
        public override bool Equals(object obj) => obj is Locale l && l.Language == Language && l.Country == Country && l.Variant == Variant;
        public override int GetHashCode() => ToString().GetHashCode();
    }

    public enum CalendarField
    {
        Era = 0, Year = 1, Month = 2, WeekOfYear = 3, WeekOfMonth = 4, Date = 5, DayOfMonth = 5, DayOfYear = 6,
        DayOfWeek = 7, DayOfWeekInMonth = 8, AmPm = 9, Hour = 10, HourOfDay = 11, Minute = 12, Second = 13,
        Millisecond = 14, ZoneOffset = 15, DstOffset = 16,
    }

    public abstract class Calendar : Java.Lang.Object
    {
        static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        protected DateTime time = DateTime.Now;

        public static Calendar Instance => GetInstance();
        public static Calendar GetInstance() => new GregorianCalendar();
        public static Calendar GetInstance(Locale locale) => new GregorianCalendar();

        public long TimeInMillis
        {
            get => (long)(time.ToUniversalTime() - Epoch).TotalMilliseconds;
            set => time = Epoch.AddMilliseconds(value).ToLocalTime();
        }

        public Date Time
        {
            get => new Date(TimeInMillis);
            set => TimeInMillis = value.Time;
        }

        public int Get(CalendarField field)
        {
            switch (field)
            {
                case CalendarField.Era: return 1;
                case CalendarField.Year: return time.Year;
                case CalendarField.Month: return time.Month - 1;
                case CalendarField.DayOfMonth: return time.Day;
                case CalendarField.DayOfYear: return time.DayOfYear;
                case CalendarField.DayOfWeek: return (int)time.DayOfWeek + 1;
                case CalendarField.DayOfWeekInMonth: return (time.Day - 1) / 7 + 1;
                case CalendarField.WeekOfYear: return CultureInfo.InvariantCulture.Calendar.GetWeekOfYear(time, CalendarWeekRule.FirstDay, System.DayOfWeek.Sunday);
                case CalendarField.WeekOfMonth: return (time.Day + (int)new DateTime(time.Year, time.Month, 1).DayOfWeek - 1) / 7 + 1;
                case CalendarField.AmPm: return time.Hour < 12 ? 0 : 1;
                case CalendarField.Hour: return time.Hour % 12;
                case CalendarField.HourOfDay: return time.Hour;
                case CalendarField.Minute: return time.Minute;
                case CalendarField.Second: return time.Second;
                case CalendarField.Millisecond: return time.Millisecond;
                case CalendarField.ZoneOffset: return (int)TimeZoneInfo.Local.BaseUtcOffset.TotalMilliseconds;
                // Always one hour when daylight time applies, where Java gives the zone's actual
                // daylight saving amount.
                case CalendarField.DstOffset: return TimeZoneInfo.Local.IsDaylightSavingTime(time) ? 3600000 : 0;
                default: throw new Java.Lang.IndexOutOfBoundsException();
            }
        }

        public void Set(CalendarField field, int value)
        {
            switch (field)
            {
                case CalendarField.Year: time = time.AddYears(value - time.Year); break;
                // Applied at once with AddMonths, which clamps the day: setting February on
                // January 31 gives February 28 or 29, where lenient Java resolves to early March.
                case CalendarField.Month: time = time.AddMonths(value - (time.Month - 1)); break;
                case CalendarField.DayOfMonth: time = time.AddDays(value - time.Day); break;
                case CalendarField.DayOfYear: time = time.AddDays(value - time.DayOfYear); break;
                case CalendarField.DayOfWeek: time = time.AddDays(value - ((int)time.DayOfWeek + 1)); break;
                case CalendarField.HourOfDay: time = time.AddHours(value - time.Hour); break;
                case CalendarField.Hour: time = time.AddHours(value - time.Hour % 12); break;
                case CalendarField.Minute: time = time.AddMinutes(value - time.Minute); break;
                case CalendarField.Second: time = time.AddSeconds(value - time.Second); break;
                case CalendarField.Millisecond: time = time.AddMilliseconds(value - time.Millisecond); break;
            }
        }

        /// <summary>
        /// Rebuilding from whole seconds drops the milliseconds, which Java's set keeps; the longer
        /// overloads below zero every smaller field they don't take, where Java leaves them
        /// unchanged.
        /// </summary>
        public void Set(int year, int month, int date) => time = new DateTime(year, 1, 1, time.Hour, time.Minute, time.Second, DateTimeKind.Local).AddMonths(month).AddDays(date - 1);
        public void Set(int year, int month, int date, int hourOfDay, int minute) => time = new DateTime(year, 1, 1, 0, 0, 0, DateTimeKind.Local).AddMonths(month).AddDays(date - 1).AddHours(hourOfDay).AddMinutes(minute);
        public void Set(int year, int month, int date, int hourOfDay, int minute, int second) => time = new DateTime(year, 1, 1, 0, 0, 0, DateTimeKind.Local).AddMonths(month).AddDays(date - 1).AddHours(hourOfDay).AddMinutes(minute).AddSeconds(second);

        public void Add(CalendarField field, int amount)
        {
            switch (field)
            {
                case CalendarField.Year: time = time.AddYears(amount); break;
                case CalendarField.Month: time = time.AddMonths(amount); break;
                case CalendarField.WeekOfYear: case CalendarField.WeekOfMonth: time = time.AddDays(7 * amount); break;
                case CalendarField.DayOfMonth: case CalendarField.DayOfYear: case CalendarField.DayOfWeek: time = time.AddDays(amount); break;
                case CalendarField.Hour: case CalendarField.HourOfDay: time = time.AddHours(amount); break;
                case CalendarField.Minute: time = time.AddMinutes(amount); break;
                case CalendarField.Second: time = time.AddSeconds(amount); break;
                case CalendarField.Millisecond: time = time.AddMilliseconds(amount); break;
            }
        }
    }

    public class GregorianCalendar : Calendar
    {
        public GregorianCalendar() { }
        public GregorianCalendar(int year, int month, int dayOfMonth) { Set(year, month, dayOfMonth, 0, 0, 0); }
    }

    public class Date : Java.Lang.Object
    {
        public Date() : this(Java.Lang.JavaSystem.CurrentTimeMillis()) { }
        public Date(long date) { Time = date; }
        public long Time { get; set; }
        public bool After(Date when) => Time > when.Time;
        public bool Before(Date when) => Time < when.Time;
        public override bool Equals(object obj) => obj is Date d && d.Time == Time;
        public override int GetHashCode() => Time.GetHashCode();
    }

    public sealed class Currency : Java.Lang.Object
    {
        Currency(string code) { CurrencyCode = code; }

        public string CurrencyCode { get; }

        public static Currency GetInstance(string currencyCode)
        {
            if (currencyCode == null) throw new Java.Lang.NullPointerException();
            // Only codes that some .NET specific culture's region uses are accepted; ISO 4217
            // codes Java knows but no culture uses throw IllegalArgumentException here.
            if (currencyCode.Length != 3 || Regions(currencyCode).Length == 0) throw new Java.Lang.IllegalArgumentException();
            return new Currency(currencyCode);
        }

        public static Currency GetInstance(Locale locale)
        {
            try { return new Currency(new RegionInfo(locale.Country).ISOCurrencySymbol); }
            catch (ArgumentException) { throw new Java.Lang.IllegalArgumentException(); }
        }

        static RegionInfo[] Regions(string code)
        {
            var result = new System.Collections.Generic.List<RegionInfo>();
            foreach (var c in CultureInfo.GetCultures(CultureTypes.SpecificCultures))
            {
                try
                {
                    var r = new RegionInfo(c.Name);
                    if (r.ISOCurrencySymbol == code) result.Add(r);
                }
                catch (ArgumentException) { }
            }
            return result.ToArray();
        }

        // The symbol in the default locale: the local symbol for the locale's own currency; for another currency its
        // symbol where no other currency shares it, else its ISO code.
        public string Symbol
        {
            get
            {
                try
                {
                    var own = new RegionInfo(Locale.Default.Country);
                    if (own.ISOCurrencySymbol == CurrencyCode) return own.CurrencySymbol;
                }
                catch (ArgumentException) { }
                var regions = Regions(CurrencyCode);
                if (regions.Length == 0) return CurrencyCode;
                string symbol = regions[0].CurrencySymbol;
                foreach (var c in CultureInfo.GetCultures(CultureTypes.SpecificCultures))
                {
                    try
                    {
                        var r = new RegionInfo(c.Name);
                        if (r.CurrencySymbol == symbol && r.ISOCurrencySymbol != CurrencyCode) return CurrencyCode;
                    }
                    catch (ArgumentException) { }
                }
                return symbol;
            }
        }

        public string DisplayName => Regions(CurrencyCode).Select(r => r.CurrencyEnglishName).FirstOrDefault() ?? CurrencyCode;
        /// <summary>
        /// Only JPY and KRW get 0 and every other code gets 2, where Java gives 3 for codes such as
        /// BHD or KWD and -1 for codes with no minor unit.
        /// </summary>
        public int DefaultFractionDigits => CurrencyCode == "JPY" || CurrencyCode == "KRW" ? 0 : 2;
        public override string ToString() => CurrencyCode;
    }

    public static class Arrays
    {
        public static void Fill(int[] a, int val) { for (int i = 0; i < a.Length; i++) a[i] = val; }
        /// <summary>
        /// No range check: fromIndex above toIndex fills nothing, where Java throws
        /// IllegalArgumentException.
        /// </summary>
        public static void Fill(int[] a, int fromIndex, int toIndex, int val) { for (int i = fromIndex; i < toIndex; i++) a[i] = val; }
        public static void Fill(long[] a, long val) { for (int i = 0; i < a.Length; i++) a[i] = val; }
        public static void Fill(float[] a, float val) { for (int i = 0; i < a.Length; i++) a[i] = val; }
        public static void Fill(bool[] a, bool val) { for (int i = 0; i < a.Length; i++) a[i] = val; }
        public static void Fill(char[] a, char val) { for (int i = 0; i < a.Length; i++) a[i] = val; }
        public static void Fill(byte[] a, byte val) { for (int i = 0; i < a.Length; i++) a[i] = val; }
        public static void Fill(Java.Lang.Object[] a, Java.Lang.Object val) { for (int i = 0; i < a.Length; i++) a[i] = val; }
        public static void Sort(int[] a) => Array.Sort(a);
        public static int[] CopyOf(int[] original, int newLength) { var r = new int[newLength]; Array.Copy(original, r, Math.Min(newLength, original.Length)); return r; }
        public static bool Equals(int[] a, int[] b) => a == b || (a != null && b != null && ((System.Collections.IStructuralEquatable)a).Equals(b, System.Collections.Generic.EqualityComparer<int>.Default));
    }

    public class UUID : Java.Lang.Object
    {
        readonly Guid guid;
        UUID(Guid guid) { this.guid = guid; }
        public static UUID RandomUUID() => new UUID(Guid.NewGuid());
        public static UUID FromString(string name) => new UUID(Guid.Parse(name));
        public override string ToString() => guid.ToString();
        public override bool Equals(object obj) => obj is UUID u && u.guid == guid;
        public override int GetHashCode() => guid.GetHashCode();
    }
}

namespace Java.Util.Regex
{
    public sealed class Pattern : Java.Lang.Object
    {
        public const int CaseInsensitive = 2;
        readonly System.Text.RegularExpressions.Regex regex;
        readonly string pattern;

        Pattern(string pattern, int flags)
        {
            this.pattern = pattern;
            var options = System.Text.RegularExpressions.RegexOptions.CultureInvariant;
            // Only CaseInsensitive is read; other Java flag bits, such as multiline or dotall, are
            // ignored, and the pattern is parsed with .NET rather than Java regex syntax.
            if ((flags & CaseInsensitive) != 0) options |= System.Text.RegularExpressions.RegexOptions.IgnoreCase;
            regex = new System.Text.RegularExpressions.Regex(pattern, options);
        }

        public static Pattern Compile(string regex) => new Pattern(regex, 0);
        public static Pattern Compile(string regex, int flags) => new Pattern(regex, flags);
        public static bool Matches(string regex, string input) => Compile(regex).Matcher(input).Matches();
        public Matcher Matcher(string input) => new Matcher(regex, input ?? "");
        public Matcher Matcher(Java.Lang.ICharSequence input) => new Matcher(regex, input?.ToString() ?? "");
        public string PatternString() => pattern;
        public override string ToString() => pattern;
    }

    public sealed class Matcher : Java.Lang.Object
    {
        readonly System.Text.RegularExpressions.Regex regex;
        readonly string input;
        System.Text.RegularExpressions.Match match;

        internal Matcher(System.Text.RegularExpressions.Regex regex, string input) { this.regex = regex; this.input = input; }

        // The whole input must match, as in Java.
        public bool Matches()
        {
            var m = new System.Text.RegularExpressions.Regex(@"\A(?:" + regex + @")\z", regex.Options).Match(input);
            match = m.Success ? m : null;
            return m.Success;
        }

        public bool Find()
        {
            match = match == null ? regex.Match(input) : match.NextMatch();
            if (!match.Success) { match = null; return false; }
            return true;
        }

        public bool LookingAt()
        {
            var m = new System.Text.RegularExpressions.Regex(@"\A(?:" + regex + ")", regex.Options).Match(input);
            match = m.Success ? m : null;
            return m.Success;
        }

        /// <summary>
        /// With no current match these give null or -1, where Java throws IllegalStateException; an
        /// out-of-range group number also gives null rather than Java's IndexOutOfBoundsException.
        /// </summary>
        public string Group() => match?.Value;
        public string Group(int group) => match?.Groups[group].Success == true ? match.Groups[group].Value : null;
        public int Start() => match?.Index ?? -1;
        public int End() => match == null ? -1 : match.Index + match.Length;
        public int GroupCount() => regex.GetGroupNumbers().Length - 1;
    }
}

namespace Java.Util.Zip
{
    // 001 imports this namespace without using a type from it.
    internal static class ZipNamespace { }
}

namespace Java.Util.Concurrent
{
    // 001 imports this namespace without using a type from it.
    internal static class ConcurrentNamespace { }
}
