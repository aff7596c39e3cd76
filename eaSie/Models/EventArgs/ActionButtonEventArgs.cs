/*
 * Event data carrying a list of action buttons.
 */
using System.Collections.Generic;
using eaSieAppPlatforms.Interfaces;

namespace eaSie.Models.EventArgs
{
    public class ActionButtonEventArgs : System.EventArgs
    {
        public IList<IActionButton> ActionButtons { get; }
        /// <summary>
        /// A single shared instance holding an empty array; every use of Default receives this same
        /// object.
        /// </summary>
        private static ActionButtonEventArgs _default = new ActionButtonEventArgs(new ActionButton[]{});

        public static ActionButtonEventArgs Default => _default;

        public ActionButtonEventArgs(IList<IActionButton> buttons)
        {
            // Keeps the caller's list reference as given.
            ActionButtons = buttons; 
        }
    }
}
