// Stand-in for Xamarin.Android (Mono.Android): Android.Media. MediaPlayer keeps its data source and follows
// Android's state machine without producing sound, playing every source as one second of silence; ExifInterface reads integer tags of IFD0 from a JPEG file.
using System;
using System.Collections.Generic;
using System.IO;
using Android.Content;
using Android.Runtime;

namespace Android.Media
{
    public class MediaPlayer : Java.Lang.Object
    {
        enum PlayerState { Idle, Initialized, Prepared, Started, Paused, Stopped, PlaybackCompleted, End, Error }

        PlayerState state = PlayerState.Idle;
        long startedAt;
        int position;

        public MediaPlayer() { }
        protected MediaPlayer(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public string DataSource { get; private set; }
        public Android.Net.Uri DataSourceUri { get; private set; }
        public bool Looping { get; set; }
        const int ClipMs = 1000;
        public int Duration => ClipMs;
        public bool IsPlaying { get { Advance(); return state == PlayerState.Started; } }
        public int CurrentPosition { get { Advance(); return Elapsed(); } }

        int Elapsed() => state == PlayerState.Started ? Math.Min(ClipMs, position + (int)(Android.OS.SystemClock.UptimeMillis() - startedAt)) : position;

        // The clip's end is seen when the player is next asked.
        void Advance()
        {
            if (state == PlayerState.Started && Elapsed() >= ClipMs) OnCompletion();
        }
        /// <summary>
        /// Always 0 in this stub, whereas Android returns the audio session id generated for the
        /// player.
        /// </summary>
        public int AudioSessionId => 0;

        public event EventHandler Completion;
        public event EventHandler Prepared;
        public event EventHandler<ErrorEventArgs> Error;

        void Require(string op, params PlayerState[] allowed)
        {
            if (Array.IndexOf(allowed, state) < 0)
                throw new Java.Lang.IllegalStateException(op + " called in state " + state);
        }

        public void SetDataSource(string path)
        {
            Require("setDataSource", PlayerState.Idle);
            DataSource = path;
            state = PlayerState.Initialized;
        }

        public void SetDataSource(Context context, Android.Net.Uri uri)
        {
            Require("setDataSource", PlayerState.Idle);
            DataSourceUri = uri ?? throw new Java.Lang.IllegalArgumentException("uri");
            DataSource = uri.Scheme == null || uri.Scheme == "file" ? uri.Path : uri.ToString();
            state = PlayerState.Initialized;
        }

        public void SetDataSource(Context context, Android.Net.Uri uri, IDictionary<string, string> headers) => SetDataSource(context, uri);

        public void Prepare()
        {
            Require("prepare", PlayerState.Initialized, PlayerState.Stopped);
            if (DataSource != null && (DataSourceUri == null || DataSourceUri.Scheme == null || DataSourceUri.Scheme == "file") && !File.Exists(DataSource))
                throw new Java.IO.IOException("Prepare failed.: status=0x1");
            state = PlayerState.Prepared;
            position = 0;
        }

        /// <summary>
        /// This prepares synchronously and raises Prepared before returning, whereas Android
        /// returns at once and reports preparation later through the prepared listener.
        /// </summary>
        public void PrepareAsync()
        {
            Prepare();
            Prepared?.Invoke(this, EventArgs.Empty);
        }

        public void Start()
        {
            Require("start", PlayerState.Prepared, PlayerState.Started, PlayerState.Paused, PlayerState.PlaybackCompleted);
            if (state == PlayerState.Started) return;
            if (state == PlayerState.PlaybackCompleted) position = 0;
            startedAt = Android.OS.SystemClock.UptimeMillis();
            state = PlayerState.Started;
        }

        public void Pause()
        {
            Require("pause", PlayerState.Started, PlayerState.Paused, PlayerState.PlaybackCompleted);
            if (state == PlayerState.Started) position = Elapsed();
            state = PlayerState.Paused;
        }

        public void Stop()
        {
            Require("stop", PlayerState.Prepared, PlayerState.Started, PlayerState.Paused, PlayerState.Stopped, PlayerState.PlaybackCompleted);
            position = 0;
            state = PlayerState.Stopped;
        }

        /// <summary>
        /// Unlike Android, no state is checked here and the position is not limited to the
        /// duration. Seeking past the clip while started therefore makes Elapsed give 1000, and the
        /// next Advance completes playback.
        /// </summary>
        public void SeekTo(int msec)
        {
            position = Math.Max(0, msec);
            startedAt = Android.OS.SystemClock.UptimeMillis();
        }

        public void Reset()
        {
            DataSource = null;
            DataSourceUri = null;
            position = 0;
            state = PlayerState.Idle;
        }

        public void Release()
        {
            Reset();
            state = PlayerState.End;
        }

        /// <summary>
        /// Ignored here, whereas Android sets the player's volume.
        /// </summary>
        public void SetVolume(float leftVolume, float rightVolume) { }
        /// <summary>
        /// Ignored here, whereas Android selects the audio stream type.
        /// </summary>
        public void SetAudioStreamType(Stream streamtype) { }

        // Playback reached the end: the completion listener runs, as on Android.
        protected void OnCompletion()
        {
            if (Looping) { position = 0; startedAt = Android.OS.SystemClock.UptimeMillis(); return; }
            position = Elapsed();
            state = PlayerState.PlaybackCompleted;
            Completion?.Invoke(this, EventArgs.Empty);
        }

        public class ErrorEventArgs : EventArgs
        {
            public ErrorEventArgs(bool handled, MediaError what, int extra) { Handled = handled; What = what; Extra = extra; }
            public bool Handled { get; set; }
            public MediaError What { get; }
            public int Extra { get; }
        }
    }

    public enum MediaError
    {
        Unknown = 1, ServerDied = 100, NotValidForProgressivePlayback = 200, Io = -1004, Malformed = -1007,
        Unsupported = -1010, TimedOut = -110,
    }

    public enum Stream
    {
        VoiceCall = 0, System = 1, Ring = 2, Music = 3, Alarm = 4, Notification = 5,
    }

    public enum Orientation
    {
        Undefined = 0, Normal = 1, FlipHorizontal = 2, Rotate180 = 3, FlipVertical = 4, Transpose = 5,
        Rotate90 = 6, Transverse = 7, Rotate270 = 8,
    }

    /// <summary>
    /// Only the orientation, width and length tags of IFD0 in a JPEG are read here, and other files
    /// yield no values. Android's ExifInterface reads many more tags and image formats.
    /// </summary>
    public class ExifInterface : Java.Lang.Object
    {
        public const string TagOrientation = "Orientation";
        public const string TagImageWidth = "ImageWidth";
        public const string TagImageLength = "ImageLength";

        static readonly Dictionary<int, string> TagNames = new Dictionary<int, string>
        {
            { 0x0112, TagOrientation }, { 0x0100, TagImageWidth }, { 0x0101, TagImageLength },
        };

        readonly Dictionary<string, int> values = new Dictionary<string, int>();

        public ExifInterface(string filename)
        {
            if (filename == null) throw new Java.Lang.NullPointerException("filename cannot be null");
            try
            {
                using (var s = File.OpenRead(filename)) Read(s);
            }
            catch (IOException e) { throw new Java.IO.IOException(e.Message); }
        }

        public ExifInterface(System.IO.Stream inputStream) { Read(inputStream); }

        public int GetAttributeInt(string tag, int defaultValue) => values.TryGetValue(tag, out var v) ? v : defaultValue;
        public string GetAttribute(string tag) => values.TryGetValue(tag, out var v) ? v.ToString() : null;

        void Read(System.IO.Stream s)
        {
            var r = new BinaryReader(s);
            if (s.ReadByte() != 0xFF || s.ReadByte() != 0xD8) return;
            while (true)
            {
                int marker;
                do { marker = s.ReadByte(); } while (marker == 0xFF);
                if (marker < 0 || marker == 0xD9 || marker == 0xDA) return;
                int len = (s.ReadByte() << 8) | s.ReadByte();
                if (len < 2) return;
                var data = r.ReadBytes(len - 2);
                if (marker == 0xE1 && data.Length > 14 && data[0] == 'E' && data[1] == 'x' && data[2] == 'i' && data[3] == 'f')
                {
                    ReadTiff(data, 6);
                    return;
                }
            }
        }

        void ReadTiff(byte[] d, int start)
        {
            bool little = d[start] == 'I';
            int U16(int o) => little ? d[o] | (d[o + 1] << 8) : (d[o] << 8) | d[o + 1];
            int U32(int o) => little ? d[o] | (d[o + 1] << 8) | (d[o + 2] << 16) | (d[o + 3] << 24) : (d[o] << 24) | (d[o + 1] << 16) | (d[o + 2] << 8) | d[o + 3];
            int ifd = start + U32(start + 4);
            if (ifd + 2 > d.Length) return;
            int count = U16(ifd);
            for (int i = 0; i < count; i++)
            {
                int e = ifd + 2 + i * 12;
                if (e + 12 > d.Length) return;
                int tag = U16(e), type = U16(e + 2);
                if (!TagNames.TryGetValue(tag, out var name)) continue;
                if (type == 3) values[name] = U16(e + 8);
                else if (type == 4) values[name] = U32(e + 8);
            }
        }
    }
}
