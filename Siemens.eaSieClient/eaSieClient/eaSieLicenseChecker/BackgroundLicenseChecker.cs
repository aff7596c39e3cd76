/*
 * Raises TimeOutHandler when a demo period ends or when the system clock appears to jump. Timers
 * are created only for a non-zero duration. One fires once at the end of the period. The other
 * fires after 60 seconds and re-arms itself while the measured wall-clock gap stays between 50 and
 * 70 seconds. Callbacks run on thread-pool threads.
 */
using System;
using System.Threading;

namespace Siemens.eaSieClient.eaSieClient.eaSieLicenseChecker
{
    internal class BackgroundLicenseChecker : IDisposable
    {
        private readonly Timer? timEndOfDemo;
        private Timer? timTimeCheck;
        private DateTime previousTimeStamp;

        private const int ScalerForSecond = 1000; //will be miliseconds
        private const int Cycle = 60; //will be the time interval for checking
        private const int DeltaTimeSpan = 10; //is the maximum difference

        public event EventHandler<BackgroundDetectionReasonEventArgs>? TimeOutHandler;

        public BackgroundLicenseChecker(TimeSpan timeTillEnd)
        {
            if (timeTillEnd != TimeSpan.Zero)
            {
                // Fractional seconds are truncated before scaling, so 90.7 seconds becomes a due
                // time of 90000 ms. A period of 0 makes the timer fire only once.
                timEndOfDemo = new Timer(DemoExpired, this, (long)timeTillEnd.TotalSeconds * ScalerForSecond, 0);
                previousTimeStamp = DateTime.Now;
                timTimeCheck = new Timer(CyclicTimerExpired, this, Cycle * ScalerForSecond, 0);
            }
        }

        private void CyclicTimerExpired(object? sender)
        {
            if (sender is not null)
            {
                DateTime timeStamp = DateTime.Now;
                double dif = (timeStamp - previousTimeStamp).TotalSeconds;

                // Compare with constant because a real difference is only 10 seconds or more
                if (dif is < (Cycle - DeltaTimeSpan) or > (Cycle + DeltaTimeSpan))
                {
                    // If the clock is set back an hour, the gap is near -3540 seconds, which is
                    // outside the 50 to 70 window. After this event is raised, no further check is
                    // scheduled.
                    TimeOutHandler?.Invoke(this,
                        new BackgroundDetectionReasonEventArgs(ExpireReason.SystemClockManipulated));
                    return;
                }

                previousTimeStamp = timeStamp;
                //Recalc Timer for restart the next Timeperiod
                timTimeCheck = new Timer(CyclicTimerExpired, this, Cycle * ScalerForSecond, 0);
            }
        }

        private void DemoExpired(object? sender)
        {
            if (sender is not null)
            {
                TimeOutHandler?.Invoke(this,
                    new BackgroundDetectionReasonEventArgs(ExpireReason.DemoExpiredNormally));
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                timEndOfDemo?.Dispose();
                timTimeCheck?.Dispose();
            }
        }
    }
}
