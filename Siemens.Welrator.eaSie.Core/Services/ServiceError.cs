namespace Siemens.Welrator.eaSie.Core.Services
{
    /// <summary>
    /// Service error.
    /// </summary>
    public sealed class ServiceError
    {
        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        /// <value>The status.</value>
        public int Status { get; set; }
        /// <summary>
        /// Gets or sets the error code.
        /// </summary>
        /// <value>The error code.</value>
        public int ErrorCode { get; set; }
        /// <summary>
        /// Gets or sets the error message.
        /// </summary>
        /// <value>The error message.</value>
        public string ErrorMessage { get; set; }
        /// <summary>
        /// Gets or sets the detail info.
        /// </summary>
        /// <value>The detail info.</value>
        public string DetailInfo { get; set; }
        /// <summary>
        /// Gets or sets error data.
        /// </summary>
        /// <value>The error data.</value>
        public object ErrorData { get; set; }
    }
}
