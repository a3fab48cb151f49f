/*
 * Models a voucher that carries a code, branding, an optional company, a serial name, a list of
 * unlocked features and a count of remaining uses. Its validity comes from either a relative
 * duration or an absolute expiration date. Each public constructor sets one of the two and passes
 * the other's default value to the private constructor. Apply spends one use while any remain, and
 * SetVoucherCode fills in a code that is still empty.
 */
using System;
using System.Collections.Generic;
using SolvoVia.Authentication;
using SolvoVia.Common;
using SolvoVia.Configuration;
using SolvoVia.Synchronization;
using SolvoVia.UserData;
using static SolvoVia.Configuration.PublisherBrandingConfiguration.Freemium;
using JetBrains.Annotations;

namespace Authentication.Model
{
    public class Voucher
    {
        public readonly SerialName serialName;
        public readonly PublisherBranding branding;
        public readonly Company company;
        /// <summary>
        /// Remaining uses; only Apply changes it, one at a time.
        /// </summary>
        private          int     numberOfUses;
        /// <summary>
        /// A duration of one second or less counts as absent (see hasDuration).
        /// </summary>
        private readonly TimeSpan     duration;
        private readonly DateTime     expiration;
        public readonly  List<FeatureId>   unlockedFeatures;

        public VoucherCode code {
            get;
            private set;
        }

        /// <summary>
        /// Leaves every field at its default, so code is null and isCodeEmpty is true.
        /// </summary>
        [Obsolete, UsedImplicitly]
        public Voucher() { }
        /// <summary>
        /// Stores the given feature list itself rather than a copy, so later changes by the caller
        /// show up here.
        /// </summary>
        private Voucher( [NotNull] VoucherCode voucherCode_,
                                [NotNull] PublisherBranding branding_,
                         DateTime expiration, TimeSpan duration, 
                         [NotNull] List<FeatureId> unlockedFeatures_,
                         int numberOfUses_,
                                    [CanBeNull] Company company_, SerialName serialName)
        {
            this.code          = voucherCode_;
            this.branding      = branding_;
            this.unlockedFeatures = unlockedFeatures_;
            this.company = company_;
            this.serialName = serialName;
            
            this.expiration = expiration;
            this.duration = duration;

            this.numberOfUses  = numberOfUses_;
        }
        /// <summary>
        /// Duration-based voucher; expiration is left at default(DateTime).
        /// </summary>
        public Voucher( [NotNull] VoucherCode voucherCode_,
                                [NotNull] PublisherBranding branding_,
                                TimeSpan duration,
                                [NotNull] List<FeatureId> unlockedFeatures_,
                                int numberOfUses_,
                                [CanBeNull] Company company_, SerialName serialName) : this(voucherCode_,
                                                                                            branding_,
                                                                                            default(DateTime),
                                                                                            duration,
                                                                                            unlockedFeatures_,
                                                                                            numberOfUses_,
                                                                                            company_,
                                                                                            serialName)
        {
        }
        /// <summary>
        /// Date-based voucher; duration is left at TimeSpan.Zero, so hasDuration is false.
        /// </summary>
        public Voucher( [NotNull] VoucherCode voucherCode_,
                                [NotNull] PublisherBranding branding_,
                                DateTime expiration,
                                [NotNull] List<FeatureId> unlockedFeatures_,
                                int numberOfUses_,
                                [CanBeNull] Company company_, SerialName serialName) : this(voucherCode_,
                                                                                            branding_,
                                                                                            expiration,
                                                                                            default(TimeSpan),
                                                                                            unlockedFeatures_,
                                                                                            numberOfUses_,
                                                                                            company_,
                                                                                            serialName)
        {
        }

        public DateTime expirationTime {
            get
            {
                // With a 7-day duration, each read returns the current date plus 7 days, so the
                // value moves with the clock instead of staying fixed.
                if (!hasDuration)
                    return expiration;

                return SystemDate.now.Add(duration);
            }
        }

        /// <summary>
        /// TimeSpan.Zero, or exactly one second, gives false; only longer durations count.
        /// </summary>
        bool hasDuration => duration > /*should be greater than*/ TimeSpan.FromSeconds(1d);
        bool hasExpiration => !expiration.IsZero();

        public bool isExpirationTimeValid {
            get
            {
                // A voucher that has both a duration and an expiration is invalid, and so is one
                // that has neither. A duration-only voucher is always valid. An expiration-only
                // voucher is valid while its date is later than SystemDate.now.
                return (hasDuration && !hasExpiration)   /*Has only duration      => Valid       */ 
                    || (hasExpiration && !hasDuration && expiration > SystemDate.now) ; /*Has expiration and is valid => Valid*/
            }
        }

        public override string ToString() {
            return
                $"Code: {code}, branding: {branding}, {(company != null ? $"company: {company}, " : "")}numberOfUses: {numberOfUses}, features: {string.Join(", ", unlockedFeatures)}";
        }

        /// <summary>
        /// Counts both a null code and a code whose value is null or empty as empty.
        /// </summary>
        public bool isCodeEmpty => code == null || code.value.IsNullOrEmpty();

        public void SetVoucherCode( [NotNull] VoucherCode code_ )
        {
            // Checks that no code was set before; the assignment below still follows the check.
            AlpDebug.Verify(isCodeEmpty);
            code = code_;
        }
        public int GetNumberOfUses() { return numberOfUses; }
        public bool Apply(UserId userId)
        {
            // Any count of zero or below refuses without changing anything. For example, a count
            // of 1 returns true and drops to 0, and the next call returns false.
            if (numberOfUses < 1)
                return false;

            numberOfUses--;
            return true;
        }

        /// <summary>
        /// Serial name held as a string through StringHungarianBase, parameterised by Company.
        /// </summary>
        public class SerialName : StringHungarianBase<Company>
        {
            public SerialName(string serialName) : base(serialName)
            {
            }
        }
    }
}
