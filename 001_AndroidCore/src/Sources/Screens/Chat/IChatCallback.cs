/*
 * Internal navigation contract for the chat flow. It shows the topic, action, message,
 * verification and registration screens, and pops back to the actions or topics screen.
 */
using Mobile.Chat;

namespace Android.Core.Sources.Screens.Chat
{
    internal interface IChatCallback
    {
        void ShowTopicScreen();
        void ShowActionsScreen(ChatInitializationViewModel viewModel);
        void ShowChatMessageScreen(ChatInitializationViewModel viewModel);
        void ShowCodeVerificationScreen(ChatInitializationViewModel viewModel);
        void ShowPhoneRegistrationScreen(ChatInitializationViewModel viewModel);
        void PopToChatActionsScreen();
        void PopToChatTopicsScreen();
    }
}
