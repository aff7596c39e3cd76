/*
 * Immutable event data pairing a ConnectionCodeEnum with a display message and optional error
 * details.
 */
using System;

namespace eaSieAppPlatforms
{
    public class ReportAppStateEventArgs : EventArgs
    {

        private readonly string m_MessageRepresentation;
        private readonly string m_ErrorDetails;
        private readonly ConnectionCodeEnum m_InternalCode;

        public string MessageRepresentation { get { return m_MessageRepresentation; } }
        public string ErrorDetails { get { return m_ErrorDetails; } }
        public ConnectionCodeEnum InternalCode { get { return m_InternalCode; } }

        /// <summary>
        /// ErrorDetails stays null when this constructor is used.
        /// </summary>
        public ReportAppStateEventArgs(ConnectionCodeEnum code, string repMessage)
        {
            this.m_InternalCode = code;
            this.m_MessageRepresentation = repMessage;
        }

        public ReportAppStateEventArgs(ConnectionCodeEnum code, string repMessage, string errorDetails)
        {
            this.m_InternalCode = code;
            this.m_MessageRepresentation = repMessage;
            this.m_ErrorDetails = errorDetails;
        }
    }
}
