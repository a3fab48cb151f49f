/*
 * Listens for connectivity broadcasts and reports the connected state through
 * OnNetworkStateChanged. The first broadcast received only marks the receiver as initialized, so
 * callers are notified only from the second broadcast on.
 */
using System;
using Android.Content;
using Android.Net;
using Android.Runtime;

namespace Android.Core.Sources.Utils
{
    public class NetworkStateReceiver : BroadcastReceiver
    {
        public Action<bool> OnNetworkStateChanged;

        private bool Connected;
        private bool Initialized;

        public static IntentFilter GetIntentFilter()
        {
            return new IntentFilter(ConnectivityManager.ConnectivityAction);
        }
        
        public override void OnReceive(Context context, Intent intent)
        {
            if (intent?.Extras == null)
            {
                return;
            }
                
            NetworkInfo ni = context.GetSystemService(Context.ConnectivityService).JavaCast<ConnectivityManager>().ActiveNetworkInfo;
           
            // When the active network is not connected and the broadcast does not report a lack of
            // connectivity, Connected keeps its previous value.
            if (ni != null && ni.GetState() == NetworkInfo.State.Connected)
            {
                Connected = true;
            } 
            else if (intent.GetBooleanExtra(ConnectivityManager.ExtraNoConnectivity, false))
            {
                Connected = false;
            }

            if (Initialized)
            {
                NotifyState();
            }
            else
            {
                Initialized = true;
            }
        }

        private void NotifyState()
        {
            OnNetworkStateChanged(Connected);
        }
    }
}
