
/*
 * Pairs a chat Message, set once in the constructor, with a mutable ProgressState.
 */
using MobileBackend.TeacherSupportApi;


namespace Mobile.Model
{
    public class UIChatMessage
    {
        public Message Message { get; private set; }
        public ProgressState State;

        public UIChatMessage(Message message)
        {
            Message = message;
        }
    }
}
