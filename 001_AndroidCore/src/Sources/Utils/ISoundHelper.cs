/*
 * Contract for setting a sound URI and then playing that sound.
 */
using Android.Net;

namespace Android.Core.Sources.Utils
{
    public interface ISoundHelper
    {
        void playSound();
        void setSoundUri(Uri fromFile);
    }
}
