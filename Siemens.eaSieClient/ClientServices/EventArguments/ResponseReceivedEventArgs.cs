/*
 * Carries one chat answer from the message stream to the ResponseReceived and
 * AliveNotificationReceived handlers.
 */
using System;
using Siemens.evviMex.ClientServices.Contracts;

namespace Siemens.evviMex.ClientServices.EventArguments
{
    public class ResponseReceivedEventArgs : EventArgs
    {
        public ResponseReceivedEventArgs(ChatCommandAnswer chatCommandAnswer)
        {
            ChatCommandAnswer = chatCommandAnswer;
        }

        public ChatCommandAnswer ChatCommandAnswer { get; }
    }
}
