/*
 * Defines the parts of in-app user notifications: a comparable version type, a set of optional
 * targeting conditions, a string id, and the stored notification record with its buttons and
 * source. UserNotificationConditions.IsActive tests a user profile against every condition that is
 * set, and it parses app versions through AlpVersion.ParseMobileAppVersion before each range
 * check. IsServerActive does the same for the server version. UserNotificationData is a database
 * object keyed by its id's string, and its removed flag is mirrored into an indexed column.
 */
using System;
using System.Linq;
using SolvoVia.Common;
using SolvoVia.Configuration;
using SolvoVia.Content;
using SolvoVia.Synchronization;
using SolvoVia.UserData.Gamification;
using JetBrains.Annotations;
using SQLite;

namespace SolvoVia.UserData
{
    public class AlpVersion : StringHungarianBase<AlpVersion>, IComparable<AlpVersion>
    {
        public AlpVersion(string version)
            : base(version)
        {
        }

        /// <summary>
        /// Compares each component numerically through System.Version, so "2.10.0" ranks above
        /// "2.9.0" even though it sorts lower as a string. Both values must parse as a Version, or
        /// the Version constructor throws.
        /// </summary>
        public int CompareTo(AlpVersion other)
        {
            var myVer = new Version(value);
            return myVer.CompareTo(new Version(other.value));
        }

        public static AlpVersion Create(string version)
        {
            return new AlpVersion(version);
        }

        // turn e.g. 2.8.7153.24000 into 2.8.7153
        public static AlpVersion ParseMobileAppVersion(string appVersion)
        {
            if (appVersion.IsNullOrEmpty())
            {
                return new AlpVersion("1.0.0");
            }
            var dotIndex = 0;
            // Each pass finds the next dot after the previous one. After three passes, dotIndex
            // points at the third dot, and everything before it is kept. For "2.8.7153.24000" the
            // third dot is at index 8, which gives "2.8.7153".
            for (var i = 0; i < 3; i++)
            {
                dotIndex = appVersion.IndexOf('.', dotIndex + 1);
                if (dotIndex < 0)
                {
                    // This runs when the string has fewer than three dots. An exact three-part
                    // string such as "2.8.7153" runs out of dots at i == 2 and is kept whole.
                    // "2.8" runs out at i == 1 and, like a string with no dots, falls back to
                    // 1.0.0.
                    return new AlpVersion(i == 2 ? appVersion : "1.0.0");
                }
            }
            // Longer strings such as "2.8.7153.24000.1" also keep just "2.8.7153", since
            // everything from the third dot onward is dropped.
            return new AlpVersion(appVersion.Substring(0, dotIndex));
        }
    }

    /// <summary>
    /// Targeting rules for a notification. Branding is always checked; any other member left null
    /// places no restriction on that property.
    /// </summary>
    public class UserNotificationConditions
    {
        public readonly PublisherBranding branding;
        public readonly Company company;

        public readonly string voucherCode;
        public readonly string activeVoucherCode;

        public readonly SubjectId subjectId;

        public readonly Interval<ExperiencePoints> experiencePoints;

        public readonly Interval<AlpVersion> initialAppVersion;
        public readonly Interval<AlpVersion> currentAppVersion;
        public readonly Interval<AlpVersion> serverVersion;

        public readonly bool? updatedApp;

        public readonly bool? isAnonymous;

        public readonly bool? purchased;

        [UsedImplicitly]
        public UserNotificationConditions()
        {
        }

        public UserNotificationConditions(PublisherBranding branding, Company company = null, string voucherCode = null, string activeVoucherCode = null, SubjectId subjectId = null, Interval<ExperiencePoints> experiencePoints = null, Interval<AlpVersion> initialAppVersion = null, Interval<AlpVersion> currentAppVersion = null, Interval<AlpVersion> serverVersion = null, bool? isAnonymous = null, bool? updatedApp = null, bool? purchased = null)
        {
            this.branding = branding;
            this.company = company;
            this.voucherCode = voucherCode;
            this.activeVoucherCode = activeVoucherCode;
            this.subjectId = subjectId;
            this.experiencePoints = experiencePoints;
            this.isAnonymous = isAnonymous;
            this.initialAppVersion = initialAppVersion;
            this.currentAppVersion = currentAppVersion;
            this.serverVersion = serverVersion;
            this.updatedApp = updatedApp;
            this.purchased = purchased;
        }

        public bool IsServerActive(string currentServerVersion)
        {
            if (serverVersion != null && !serverVersion.InRange(AlpVersion.ParseMobileAppVersion(currentServerVersion)))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns false at the first condition the profile fails, and true only when every
        /// condition that is set holds. A condition object with matching branding and nothing else
        /// set accepts every user.
        /// </summary>
        public bool IsActive(UserProfileData userProfile)
        {
            if (userProfile.registrationData.publisherBranding != branding)
            {
                return false;
            }
            if (isAnonymous.HasValue && userProfile.registrationData.isAnonymous != isAnonymous.Value)
            {
                return false;
            }
            if (company != null && !company.Equals(userProfile.company))
            {
                return false;
            }
            if (experiencePoints != null && !experiencePoints.InRange(userProfile.experiencePoints))
            {
                return false;
            }
            // Profile version strings are trimmed to three parts before the range test, and a null
            // or empty version counts as 1.0.0.
            if (initialAppVersion != null && !initialAppVersion.InRange(AlpVersion.ParseMobileAppVersion(userProfile.initialAppVersion)))
            {
                return false;
            }
            if (currentAppVersion != null && !currentAppVersion.InRange(AlpVersion.ParseMobileAppVersion(userProfile.storedByAppVersion)))
            {
                return false;
            }
            // Updated means the initial and stored-by version strings differ under ordinal
            // comparison, build part included. For example, "2.8.7153.1" versus "2.8.7153.2"
            // counts as updated even though both parse to 2.8.7153.
            if (updatedApp != null && updatedApp.Value != (string.Compare(userProfile.initialAppVersion, userProfile.storedByAppVersion, StringComparison.Ordinal) != 0))
            {
                return false;
            }

            if (isAnonymous != null && userProfile.registrationData.isAnonymous != isAnonymous.Value)
            {
                return false;
            }

            // voucherCode matches any purchase that GetInAppPurchases returns, while
            // activeVoucherCode below matches only active ones. Each is compared to
            // nativeProductStoreId by exact string equality.
            if (voucherCode != null && !userProfile.GetInAppPurchases().Any(ip => ip.nativeProductStoreId.Equals(voucherCode)))
            {
                return false;
            }

            if (activeVoucherCode != null && !userProfile.GetActiveInAppPurchases().Any(ip => ip.nativeProductStoreId.Equals(activeVoucherCode)))
            {
                return false;
            }

            // purchased = true requires at least one active purchase; purchased = false requires
            // none.
            if (purchased != null && purchased.Value != userProfile.GetActiveInAppPurchases().Any())
            {
                return false;
            }

            return true;
        }
    }

    public class NotificationId : StringHungarianBase<UserId>
    {
        public NotificationId(string id)
            : base(id)
        {
        }

        /// <summary>
        /// Each generated id is a new random GUID string.
        /// </summary>
        public static NotificationId Generate()
        {
            return new NotificationId(Guid.NewGuid().ToString());
        }
    }

    /// <summary>
    /// Stored notification record. The public constructors allow either conditions with source
    /// CONFIG, or a source with no conditions. The private constructor behind both always starts
    /// with removed set to false.
    /// </summary>
    [Synchronizable]
    public class UserNotificationData : BaseDatabaseObject
    {
        public readonly NotificationId id;
        public readonly NotificationSource source;

        public readonly string title;
        public readonly string description;
        public readonly NotificationButton[] buttons;

        [CanBeNull]
        public readonly UserNotificationConditions conditions;

        public bool removed;

        [UsedImplicitly]
        public UserNotificationData()
        {
        }

        UserNotificationData(NotificationId id, string title, string description, NotificationButton[] buttons, UserNotificationConditions conditions, NotificationSource source)
        {
            this.id = id;
            this.title = title;
            this.description = description;
            this.buttons = buttons;
            this.conditions = conditions;
            this.source = source;

            removed = false;
        }
        public UserNotificationData(NotificationId id, string title, string description, NotificationButton[] buttons, UserNotificationConditions conditions)
            :
            this(id, title, description, buttons, conditions, NotificationSource.CONFIG)
        {
        }

        public UserNotificationData(NotificationId id, string title, string description, NotificationButton[] buttons, NotificationSource source)
            :
            this(id, title, description, buttons, null, source)
        {
        }

        /// <summary>
        /// Shared button sets; OK appears in two of them as the same NotificationButton instance.
        /// </summary>
        public static NotificationButton[] OkButton = new[]
        {
            NotificationButton.OK
        };

        public static NotificationButton[] OkAndRegisterButtons = new[]
        {
            NotificationButton.OK,
            NotificationButton.Register
        };

        public static NotificationButton[] IgnoreAndRegisterButtons = new[]
        {
            NotificationButton.Ignore,
            NotificationButton.Register
        };

        /// <summary>
        /// A label paired with a ButtonType. Of the three shared instances, OK and Ignore are Text
        /// buttons and Register has the Register type.
        /// </summary>
        public class NotificationButton
        {
            public enum ButtonType
            {
                Text,
                Register
            }

            public readonly ButtonType type;
            public readonly string name;

            [UsedImplicitly]
            public NotificationButton()
            {
            }

            public NotificationButton(string name, ButtonType type)
            {
                this.name = name;
                this.type = type;
            }

            public static NotificationButton OK = new NotificationButton("OK", ButtonType.Text);
            public static NotificationButton Ignore = new NotificationButton("Ignore", ButtonType.Text);
            public static NotificationButton Register = new NotificationButton("Register", ButtonType.Register);
        }

        public enum NotificationSource
        {
            CONFIG,
            USER_MESSAGE
        }

        /// <summary>
        /// The key comes from id, and the setter ignores assigned values, so the key cannot be
        /// changed through this property.
        /// </summary>
        [PrimaryKey, Column("id")]
        public override string databasePrimaryKey
        {
            get { return id.value; }
            set { }
        }

        /// <summary>
        /// Exposes removed as an indexed "removed" column. Writes through this property are
        /// discarded, so only the removed field changes the value.
        /// </summary>
        [Column("removed"), Indexed]
        public bool removedIndexed
        {
            get { return removed; }
            set { }
        }
    }
}
