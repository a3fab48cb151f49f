/*
 * Extension that wraps a backend chat Message in a new UIChatMessage.
 */
using MobileBackend.TeacherSupportApi;


namespace Mobile.Model
{
    public static class MessageExtension
    {
        public static UIChatMessage CreateUIChatMessage(this Message message)
        {
            return new UIChatMessage(message);
        }
    }
}
