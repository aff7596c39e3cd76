/*
 * NFC of the device: events report read tags, finished writes and clears, and tag errors.
 * Listeners come in three pairs of start and stop calls, for service, message and manual
 * listening. A tag can be written read-only.
 */
using System;

namespace eaSieAppPlatforms.Interfaces
{
    public interface INfcService
    {
        event EventHandler<NfcReceivedEventArgs> NFCReceived;
        event EventHandler<EventArgs> WriteFinished;
        event EventHandler<EventArgs> ClearFinished;
        event EventHandler<NfcTagReadErrorEventArgs> TagError;

        bool IsNfcAvailable { get; }

        bool IsNfcEnabled { get; }

        bool UseManualNfcMode { get; }

        void StartServiceListeners();

        void StopServiceListeners();

        void StartMessageListeners();

        void StopMessageListeners();

        void WriteNfcTag(string nfcText, bool makeReadOnly);

        void ClearTag();

        void StartManualListeners();

        void StopManualListeners();
    }
}
