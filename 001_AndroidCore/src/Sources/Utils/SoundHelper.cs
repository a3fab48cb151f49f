/*
 * Plays sound from a URI with a single MediaPlayer that is created lazily and reused until
 * ReleasePlayer frees it.
 */
using Android.Content;
using Android.Media;
using Android.Net;
using Android.Widget;
using Mobile.Tools;
using System;
using Java.Lang;
using Android.Core.Sources.Utils.Extension;

namespace Android.Core.Sources.Utils
{
    public class SoundHelper : ISoundHelper
    {
        private Context mContext;
        private MediaPlayer mMediaPlayerInstance;

        private Android.Net.Uri mSoundUri;

        public SoundHelper(Context context)
        {
            this.mContext = context;
        }

        public bool IsDisposed()
        {
            // Reports disposed if either the context or an existing player has been disposed.
            return mContext.IsDisposed() || (mMediaPlayerInstance != null && mMediaPlayerInstance.IsDisposed());
        }

        public void ReleasePlayer()
        {
            if (mMediaPlayerInstance != null)
            {
                mMediaPlayerInstance.Release();
                // Clearing the field makes the next GetPlayerInstance call build a new player.
                mMediaPlayerInstance = null;
            }
        }

        public MediaPlayer GetPlayerInstance()
        {
            if (mMediaPlayerInstance == null)
            {
                mMediaPlayerInstance = new MediaPlayer();
            }
            return mMediaPlayerInstance;
        }

        public Android.Net.Uri getSoundUri()
        {
            return mSoundUri;
        }

        public void setSoundUri(Android.Net.Uri mSoundUri)
        {
            this.mSoundUri = mSoundUri;
        }

        public void playSound()
        {
            playSound(mSoundUri);
        }

        public void playSound(Android.Net.Uri uri)
        {
            try
            {
                MediaPlayer mp = GetPlayerInstance();
                // Reset returns a reused player to the idle state, which SetDataSource needs;
                // Prepare then loads synchronously before Start.
                mp.Reset();
                mp.SetDataSource(mContext, uri);
                mp.Prepare();
                mp.Start();
            }
            catch (System.Exception e)
            {
                // Any failure while loading or starting is shown as a long toast instead of being
                // thrown.
                Toast.MakeText(mContext, Mobile.Tools.Localized.Common.Error.PlaySound, ToastLength.Long).Show();
            }
        }
    }
}
