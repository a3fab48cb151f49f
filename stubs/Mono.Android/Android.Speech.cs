// Stand-in for Xamarin.Android (Mono.Android): Android.Speech and Android.Speech.Tts. There is no recognition
// service (StartListening reports a client error, as Android does without one); the text-to-speech engine writes
// what it would say as a line.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Runtime;

namespace Android.Speech
{
    public class RecognizerIntent : Java.Lang.Object
    {
        public const string ActionRecognizeSpeech = "android.speech.action.RECOGNIZE_SPEECH";
        public const string ActionWebSearch = "android.speech.action.WEB_SEARCH";
        public const string ExtraCallingPackage = "calling_package";
        public const string ExtraLanguage = "android.speech.extra.LANGUAGE";
        public const string ExtraLanguageModel = "android.speech.extra.LANGUAGE_MODEL";
        public const string ExtraMaxResults = "android.speech.extra.MAX_RESULTS";
        public const string ExtraPartialResults = "android.speech.extra.PARTIAL_RESULTS";
        public const string ExtraPrompt = "android.speech.extra.PROMPT";
        public const string ExtraResults = "android.speech.extra.RESULTS";
        public const string LanguageModelFreeForm = "free_form";
        public const string LanguageModelWebSearch = "web_search";
    }

    public enum SpeechRecognizerError
    {
        NetworkTimeout = 1, Network = 2, Audio = 3, Server = 4, Client = 5, SpeechTimeout = 6, NoMatch = 7,
        RecognizerBusy = 8, InsufficientPermissions = 9,
    }

    public interface IRecognitionListener : IJavaObject, IDisposable
    {
        void OnBeginningOfSpeech();
        void OnBufferReceived(byte[] buffer);
        void OnEndOfSpeech();
        void OnError([GeneratedEnum] SpeechRecognizerError error);
        void OnEvent(int eventType, Bundle @params);
        void OnPartialResults(Bundle partialResults);
        void OnReadyForSpeech(Bundle @params);
        void OnResults(Bundle results);
        void OnRmsChanged(float rmsdB);
    }

    public class SpeechRecognizer : Java.Lang.Object
    {
        public const string ResultsRecognition = "results_recognition";
        public const string ConfidenceScores = "confidence_scores";

        readonly Context context;
        IRecognitionListener listener;

        SpeechRecognizer(Context context) { this.context = context; }

        public static SpeechRecognizer CreateSpeechRecognizer(Context context) => new SpeechRecognizer(context);
        public static SpeechRecognizer CreateSpeechRecognizer(Context context, ComponentName serviceComponent) => new SpeechRecognizer(context);
        /// <summary>
        /// Always false here; Android returns whether a speech recognition service is installed.
        /// </summary>
        public static bool IsRecognitionAvailable(Context context) => false;

        public void SetRecognitionListener(IRecognitionListener listener) => this.listener = listener;

        public void StartListening(Intent recognizerIntent)
        {
            if (recognizerIntent == null) throw new Java.Lang.IllegalArgumentException("intent must not be null");
            var l = listener;
            if (l != null) new Handler(Looper.MainLooper).Post(() => l.OnError(SpeechRecognizerError.Client));
        }

        public void StopListening() { }
        public void Cancel() { }
        public void Destroy() { listener = null; }
    }
}

namespace Android.Speech.Tts
{
    public enum OperationResult
    {
        Success = 0,
        Error = -1,
        Stopped = -2,
    }

    public enum QueueMode
    {
        Flush = 0,
        Add = 1,
    }

    public enum LanguageAvailableResult
    {
        MissingData = -1, NotSupported = -2, Available = 0, CountryAvailable = 1, CountryVarAvailable = 2,
    }

    public class TextToSpeech : Java.Lang.Object
    {
        public TextToSpeech(Context context, IOnInitListener listener)
        {
            // Always reports Success, posted to the main looper; Android reports Error when it
            // cannot bind a text-to-speech engine.
            if (listener != null) new Handler(Looper.MainLooper).Post(() => listener.OnInit(OperationResult.Success));
        }

        /// <summary>
        /// Ignores the engine name, where Android tries that engine package first.
        /// </summary>
        public TextToSpeech(Context context, IOnInitListener listener, string engine) : this(context, listener) { }

        public Java.Util.Locale Language { get; private set; } = Java.Util.Locale.Default;
        public float SpeechRate { get; private set; } = 1f;
        public float Pitch { get; private set; } = 1f;
        /// <summary>
        /// Always false, as Speak writes its line at once and queues nothing.
        /// </summary>
        public bool IsSpeaking => false;

        /// <summary>
        /// Accepts any locale and always claims country support, where Android's result depends on
        /// the engine's support for the locale.
        /// </summary>
        public LanguageAvailableResult SetLanguage(Java.Util.Locale loc) { Language = loc; return LanguageAvailableResult.CountryAvailable; }
        public LanguageAvailableResult IsLanguageAvailable(Java.Util.Locale loc) => LanguageAvailableResult.CountryAvailable;
        public OperationResult SetSpeechRate(float speechRate) { SpeechRate = speechRate; return OperationResult.Success; }
        public OperationResult SetPitch(float pitch) { Pitch = pitch; return OperationResult.Success; }

        /// <summary>
        /// Ignores the queue mode and parameters, so Flush drops nothing and no utterance callbacks
        /// fire.
        /// </summary>
        public OperationResult Speak(string text, QueueMode queueMode, IDictionary<string, string> @params)
        {
            Console.WriteLine("TextToSpeech [" + Language + "]: " + text);
            return OperationResult.Success;
        }

        public OperationResult Speak(Java.Lang.ICharSequence text, QueueMode queueMode, Bundle @params, string utteranceId) => Speak(text?.ToString(), queueMode, (IDictionary<string, string>)null);
        public OperationResult Speak(string text, QueueMode queueMode, Bundle @params, string utteranceId) => Speak(text, queueMode, (IDictionary<string, string>)null);
        public OperationResult Stop() => OperationResult.Success;
        public void Shutdown() { }

        public interface IOnInitListener : IJavaObject, IDisposable
        {
            void OnInit([GeneratedEnum] OperationResult status);
        }
    }
}
