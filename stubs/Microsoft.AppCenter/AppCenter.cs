// Stand-in for Microsoft.AppCenter, Microsoft.AppCenter.Analytics, .Crashes and .Distribute.
// Plain: nothing is sent; starting and error reports write a line to the log.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        /// <summary>
        /// Ignores the app secret and starts no service, unlike AppCenter, which starts the given
        /// services with it.
        /// </summary>
        public static void Start(string appSecret, params Type[] services)
        {
            Console.WriteLine("AppCenter: start " + string.Join(", ", (services ?? new Type[0]).Select(s => s?.Name)));
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            Console.WriteLine("AppCenter Crashes: error " + exception?.GetType().FullName + ": " + exception?.Message
                + (properties == null ? "" : " {" + string.Join(", ", properties.Select(p => p.Key + "=" + p.Value)) + "}"));
        }
    }
}

namespace Microsoft.AppCenter.Distribute
{
    public static class Distribute
    {
    }
}
