using System;
using System.Collections.Generic;
using System.ComponentModel;
using Xamarin.Forms;

namespace eaSie.Views
{
    /// <summary>
    /// This is a helper class dealing with the back navigation button in the
    /// toolbar that needs slightly different behaviours in different situations
    /// </summary>
    internal class BackButtonViewSupport
    {
        private readonly string propertyNameForToggle;
        private readonly Func<bool> propertyRetriever;
        private readonly EventHandler clickedHandler;
        private ToolbarItem backItem = null;
        readonly IList<ToolbarItem> toolbarItems;

        public BackButtonViewSupport(string buttonToggleProperty, Func<bool> propertyRetriever, EventHandler clickedHandler, IList<ToolbarItem> items)
        {
            propertyNameForToggle = buttonToggleProperty;
            this.propertyRetriever = propertyRetriever;
            this.clickedHandler = clickedHandler;
            toolbarItems = items;
        }

        /// <summary>
        /// This is for reacting to changes of the bound property.
        /// It adds or removes the Back button to or from the ToolbarItems
        /// </summary>
        /// <param name="sender"> the sender as of delegate signature</param>
        /// <param name="e">change detail</param>
        internal void PropertyChangedInView(object sender, PropertyChangedEventArgs e)
        {
            // Only changes of the configured property toggle the button; a null property name from
            // the event never matches, so those events are ignored.
            if (propertyNameForToggle.Equals(e.PropertyName, StringComparison.InvariantCulture))
            {
                if (propertyRetriever())
                {
                    // The item is created once and kept, so the click handler is attached only
                    // once however often the button is shown.
                    if (backItem == null)
                    {
                        backItem = new ToolbarItem
                        {
                            IconImageSource = new FileImageSource { File = "outline_chevron_left_white_18dp.png" },
                            Order = ToolbarItemOrder.Primary,
                            Priority = 0
                        };
                        backItem.Clicked += clickedHandler;
                    }

                    // The add and remove are posted to the main thread, because the property
                    // change may be raised elsewhere and toolbar items belong to the UI.
                    Device.BeginInvokeOnMainThread(() => toolbarItems.Add(backItem));
                }
                else if (backItem != null)
                {
                    Device.BeginInvokeOnMainThread(() => toolbarItems.Remove(backItem));
                }
            }
        }
    }
}
