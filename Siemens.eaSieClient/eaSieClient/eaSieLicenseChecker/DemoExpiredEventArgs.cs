using System;

namespace Siemens.eaSieClient.eaSieClient.eaSieLicenseChecker
{
    /// <summary>
    /// Event containing the time after expire
    /// </summary>
    public class DemoExpiredEventArgs : EventArgs
    {
        private readonly TimeSpan m_TimeAfterExpire;
        private readonly ExpireReason m_Reason;

        public TimeSpan TimeAfterExpire { get { return m_TimeAfterExpire; } }

        public ExpireReason Reason { get { return m_Reason; } }

        /// <summary>
        /// Constructor for event containin time after demo expired 
        /// </summary>
        /// <param name="time"></param>
        public DemoExpiredEventArgs(TimeSpan time, ExpireReason reason)
        {
            // A zero time leaves both TimeAfterExpire and Reason at their defaults, and the given
            // reason is dropped.
            if (time != TimeSpan.Zero)
            {
                m_TimeAfterExpire = time;
                m_Reason = reason;
            }
        }
    }
}
