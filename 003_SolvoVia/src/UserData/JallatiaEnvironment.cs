/*
 * Global access point for branding, user id and platform type. Each is supplied by a delegate set
 * in Initialize, and every property read calls that delegate again, so values are never cached.
 * Before Initialize, or with a null delegate, branding and userId return null and platformType
 * returns PlatformType.None.
 */
using System;
using static SolvoVia.Common.Platform;
using SolvoVia.Configuration;
using JetBrains.Annotations;

namespace SolvoVia.UserData
{
    public static class JallatiaEnvironment
    {
        private static Func<PublisherBranding> brandingFunc;

        public static PublisherBranding branding { get { return brandingFunc == null ? null : brandingFunc(); } }

        [CanBeNull]
        private static Func<Synchronization.UserId> userIdFunc;

        [CanBeNull]
        public static Synchronization.UserId userId { get { return userIdFunc == null ? null : userIdFunc(); } }

        private static Func<PlatformType> platformTypeFunc;
        public static PlatformType platformType { get { return platformTypeFunc == null ? PlatformType.None : platformTypeFunc(); } }

        /// <summary>
        /// Each call replaces all three providers, including replacing a provider with null.
        /// </summary>
        public static void Initialize(Func<PublisherBranding> newBrandingFunc, [CanBeNull] Func<Synchronization.UserId> newUserIdFunc, Func<PlatformType> newPlatformTypeFunc)
        {
            brandingFunc = newBrandingFunc;
            userIdFunc = newUserIdFunc;
            platformTypeFunc = newPlatformTypeFunc;
        }
    }
}
