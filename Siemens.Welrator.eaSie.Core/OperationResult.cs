namespace Siemens.Welrator.eaSie.Core
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;

    public class OperationResult
    {
        /// <summary>
        /// A null internalMessage becomes an empty sequence, so InternalMessages is never null and
        /// can be enumerated directly.
        /// </summary>
        public OperationResult(bool isSuccess, HttpStatusCode statusCode, string mainMessage, IEnumerable<string> internalMessage)
        {
            if (internalMessage == null)
            {
                internalMessage = Enumerable.Empty<string>();
            }

            this.StatusCode = statusCode;
            IsSuccess = isSuccess;
            MainMessage = mainMessage;
            InternalMessages = internalMessage;
        }

        /// <summary>
        /// The chained constructors default the status to OK regardless of isSuccess, and
        /// MainMessage to an empty string.
        /// </summary>
        public OperationResult(bool isSuccess) : this(isSuccess, HttpStatusCode.OK)
        {
        }

        public OperationResult(bool isSuccess, HttpStatusCode statusCode) : this(isSuccess, statusCode, string.Empty)
        {
        }

        public OperationResult(bool isSuccess, HttpStatusCode statusCode, string mainMessage) : this(isSuccess, statusCode, mainMessage, null)
        {
        }

        public bool IsSuccess { get; private set; }

        public HttpStatusCode StatusCode { get; private set; }

        public string MainMessage { get; private set; }

        public IEnumerable<string> InternalMessages { get; private set; }
    }

    /// <summary>
    /// Generic version of operation result.
    /// This is used when you need to return a specific retVal from a method.
    ///  You can set the returned value using Data property.
    ///  If you send the object as constructor argument then set the 'success = true'.
    /// </summary>
    /// <typeparam name="T">Type of returned Data</typeparam>
    public class OperationResult<T> : OperationResult
    {
        /// <summary>
        /// Data is stored as given after the base state is set. Null or default(T) is accepted,
        /// even with isSuccess true.
        /// </summary>
        public OperationResult(T data, bool isSuccess, HttpStatusCode statusCode, string mainMessage, IEnumerable<string> internalMessage)
            : base(isSuccess, statusCode, mainMessage, internalMessage)
        {
            Data = data;
        }

        public OperationResult(T data, bool isSuccess) : base(isSuccess)
        {
            Data = data;
        }

        public OperationResult(T data, bool isSuccess, HttpStatusCode statusCode) : base(isSuccess, statusCode)
        {
            Data = data;
        }

        public OperationResult(T data, bool isSuccess, HttpStatusCode statusCode, string mainMessage) : base(isSuccess, statusCode, mainMessage)
        {
            Data = data;
        }

        public T Data { get; private set; }
    }
}
