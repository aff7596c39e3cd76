/*
 * Event arguments carrying one object of type T, set only at construction.
 */
using System;

namespace eaSieClient.eaSieClient;

public class SseObjectReceivedEventArgs<T> : EventArgs
{
    public T SseObject { get; }
    public SseObjectReceivedEventArgs(T sseObject)
    {
        SseObject = sseObject;
    }
}
