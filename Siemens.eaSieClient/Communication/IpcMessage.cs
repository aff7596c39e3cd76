using Newtonsoft.Json;
using System;

namespace Siemens.eaSieClient.Communication
{
    /// <summary>
    /// This class implements a simple ipc message format which should be used for all ipc messages.
    /// </summary>
    public class IpcMessage
    {
        /// <summary>
        /// This constructor initializes an IcpMessage with empty values.
        /// </summary>
        public IpcMessage()
        {
            MessageType = 0;
            Message = string.Empty;
        }
        /// <summary>
        /// This constructor initializes an IcpMessage with a passed message.
        /// The passed message is Json decoded into an IpcMessage.
        /// </summary>
        public IpcMessage(string message)
        {
            // Expects the JSON that ToString produces; MessageType and Message are copied from the
            // parsed object.
            IpcMessage parsed = JsonConvert.DeserializeObject<IpcMessage>(message);
            MessageType = parsed.MessageType;
            Message = parsed.Message;
        }

        /// <summary>
        /// The message type describes the type of a message sent through a named pipe.
        /// </summary>
        public int MessageType { get; set; }
        /// <summary>
        /// The message provides a standard string message to be sent or received.
        /// </summary>
        public string Message { get; set; }

        /// <returns>The value as an instance of T type.</returns>
        public T GetValue<T>()
        {
            // Message holds the value itself as JSON, e.g. "42" gives 42 for GetValue<int>().
            return JsonConvert.DeserializeObject<T>(Message);
        }
        /// <summary>
        /// Serializes the message.
        /// </summary>
        public override string ToString()
        {
            // Only these two properties are written, e.g. {"MessageType":3,"Message":"x"}.
            return JsonConvert.SerializeObject(new
            {
                MessageType,
                Message
            });
        }
    }

    public class IpcMessageType
    {
        /// <summary>
        /// 0, the same value a null IpcMessageType converts to.
        /// </summary>
        public static readonly int None = default(int);

        public int Value { get; set; }

        public IpcMessageType()
        {
            Value = 0;
        }

        public IpcMessageType(int value)
        {
            Value = value;
        }

        public static implicit operator int(IpcMessageType ipcMessageType)
        {
            // A null reference converts to 0 instead of throwing.
            return ipcMessageType?.Value ?? 0;
        }

        public static implicit operator IpcMessageType(int value)
        {
            return new IpcMessageType(value);
        }
    }

    [Serializable]
    public class IpcException : Exception
    {
        public IpcException() { }
        public IpcException(string message) : base(message) { }
        public IpcException(string message, Exception inner) : base(message, inner) { }
        protected IpcException(
          System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context) : base(info, context)
        { }
    }
}
