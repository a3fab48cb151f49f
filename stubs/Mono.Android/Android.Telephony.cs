// Stand-in for Xamarin.Android (Mono.Android): Android.Telephony. The device has no SIM.
using System;

namespace Android.Telephony
{
    public class TelephonyManager : Java.Lang.Object
    {
        /// <summary>
        /// Fixed values, where Android reads these from the telephony service.
        /// </summary>
        public virtual string Line1Number => null;
        public virtual string SimCountryIso => "";
        public virtual string NetworkCountryIso => "";
        public virtual string NetworkOperatorName => "";
        public virtual PhoneType PhoneType => PhoneType.None;
        public virtual SimState SimState => SimState.Absent;
    }

    public enum PhoneType
    {
        None = 0, Gsm = 1, Cdma = 2, Sip = 3,
    }

    public enum SimState
    {
        Unknown = 0, Absent = 1, PinRequired = 2, PukRequired = 3, NetworkLocked = 4, Ready = 5,
    }
}
