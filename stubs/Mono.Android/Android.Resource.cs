// Stand-in for Xamarin.Android (Mono.Android): namespace Android, i.e. the framework R class Android.Resource, with the
// framework's own ids (from framework-res.apk: aapt dump resources), and Android.Manifest's permission names.
using System;

namespace Android
{
    public sealed class Resource
    {
        public sealed class Attribute
        {
            public const int ActionBarSize = 0x010102eb;
            public const int ProgressBarStyleHorizontal = 0x01010078;
            public const int SelectableItemBackground = 0x0101030e;
            public const int StateActivated = 0x010102fe;
            public const int StateChecked = 0x010100a0;
            public const int StateEnabled = 0x0101009e;
            public const int StateFocused = 0x0101009c;
            public const int StateLongPressable = 0x0101023c;
            public const int StatePressed = 0x010100a7;
            public const int StateSelected = 0x010100a1;
        }

        public sealed class Color
        {
            public const int Black = 0x0106000c;
            public const int Transparent = 0x0106000d;
            public const int White = 0x0106000b;
        }

        public sealed class Id
        {
            public const int Background = 0x01020000;
            public const int Button1 = 0x01020019;
            public const int Button2 = 0x0102001a;
            public const int Button3 = 0x0102001b;
            public const int Content = 0x01020002;
            public const int Empty = 0x01020004;
            public const int Home = 0x0102002c;
            public const int Icon = 0x01020006;
            public const int List = 0x0102000a;
            public const int Message = 0x0102000b;
            public const int Progress = 0x0102000d;
            public const int SecondaryProgress = 0x0102000f;
            public const int Text1 = 0x01020014;
            public const int Text2 = 0x01020015;
            public const int Title = 0x01020016;
        }

        public sealed class Layout
        {
            public const int SimpleListItem1 = 0x01090003;
            public const int SimpleListItem2 = 0x01090004;
            public const int SimpleSpinnerDropDownItem = 0x01090009;
            public const int SimpleSpinnerItem = 0x01090008;
        }

        public sealed class Style
        {
            public const int Theme = 0x01030005;
            public const int ThemeBlackNoTitleBarFullscreen = 0x0103000a;
            public const int WidgetProgressBarHorizontal = 0x0103001f;
        }
    }

    public sealed class Manifest
    {
        public sealed class Permission
        {
            public const string AccessNetworkState = "android.permission.ACCESS_NETWORK_STATE";
            public const string CallPhone = "android.permission.CALL_PHONE";
            public const string Camera = "android.permission.CAMERA";
            public const string Internet = "android.permission.INTERNET";
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string ReadPhoneState = "android.permission.READ_PHONE_STATE";
            public const string RecordAudio = "android.permission.RECORD_AUDIO";
            public const string Vibrate = "android.permission.VIBRATE";
            public const string WakeLock = "android.permission.WAKE_LOCK";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }
}
