/*
 * Stores chat messages: adds, updates and counts them, lists those of one user, and deletes them
 * all. Downloads are deleted by their own call.
 */
using System;
using System.Collections.Generic;

namespace eaSieAppPlatforms.Interfaces
{
    public interface IMessagesRepository
    {
        event EventHandler<EventArgs> MessagesCleared;

        void Add(IMessage message);

        IEnumerable<IMessage> GetUserItems(string userName);

        bool UpdateMessage(IMessage message);

        void DeleteAllMessages();

        int CountMessages();

        void DeleteDownloads();
    }
}
