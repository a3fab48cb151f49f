namespace Mobile.Tools
{
    /// <summary>
    /// An error a view model hands to its screen: a code callers can match, and a localized
    /// description to show. View models return null for success.
    /// </summary>
    public class Error
    {
        public int Code { get; }

        public string Message { get; }

        private Error(int code, string message)
        {
            Code = code;
            Message = message;
        }

        public static Error Create(int code, string description) => new Error(code, description);
    }
}
