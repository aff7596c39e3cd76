/*
 * Speaks text through Android TextToSpeech in the user's configured language. The engine is
 * created lazily and is rebuilt whenever the configured language changes. Engine start-up is
 * asynchronous, so the text is stored and spoken from OnInit; later calls with an unchanged
 * language speak at once.
 */
using Android.Speech.Tts;
using Android.OS;
using eaSieAppPlatforms.Interfaces;
using Microsoft.Extensions.Logging;
using System;
using Android.Runtime;
using eaSie.Interfaces;
using Object = Java.Lang.Object;
using Xamarin.Forms;
using eaSieAppPlatforms.Services;

namespace eaSie.Droid
{
    public class SpeechSynthesis : Object, ISpeechSynthesis, TextToSpeech.IOnInitListener
    {
        private TextToSpeech m_speaker;
        /// <summary>
        /// Language the current engine was built for; on each Speak it is compared
        /// case-insensitively with the setting to decide whether to rebuild.
        /// </summary>
        private string m_registeredLanguage;
        /// <summary>
        /// Most recent text passed to Speak, kept so that OnInit can speak it once a new engine is
        /// ready.
        /// </summary>
        private string m_toSpeak;
        private readonly IEaSieSettings m_settings;
        private readonly ILogger m_logger;

        public SpeechSynthesis()
        {
            var loggerFactory = Xamarin.Forms.DependencyService.Resolve<ILoggerFactory>();
            this.m_settings = Xamarin.Forms.DependencyService.Resolve<IEaSieSettings>();
            this.m_registeredLanguage = this.m_settings.CurUserSettings.Language;
            this.m_logger = loggerFactory.CreateLogger("SpeechRecognition");

        }

        public void Speak(string text)
        {
            
            m_toSpeak = text;
            if (this.m_speaker == null || !this.m_settings.CurUserSettings.Language.Equals(this.m_registeredLanguage, StringComparison.OrdinalIgnoreCase))
            {
                this.m_registeredLanguage = this.m_settings.CurUserSettings.Language;
                // The old engine is shut down before its replacement is created.
                this.m_speaker?.Shutdown();
                this.m_speaker = new TextToSpeech(MainActivity.Instance, this);
            }
            else
            {
                // Flush drops any utterance still queued, so a new call cuts off the previous one.
                this.m_speaker.Speak(text, QueueMode.Flush, null, null);
                this.m_logger?.LogDebug("spoke " + text);
            }

            
        }


        public void OnInit(OperationResult status)
        {
            // With a failure status, this engine never speaks the stored text.
            if (status.Equals(OperationResult.Success))
            {
                (string language, string country) = this.m_settings.CurUserSettings.Locale.GetLocaleParts();
                // The locale setting is split into language and country, e.g. the parts ("de",
                // "DE") become the Java locale de_DE.
                LanguageAvailableResult result = this.m_speaker.SetLanguage(new Java.Util.Locale(language, country));
             
                // An unsupported or data-less language is only logged, together with the engine's
                // available language tags joined without separators; speech still goes ahead in
                // the engine's current voice.
                if (result == LanguageAvailableResult.LanguageMissingData ||
                           result == LanguageAvailableResult.LanguageNotSupported)
                {
                    this.m_logger.LogWarning($"Language {this.m_registeredLanguage} is not supported for TextToSpeech synthesis.");
                    System.Text.StringBuilder strBuild = new System.Text.StringBuilder("Available languages are: ");
                    foreach(var locale in this.m_speaker.AvailableLanguages)
                    {
                        strBuild.Append(locale.ToLanguageTag());
                    }
                    this.m_logger.LogInformation(strBuild.ToString());
                }
                this.m_logger.LogInformation($"TTS Engine initialized with language {this.m_speaker.Voice.Locale}");
                this.m_speaker.Speak(this.m_toSpeak, QueueMode.Flush, null, null);
            }
        }

    }
}
