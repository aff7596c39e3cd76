using System;
using System.Threading;
using System.Threading.Tasks;
using eaSie.ViewModels;
using Xamarin.Forms;

namespace eaSie.Views
{
    /// <summary>
    /// Entry navigation that keeps a single chat page instance alive across switches.
    /// </summary>
    public class AppEntryPages : NavPagesBase
    {
        /// <summary>
        /// Use this page instance to switch to a chat view and back (could cause garbage collection otherwise!!)
        /// </summary>
        Page chatViewPage;

        internal AppEntryPages()
            : base()
        {
        }

        /// <summary>
        /// Create a page instance and position it in a stack-navigation page instance like a Master page
        /// </summary>
        public void SwitchToChatView()
        {
            // The chat page is created only once. Refreshing, attaching listeners and the delayed
            // scroll happen only on that first creation.
            if (chatViewPage == null)
            {
                chatViewPage = CreatePageForMenuItem(typeof(ChatViewPage), out Page cp);
                // chatViewPage keeps the page returned for navigation. cp is the ChatViewPage
                // itself, whose BindingContext holds the view model.
                ChatViewPage cvp = cp as ChatViewPage;
                ChatViewModel cvm = cvp.BindingContext as ChatViewModel;
                if (cvm != null)
                {
                    cvm.ExecuteRefreshItemsCommand();
                    cvm.AttachListeners.Execute(this);

                    // About 2 s after creation (1 s on the thread pool, then 1 s on the main
                    // thread), ScrollToLastMessage asks the chat page to show the newest message.
                    Task.Run(async () =>
                    {
                        await Task.Delay(1000, CancellationToken.None);
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await Task.Delay(1000);

                            MessagingCenter.Send<object, string>(this, "ScrollToLastMessage", string.Empty);
                        });

                    }, CancellationToken.None);


                }
            }

            SwitchToPage(chatViewPage);
        }

        /// <summary>
        /// NOT A GOOD IDEA TO CALL THIS - WE WANT ALL MESSAGE BUBBLES
        /// </summary>
        public void RemoveChatView()
        {
            var chatViewType = typeof(ChatViewPage);
            // Does nothing when the chat page was never loaded.
            if (loadedPages.ContainsKey(chatViewType))
            {
                Page cp = loadedPages[chatViewType];
                // The stored page may be a NavigationPage wrapper; the view model is then taken
                // from its root page.
                ChatViewModel cvm = ((cp as NavigationPage)?.RootPage ?? cp).BindingContext as ChatViewModel;
                if (cvm != null)
                {
                    cvm.DetachListeners.Execute(this);
                }
                loadedPages.Remove(chatViewType);
                // Clearing the field makes the next SwitchToChatView build a new page and attach
                // listeners again.
                chatViewPage = null;
            }
        }
    }
}
