/*
 * Event data holding an IMessage and an IsNewMessage flag that starts true for every instance.
 */
using System;
using eaSieAppPlatforms.Interfaces;

namespace eaSieAppPlatforms
{
    public class MessageEventArgs : EventArgs
    {
        /// <summary>
        /// One shared instance with a null Message; setting IsNewMessage on it changes it for every
        /// holder of Default.
        /// </summary>
        private static readonly MessageEventArgs _default = new MessageEventArgs();

        public static MessageEventArgs Default => _default;

        public IMessage Message { get; }

        public bool IsNewMessage { get; set; }

        private MessageEventArgs()
        {
            IsNewMessage = true;
        }

        /// <summary>
        /// Chains to the private constructor so IsNewMessage starts true here too.
        /// </summary>
        public MessageEventArgs(IMessage msg) : this()
        {
            this.Message = msg;
        }
    }
}
