// Stand-in for Android.Speech and Android.Speech.Tts of Mono.Android: the speech recognizer's intent (answered by
// the phone with what the microphone hears, see Android.StandIn.Phone.Hear) and TextToSpeech, which speaks on the
// terminal.
namespace Android.Speech
{
    public static class RecognizerIntent
    {
        public const string ActionRecognizeSpeech = "android.speech.action.RECOGNIZE_SPEECH";
        public const string ExtraLanguageModel = "android.speech.extra.LANGUAGE_MODEL";
        public const string LanguageModelFreeForm = "free_form";
        public const string ExtraPrompt = "android.speech.extra.PROMPT";
        public const string ExtraMaxResults = "android.speech.extra.MAX_RESULTS";
        public const string ExtraLanguage = "android.speech.extra.LANGUAGE";
        public const string ExtraResults = "android.speech.extra.RESULTS";
    }
}

namespace Android.Speech.Tts
{
    using System.Collections.Generic;
    using System.Linq;
    using Android.Content;
    using Android.OS;
    using Android.StandIn;
    using Java.Util;

    public enum OperationResult
    {
        Error = -1,
        Success = 0,
    }

    public enum QueueMode
    {
        Flush = 0,
        Add = 1,
    }

    public enum LanguageAvailableResult
    {
        LanguageNotSupported = -2,
        LanguageMissingData = -1,
        Available = 0,
        CountryAvailable = 1,
        CountryVarAvailable = 2,
    }

    public class Voice : Java.Lang.Object
    {
        public Voice(Locale locale)
        {
            Locale = locale;
        }

        public Locale Locale { get; }
    }

    public class TextToSpeech : Java.Lang.Object
    {
        private const int EngineBindMilliseconds = 100;
        private bool bound;
        private bool shutDown;

        public TextToSpeech(Context context, IOnInitListener listener)
        {
            Voice = new Voice(Locale.Default);
            // The engine binds asynchronously, which takes a moment, and reports on the main thread.
            _ = System.Threading.Tasks.Task.Delay(EngineBindMilliseconds).ContinueWith(_ => Phone.Post(() =>
            {
                if (!shutDown)
                {
                    bound = true;
                    // Always reports Success, unlike Android, which gives Error when no engine can
                    // be bound.
                    listener?.OnInit(OperationResult.Success);
                }
            }));
        }

        public interface IOnInitListener
        {
            void OnInit(OperationResult status);
        }

        /// <summary>The languages the phone has voices for.</summary>
        public ICollection<Locale> AvailableLanguages => Phone.Voices;

        public Voice Voice { get; private set; }

        public LanguageAvailableResult SetLanguage(Locale locale)
        {
            if (!bound)
            {
                // Not bound to the engine (before OnInit, or shut down): the language stays as it was.
                return LanguageAvailableResult.LanguageNotSupported;
            }

            if (Phone.Voices.Contains(locale))
            {
                Voice = new Voice(locale);
                return LanguageAvailableResult.CountryAvailable;
            }

            var sameLanguage = Phone.Voices.FirstOrDefault(voice => voice.Language == locale.Language);
            if (sameLanguage == null)
            {
                return LanguageAvailableResult.LanguageNotSupported;
            }

            Voice = new Voice(sameLanguage);
            return LanguageAvailableResult.Available;
        }

        public OperationResult Speak(string text, QueueMode queueMode, Bundle parameters, string utteranceId)
        {
            // Returns Success even before OnInit or after Shutdown, unlike Android, which gives
            // Error when not bound; the queue mode is ignored.
            Phone.Speak(text, Voice.Locale);
            return OperationResult.Success;
        }

        /// <summary>Unbinds the engine; one still binding reports nothing.</summary>
        public void Shutdown()
        {
            shutDown = true;
            bound = false;
        }
    }
}
