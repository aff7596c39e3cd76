/*
 * Wraps the Plugin.NFC CrossNFC singleton to read and write NFC tags and re-raises the results as
 * its own events. StartServiceListeners subscribes to the plugin only when NFC is enabled, and
 * flags prevent double subscription and repeated StartListening calls. Writing and clearing share
 * one path. WriteNfcTag or ClearTag starts publishing, Current_OnTagDiscovered builds a MIME
 * record and writes or clears the tag, and Current_OnMessagePublished stops publishing and reports
 * completion. In iOS manual mode, listening is started through StartManualListeners and stopped
 * after each read or cancelled session.
 */
using eaSieAppPlatforms;
using eaSieAppPlatforms.Interfaces;
using selnoVik;
using Microsoft.Extensions.Logging;
using Plugin.NFC;
using System;
using System.Globalization;
using System.Text;
using Xamarin.Forms;

namespace eaSie.Services
{
    public class NfcService : INfcService
    {
        /// <summary>
        /// Set together with the status, tag-discovered and published subscriptions.
        /// StopServiceListeners removes them only while this is true.
        /// </summary>
        private bool _nfcEventsAreSubscribed;
        private bool _onMessageReceivedSubscribed;
        /// <summary>
        /// Tracks whether StartListening has been called, so BeginListening starts the plugin only
        /// once until StopManualListeners resets the flag.
        /// </summary>
        private bool _isListeningStarted;
        private readonly ILogger logger;

        public event EventHandler<NfcReceivedEventArgs> NFCReceived;
        public event EventHandler<EventArgs> WriteFinished;
        public event EventHandler<EventArgs> ClearFinished;
        public event EventHandler<NfcTagReadErrorEventArgs> TagError;

        /// <summary>
        /// NFC counts as available only on iOS or Android when the plugin reports support. Enabled
        /// also requires the device to report NFC switched on.
        /// </summary>
        public bool IsNfcAvailable => EaSiePlatformSupport.IsMobileAppBehavior && CrossNFC.Current.IsAvailable;
        public bool IsNfcEnabled => IsNfcAvailable && CrossNFC.Current.IsEnabled;

        /// <summary>
        /// In manual mode the write, clear and publish paths do not start listening themselves;
        /// callers use StartManualListeners instead.
        /// </summary>
        public bool UseManualNfcMode => Device.RuntimePlatform == Device.iOS;

        public NfcService(ILogger log)
        {
            logger = log;

            // The constructor only logs the status here and starts no listeners.
            if (CrossNFC.IsSupported)
            {
                if (!IsNfcAvailable)
                {
                    log.LogInformation("NFC is not available");
                }

                if (!IsNfcEnabled)
                {
                    log.LogInformation("NFC is disabled");
                }
            }
        }

        /// <summary>
        ///     Starts the service.
        /// </summary>
        public void StartServiceListeners()
        {

            // A second call while subscribed returns immediately, so handlers are never attached
            // twice.
            if (_nfcEventsAreSubscribed)
            {
                return;
            }

            // When NFC is off, nothing is subscribed and the flag stays false, so a later call
            // after NFC is enabled can still subscribe.
            if (IsNfcEnabled)
            {
                StartMessageListeners();
                CrossNFC.Current.OnNfcStatusChanged += Current_OnNfcStatusChanged;
                CrossNFC.Current.OnTagDiscovered += Current_OnTagDiscovered;
                CrossNFC.Current.OnMessagePublished += Current_OnMessagePublished;
                _nfcEventsAreSubscribed = true;

                if (UseManualNfcMode)
                {
                    CrossNFC.Current.OniOSReadingSessionCancelled += Current_OniOSReadingSessionCancelled;
                }
            }
        }

        /// <summary>
        ///     Stops the service.
        /// </summary>
        public void StopServiceListeners()
        {
            if (_nfcEventsAreSubscribed)
            {
                // The message handler is removed here as well, so a later StartServiceListeners
                // re-adds it through StartMessageListeners.
                CrossNFC.Current.OnMessageReceived -= Current_OnMessageReceived;
                _onMessageReceivedSubscribed = false;
                CrossNFC.Current.OnNfcStatusChanged -= Current_OnNfcStatusChanged;
                CrossNFC.Current.OnTagDiscovered -= Current_OnTagDiscovered;
                CrossNFC.Current.OnMessagePublished -= Current_OnMessagePublished;
                _nfcEventsAreSubscribed = false;
                if (UseManualNfcMode)
                {
                    CrossNFC.Current.OniOSReadingSessionCancelled -= Current_OniOSReadingSessionCancelled;
                }
            }
        }

        /// <summary>
        /// Starts listening for tags.
        /// </summary>
        public void StartMessageListeners()
        {
            if (!_onMessageReceivedSubscribed)
            {
                CrossNFC.Current.OnMessageReceived += Current_OnMessageReceived;
                _onMessageReceivedSubscribed = true;
            }
        }

        /// <summary>
        /// Stops listening for tags.
        /// </summary>
        public void StopMessageListeners()
        {
            // Removal is unconditional; removing a handler that is not attached leaves the event
            // unchanged.
            CrossNFC.Current.OnMessageReceived -= Current_OnMessageReceived;
            _onMessageReceivedSubscribed = false;
        }

        /// <summary>
        /// Hold the text and read-only choice for the next tag discovered while publishing.
        /// Current_OnTagDiscovered reads them.
        /// </summary>
        private string NfcText;
        private bool MakeReadOnly;

        /// <summary>
        ///     Writes the nfc tag.
        /// </summary>
        /// <param name="nfcText">The nfc text.</param>
        /// <param name="makeReadOnly">if set to <c>true</c> [make read only].</param>
        public void WriteNfcTag(string nfcText, bool makeReadOnly)
        {
            // Null or empty text is ignored: no publish starts and no WriteFinished is raised.
            if (string.IsNullOrEmpty(nfcText))
            {
                logger.LogInformation("Ignoring empty nfc write request.");
                return;
            }

            // Outside manual mode, listening is ensured before publishing; BeginListening returns
            // at once if it is already started.
            if (!UseManualNfcMode)
            {
                BeginListening();
            }

            logger.LogInformation("Start Nfc Publish");
            // The values are stored before StartPublishing, so they are in place when the
            // tag-discovered handler runs.
            NfcText = nfcText;
            MakeReadOnly = makeReadOnly;
            CrossNFC.Current.StartPublishing();
        }

        /// <summary>
        /// Clears the tag.
        /// </summary>
        public void ClearTag()
        {
            if (!UseManualNfcMode)
            {
                BeginListening();
            }

            // Passing true asks the plugin to clear; the request arrives as the format flag in
            // Current_OnTagDiscovered.
            CrossNFC.Current.StartPublishing(true);
        }

        /// <summary>
        /// Starts the listeners only in manual mode
        /// </summary>
        public void StartManualListeners()
        {
            BeginListening();
        }

        /// <summary>
        /// Stops the listeners only in manual mode
        /// </summary>
        public void StopManualListeners()
        {
            // Failures are logged and swallowed, and the listening flag then keeps its value.
            try
            {
                CrossNFC.Current.StopListening();
                _isListeningStarted = false;
            }
            catch (Exception exc)
            {
                logger.LogError(new EaSieLogState($"Unexpected exception while stop nfc service: {exc.Message}"), exc);
            }
        }

        private void Current_OnNfcStatusChanged(bool isEnabled)
        {
            logger.LogInformation($"NFC has been {(isEnabled ? "enabled" : "disabled")}");
        }

        /// <summary>
        /// Processes the Nfc tag message
        /// </summary>
        /// <param name="tagInfo">The RFID tag info.</param>
        private void Current_OnMessageReceived(ITagInfo tagInfo)
        {
            if (tagInfo == null)
            {
                logger.LogInformation("No tag found");
                return;
            }

            // Get UID.
            byte[] identifier = tagInfo.Identifier;
            // The identifier bytes are joined as hex with colon separators and used only in the
            // log text.
            string uid = NFCUtils.ByteArrayToHexString(identifier, ":");
            string tagInfoMessage = !string.IsNullOrWhiteSpace(uid) ? $"Tag [{uid}]" : "Tag Info";

            // Is a tag read (NDEF). Do stuff.
            if (!tagInfo.IsSupported)
            {
                logger.LogInformation("Unsupported tag");
            }
            else if (tagInfo.IsEmpty)
            {
                logger.LogInformation("Empty tag");
            }
            else
            {
                // Only the first record is passed on, and its Message becomes the event content.
                var cardRecord = tagInfo.Records[0];
                var txt = $"NFC read: {tagInfoMessage}: {GetMessage(cardRecord)}";
                logger.LogInformation(txt);
                NFCReceived?.Invoke(this, new NfcReceivedEventArgs(cardRecord.Message));
            }

            // In manual mode each read ends listening, including reads of unsupported or empty
            // tags.
            if (UseManualNfcMode)
            {
                StopManualListeners();
            }
        }

        /// <summary>
        /// Message published.
        /// </summary>
        /// <param name="tagInfo">The tag information.</param>
        private void Current_OnMessagePublished(ITagInfo tagInfo)
        {
            try
            {
                // Publishing is stopped first, so the plugin does not wait for another tag.
                CrossNFC.Current.StopPublishing();

                // An empty tag after publishing means a clear finished; otherwise a write
                // finished, and the matching event is raised.
                if (tagInfo.IsEmpty)
                {
                    logger.LogInformation("Formatting tag operation successful");
                    ClearFinished?.Invoke(this, new EventArgs());
                }
                else
                {
                    logger.LogInformation("Writing tag operation successful");
                    WriteFinished?.Invoke(this, new EventArgs());
                }
                // Outside manual mode, listening resumes for normal reads.
                if (!UseManualNfcMode)
                {
                    BeginListening();
                }
            }
            catch (Exception exc)
            {
                logger.LogError(new EaSieLogState($"Unexpected exception while publish to nfc tag: {exc.Message}"), exc);
            }
        }

        /// <summary>
        /// Tag discovered event to write or clear a tag.
        /// </summary>
        /// <param name="tagInfo">The tag information.</param>
        /// <param name="format">if set to <c>true</c> [format].</param>
        private void Current_OnTagDiscovered(ITagInfo tagInfo, bool format)
        {
            try
            {
                logger.LogDebug($"TagDiscoverd: Write {NfcText} to Tag");
                // Each write uses a MIME record of the app's MIME type. The payload is filled only
                // when text is stored.
                var record = new NFCNdefRecord { TypeFormat = NFCNdefTypeFormat.Mime, MimeType = App.MIME_TYPE };
                if (!string.IsNullOrEmpty(NfcText))
                {
                    record.Payload = NFCUtils.EncodeToByteArray(NfcText);
                }

                logger.LogDebug($"clear tag?  { format.ToString(CultureInfo.InvariantCulture)}");
                // The new record replaces the records on the tag info before the tag is either
                // cleared or published.
                tagInfo.Records = new[] { record };
                if (format)
                {
                    CrossNFC.Current.ClearMessage(tagInfo);
                }
                else
                {
                    CrossNFC.Current.PublishMessage(tagInfo, MakeReadOnly);
                }
            }
            catch (Exception exc)
            {
                // Errors are logged and reported through TagError rather than propagated to the
                // plugin.
                logger.LogError(new EaSieLogState($"Unexpected exception while reading nfc tag: {exc.Message}"), exc);
                TagError?.Invoke(this, new NfcTagReadErrorEventArgs(exc.Message));

            }
        }

        /// <summary>
        /// During the manual continue nfc reading process, the user can cancel the reading process
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void Current_OniOSReadingSessionCancelled(object sender, EventArgs e)
        {
            logger.LogInformation("User has cancelled NFC Session");
            // Cancelling the session resets listening the same way a finished read does.
            StopManualListeners();
        }

        // Create string message.
        private string GetMessage(NFCNdefRecord record)
        {
            // Builds multi-line log text. The raw payload is decoded as UTF-8, and the MIME type
            // line is added only when one is present.
            var message = "Message: " + record.Message;
            message += Environment.NewLine;
            message += "RawMessage: " + Encoding.UTF8.GetString(record.Payload);
            message += Environment.NewLine;
            message += $"Type: {record.TypeFormat}";
            if (!string.IsNullOrWhiteSpace(record.MimeType))
            {
                message += Environment.NewLine;
                message += "MimeType: " + record.MimeType;
            }

            return message;
        }
        private void BeginListening()
        {
            try
            {
                // Repeated calls do nothing while listening is marked as started. An exception
                // from StartListening leaves the flag false.
                if (_isListeningStarted)
                {
                    return;
                }
                CrossNFC.Current.StartListening();
                _isListeningStarted = true;
            }
            catch (Exception exc)
            {
                logger.LogError(new EaSieLogState($"Unexpected exception while starting nfc service: {exc.Message}"), exc);
            }
        }
    }
}
