/*
 * Connects a page to an NFC service. It forwards write, clear and manual listener start/stop calls
 * to the service, and re-raises the service's write-finished, clear-finished and tag-error events
 * as its own. The availability and enabled properties read false without a service.
 */
using System;
using eaSieAppPlatforms.Interfaces;

namespace eaSie.ViewModels
{
    public class NfcViewModel : BaseViewModel
    {
        private readonly INfcService nfcService;

        public event EventHandler<EventArgs> NfcWriteFinished;
        public event EventHandler<EventArgs> NfcClearFinished;
        public event EventHandler<eaSieAppPlatforms.NfcTagReadErrorEventArgs> NfcTagError;

        public string NfcText { get; set; }

        public bool NfcAvailable
        {
            get { return nfcService != null && nfcService.IsNfcAvailable; }
        }

        public bool NfcEnabled
        {
            get { return nfcService != null && nfcService.IsNfcEnabled; }
        }

        public NfcViewModel(INfcService nfcServ)
        {
            nfcService = nfcServ;
            // The service must not be null, because these subscriptions dereference it.
            nfcService.WriteFinished += OnNfcWriteFinished;
            nfcService.ClearFinished += OnNfcClearFinished;
            nfcService.TagError += OnTagError;
        }

        public void WriteNfc(bool makeReadOnly)
        {
            nfcService?.WriteNfcTag(NfcText, makeReadOnly);
        }

        public void ClearNfc()
        {
            nfcService?.ClearTag();
        }

        public void StartManualListeners()
        {
            nfcService?.StartManualListeners();
        }

        public void StopManualListeners()
        {
            nfcService?.StopManualListeners();
        }

        private void OnNfcWriteFinished(object sender, EventArgs e)
        {
            NfcWriteFinished?.Invoke(this, e);
        }

        private void OnNfcClearFinished(object sender, EventArgs e)
        {
            NfcClearFinished?.Invoke(this, e);
        }

        /// <summary>
        /// Tag errors keep the service's original sender, while the two finished events are
        /// re-raised with this view model as sender.
        /// </summary>
        private void OnTagError(object sender, eaSieAppPlatforms.NfcTagReadErrorEventArgs e)
        {
            NfcTagError?.Invoke(sender, e);
        }
    }
}
