/*
 * Launches Android's system speech recognizer for free-form dictation, after checking that the
 * device reports a microphone. The recognizer runs as a separate activity. Its result reaches the
 * hosting activity's activity-result handling under request code MainActivity.VOICE, not this
 * class.
 */
using Android.App;
using Android.Content;
using Android.Speech;
using eaSie.Interfaces;
using eaSieAppPlatforms.Exceptions;
using selnoVik;
using Microsoft.Extensions.Logging;
using Java.Util;

namespace eaSie.Droid
{
    public class SpeechRecognition : ISpeechRecognition
    {
        private readonly Activity _activity;
        private readonly ILogger _logger;
        
        public SpeechRecognition()
        {
            var factory = Xamarin.Forms.DependencyService.Resolve<ILoggerFactory>();
            this._logger = factory.CreateLogger("SpeechRecognition");
            // The activity is captured once, at construction, so every later call launches the
            // recognizer from that same activity.
            this._activity = Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity;
        }

        public void StartSpeechRecognition()
        {
            this.StartRecordingAndRecognizing();
        }

        private void StartRecordingAndRecognizing()
        {
            this._logger?.LogDebug("Start recording.");
            const string hwMicrophone = global::Android.Content.PM.PackageManager.FeatureMicrophone;
            if (this._activity.PackageManager.HasSystemFeature(hwMicrophone))
            {
                var voiceIntent = new Intent(RecognizerIntent.ActionRecognizeSpeech);
                voiceIntent.PutExtra(RecognizerIntent.ExtraLanguageModel, RecognizerIntent.LanguageModelFreeForm);
                voiceIntent.PutExtra(RecognizerIntent.ExtraPrompt, "Speak now");
                // Raw recognizer extra keys: input counts as complete after 1500 ms of silence,
                // and the minimum input length is set to 15000 ms.
                voiceIntent.PutExtra("android.speech.extras.SPEECH_INPUT_COMPLETE_SILENCE_LENGTH_MILLIS", 1500);
                voiceIntent.PutExtra("android.speech.extras.SPEECH_INPUT_POSSIBLY_COMPLETE_SILENCE_LENGTH_MILLIS", 1500);
                voiceIntent.PutExtra("android.speech.extras.SPEECH_INPUT_MINIMUM_LENGTH_MILLIS", 15000);
                // Only the single best match is requested, in the device's default locale rather
                // than the user's app setting.
                voiceIntent.PutExtra(RecognizerIntent.ExtraMaxResults, 1);
                voiceIntent.PutExtra(global::Android.Speech.RecognizerIntent.ExtraLanguage, Locale.Default.ToLanguageTag());
                this._activity.StartActivityForResult(voiceIntent, MainActivity.VOICE);
            }
            else
            {
                // Logged before being thrown, so the failure is recorded even if a caller swallows
                // it.
                var micEx = new MicNotFoundException("No microphone found");
                this._logger?.LogError(micEx);
                throw micEx;
            }
        }
    }
}
