// Stand-in for Xamarin.GooglePlayServices.Basement/Base: Android.Gms.Common and Android.Gms.Common.Apis.
// Plain: no Google Play services are present, so nothing connects and no call succeeds.
using System;
using Android.App;
using Android.Content;

namespace Android.Gms.Common
{
    public class ConnectionResult : Java.Lang.Object
    {
        public const int Success = 0;
        public const int ServiceMissing = 1;

        public ConnectionResult(int statusCode)
        {
            ErrorCode = statusCode;
        }

        public int ErrorCode { get; }

        public bool IsSuccess => ErrorCode == Success;

        public override string ToString()
        {
            return "ConnectionResult{statusCode=" + (ErrorCode == Success ? "SUCCESS" : ErrorCode == ServiceMissing ? "SERVICE_MISSING" : "UNKNOWN_ERROR_CODE(" + ErrorCode + ")") + "}";
        }
    }
}

namespace Android.Gms.Common.Apis
{
    public static class CommonStatusCodes
    {
        public const int Success = 0;
        public const int Error = 13;
        public const int Canceled = 16;
    }

    public sealed class Statuses : Java.Lang.Object, IResult
    {
        public Statuses(int statusCode, string statusMessage = null)
        {
            StatusCode = statusCode;
            StatusMessage = statusMessage;
        }

        public int StatusCode { get; }
        public string StatusMessage { get; }
        public bool IsSuccess => StatusCode <= CommonStatusCodes.Success;
        public bool IsCanceled => StatusCode == CommonStatusCodes.Canceled;
        public Statuses Status => this;

        public override string ToString()
        {
            return "Status{statusCode=" + StatusCode + ", resolution=null" + (StatusMessage == null ? "" : ", message=" + StatusMessage) + "}";
        }
    }

    public interface IResult
    {
        Statuses Status { get; }
    }

    public interface IResultCallback
    {
        void OnResult(Java.Lang.Object result);
    }

    /// Xamarin's helper that turns a delegate into an IResultCallback.
    public class ResultCallback<TResult> : Java.Lang.Object, IResultCallback where TResult : class, IResult
    {
        private readonly Action<TResult> onResult;

        public ResultCallback(Action<TResult> onResult)
        {
            this.onResult = onResult;
        }

        public void OnResult(Java.Lang.Object result)
        {
            onResult?.Invoke(result as TResult);
        }
    }

    public abstract class PendingResult : Java.Lang.Object
    {
        public abstract void SetResultCallback(IResultCallback callback);
    }

    /// A pending result whose result is already known; the callback gets it when it is set.
    internal sealed class CompletedPendingResult : PendingResult
    {
        private readonly Java.Lang.Object result;

        public CompletedPendingResult(Java.Lang.Object result)
        {
            this.result = result;
        }

        public override void SetResultCallback(IResultCallback callback)
        {
            callback?.OnResult(result);
        }
    }

    public sealed class Api : Java.Lang.Object
    {
        public Api(string name)
        {
            Name = name;
        }

        internal string Name { get; }
    }

    public abstract class GoogleApiClient : Java.Lang.Object
    {
        public interface IOnConnectionFailedListener
        {
            void OnConnectionFailed(ConnectionResult result);
        }

        public abstract bool IsConnected { get; }

        public sealed class Builder : Java.Lang.Object
        {
            private readonly Context context;
            private readonly System.Collections.Generic.List<Api> apis = new System.Collections.Generic.List<Api>();
            private IOnConnectionFailedListener onConnectionFailedListener;

            public Builder(Context context)
            {
                this.context = context;
            }

            public Builder AddApi(Api api)
            {
                apis.Add(api);
                return this;
            }

            /// On Android the activity is a FragmentActivity (support library); any Activity is taken here.
            public Builder EnableAutoManage(Activity activity, IOnConnectionFailedListener listener)
            {
                onConnectionFailedListener = listener;
                return this;
            }

            /// <summary>
            /// Unlike the real Build, which throws an argument error when no AddApi call came
            /// first, this one also builds a client from an empty API list.
            /// </summary>
            public GoogleApiClient Build()
            {
                return new UnconnectedClient(context, apis, onConnectionFailedListener);
            }
        }

        /// Google Play services are absent: the client never connects.
        private sealed class UnconnectedClient : GoogleApiClient
        {
            /// <summary>
            /// The context, the APIs and the listener are all dropped, so OnConnectionFailed is
            /// never called; in the real library an auto-managed client that cannot connect passes
            /// its ConnectionResult to that listener.
            /// </summary>
            public UnconnectedClient(Context context, System.Collections.Generic.List<Api> apis, IOnConnectionFailedListener listener)
            {
            }

            public override bool IsConnected => false;
        }
    }
}
