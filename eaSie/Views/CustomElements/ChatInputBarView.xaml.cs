/*
 * Chat input bar that relays clicks from its inner controls as its own public events, passing the
 * original sender and arguments through unchanged.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace eaSie.Views.CustomElements {

    public partial class ChatInputBarView : ContentView {

        public event EventHandler<EventArgs> Click_QR_Button;

        public event EventHandler<EventArgs> Click_Speech_Button;

        public ChatInputBarView() {
            InitializeComponent();
        }

        void QR_Button_Clicked(object sender, EventArgs e) {
            // With no subscriber the click is silently dropped, and handlers receive the inner
            // control's sender rather than this view.
            Click_QR_Button?.Invoke(sender, e);
        }

        void Speech_Button_Pressed(object sender, EventArgs e) {
            Click_Speech_Button?.Invoke(sender, e);
        }

        void ChatTextInput_Completed(object sender, EventArgs e) {
            Click_Speech_Button?.Invoke(sender, e);
        }
    }
}
