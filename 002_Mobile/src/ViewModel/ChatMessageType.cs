/*
 * Enumerates chat message kinds by direction, incoming or outgoing, and by content: text, system
 * message or image.
 */
namespace Mobile.ViewModel
{
    public enum ChatMessageType
    {
        IncomingMessage,
        IncomingSystemMessage,
        OutgoingMessage,
        OutgoingImage,
        IncomingImage
    }
}
