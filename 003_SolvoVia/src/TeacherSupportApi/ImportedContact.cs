/*
 * Holds a chat user id, wrapped from an int, together with its access hash.
 */
namespace SolvoVia.TeacherSupportApi
{
    public class ImportedContact
    {
        public readonly ChatUserId chatUserId;
        public readonly long accessHash;

        public ImportedContact(int chatUserId, long accessHash)
        {
            this.chatUserId = new ChatUserId(chatUserId);
            this.accessHash = accessHash;
        }
    }
}
