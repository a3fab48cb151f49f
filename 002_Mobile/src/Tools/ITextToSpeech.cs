/*
 * Contract for speaking text aloud and then invoking the given callback.
 */
using System;

namespace Mobile.Tools
{
    public interface ITextToSpeech
    {
        void Speak(string text, Action onFinish);
    }
}
