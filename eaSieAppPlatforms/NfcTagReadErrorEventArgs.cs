/*
 * Event data carrying an NFC tag read error message, fixed at construction.
 */
using System;

namespace eaSieAppPlatforms
{
    public class NfcTagReadErrorEventArgs : EventArgs
    {
        public string ReadErrorMessage { get; }
        
        public NfcTagReadErrorEventArgs(string nfcTagReadErrorMessage)
        {
            this.ReadErrorMessage = nfcTagReadErrorMessage;
        }
    }
}
