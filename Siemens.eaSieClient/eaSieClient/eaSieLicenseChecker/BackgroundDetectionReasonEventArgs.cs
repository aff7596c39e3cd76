using System;

namespace Siemens.eaSieClient.eaSieClient.eaSieLicenseChecker
{
    /// <summary>
    /// Event containing the reason for the elapse
    /// </summary>
    public class BackgroundDetectionReasonEventArgs : EventArgs
    {
        private readonly ExpireReason m_Reason;

        public ExpireReason Reason { get { return m_Reason; } }

        /// <summary>
        /// Event containing the reason for the elapse
        /// </summary>
        /// <param name="reason"></param>
        public BackgroundDetectionReasonEventArgs(ExpireReason reason)
        {
            m_Reason = reason;
        }
    }
}
