/*
 * Contract for setting a click handler that receives a chat message view model.
 */
using System;
using Mobile.ViewModel;

namespace Android.Core
{
    public interface IPlaceholderClickable
    {
        void SetClickHandler(EventHandler<ChatMessageViewModel> clickHandler);
    }
}
