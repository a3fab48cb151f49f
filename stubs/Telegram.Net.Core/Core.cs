// Stand-in for Telegram.Net.Core (MTProto client library), which no package registry serves: the types and members the project calls.
using System;

namespace Telegram.Net.Core
{
    /// <summary>
    /// An error answer from the Telegram server; errorMessage holds the server's error text, e.g.
    /// "PHONE_NUMBER_INVALID" or "FLOOD_WAIT_60".
    /// </summary>
    public class TelegramReqestException : Exception
    {
        public string errorMessage;

        public TelegramReqestException()
        {
        }

        public TelegramReqestException(string errorMessage) : base(errorMessage)
        {
            this.errorMessage = errorMessage;
        }
    }

    public class ConnectionStateEventArgs : EventArgs
    {
        public bool isConnected;
    }

    /// <summary>
    /// Where the server sends the verification code of a sign-in or sign-up.
    /// </summary>
    public enum VerificationCodeDeliveryType
    {
        NumericCodeViaTelegram,
        sms,
    }
}
