using System;

namespace Siemens.eaSieClient.eaSieClient.eaSieLicenseChecker
{
    /// <summary>
    /// This class checks possible license which are available on the computer.
    /// In order to distingush which mode is detected and installed both types of licenses can be checked via methods exposed publicly.
    /// Additionally there is a function to check if demo mode is running and the number of days when the demo is running which
    /// could be helpfull for an application which wants to show licence relevant information i.e. in the GUI
    /// via MessageBox or in any other way.
    /// There is limited availability for the demo which can fail based on different reason. If that is the case an event is raised providing
    /// information about the reason for expiration.
    /// Based on the setting for the demo which is free per definitionem the package is shut down after 30 days.
    /// </summary>
    public class LicenseChecker : IDisposable
    {
        /// <summary>
        /// Event to subscribe for getting information about discrepancies which would allow running or are
        /// running already without a valid license.
        /// So this event informs the system that no valid license is present and that the current running modes
        /// do not have enough license coverage to do any operation. Event arg contains hints for those situations:
        /// 1. Clock Manipulation
        /// 2. Packages are removed
        /// 3. Demo is over
        /// </summary>
        public event EventHandler<DemoExpiredEventArgs> DemoExpireHandler;
        /// <summary>
        /// Supplies installation dates and license flags. The second constructor replaces it with a
        /// mock.
        /// </summary>
        private readonly IRegistryReader reader;
        private const int DemoDays = 30;
        private BackgroundLicenseChecker blc;
        private HiddenConsistencyCheck hideChecker;
        private readonly IFileManager fileManager;
        /// <summary>
        /// Default ctor
        /// </summary>
        public LicenseChecker()
        {
            reader = new RegistryReader();
            fileManager = new FileManager();
        }
        /// <summary>
        /// Internal use for unit tests making the registryReader and the filemanager replacable which is then mocked
        /// </summary>
        /// <param name="registryReader">regionry reader interface which is mockable for UT</param>
        /// <param name="fileManager">file manager interface which is mockable for UT</param>
        public LicenseChecker(IRegistryReader registryReader, IFileManager fileManager)
        {
            reader = registryReader;
            this.fileManager = fileManager;
        }
        /// <summary>
        /// Check if the core package is licensed and will work without demo functions.
        /// </summary>
        /// <returns>true if core package is licensed.</returns>
        public bool CheckCorePackageLicensed()
        {
            return reader.CheckLicensedModeOfCorePackage();
        }
        /// <summary>
        /// Check if either the PCS7 adapter is licensed or the notification adapter.
        /// </summary>
        /// <returns>true if one of the PCS7 adapters is licensed.</returns>
        public bool CheckPCS7PackageLicensed()
        {
            return reader.CheckLicensePCS7Adapter() || reader.CheckLicenseNotificationAdapter();
        }
        /// <summary>
        /// Check if core package runs in demo mode which would be the case without any license key being available.
        /// </summary>
        /// <returns>true if package is not licensed and is in demo mode</returns>
        public bool CheckDemoVersionCorePackage()
        {
            var demoIsInvalid = false;
            hideChecker = new HiddenConsistencyCheck("Core", fileManager);
            DateTime utcTsNow = DateTime.UtcNow;
            DateTime utcTsInstallation = reader.GetCoreInstallationDate();
            // MinValue from the reader means there is no installation date. In that case, or when
            // the consistency check rejects the date, the method returns false without raising an
            // event.
            if (utcTsInstallation != DateTime.MinValue && hideChecker.CheckValidDate(utcTsInstallation))
            {
                TimeSpan diff = utcTsNow - utcTsInstallation;
                try
                {
                    // Within 30 days this returns true and starts background watching. After 30
                    // days it raises DemoExpireHandler and returns false.
                    demoIsInvalid = EvaluateDemoTimeSpan(demoIsInvalid, diff);
                }
                catch (ManipulationLicenseException)
                {
                    // A clock earlier than the installation date gives false here, and no event is
                    // raised.
                    demoIsInvalid = false;
                }
            }

            return demoIsInvalid;
        }
        /// <summary>
        /// Check if PCS7 adapter runs in demo mode which would be the case without any license key being available.
        /// </summary>
        /// <returns>true if package is not licensed and is in demo mode</returns>
        public bool CheckDemoPCS7Adapter()
        {
            var demoIsInvalid = false;
            hideChecker = new HiddenConsistencyCheck("PCS7", fileManager);
            DateTime utcTsNow = DateTime.UtcNow;
            DateTime utcTsInstallation = reader.GetPCS7AdapterInstallationDate();
            if (utcTsInstallation != DateTime.MinValue && hideChecker.CheckValidDate(utcTsInstallation))
            {
                TimeSpan diff = utcTsNow - utcTsInstallation;
                try
                {
                    demoIsInvalid = EvaluateDemoTimeSpan(demoIsInvalid, diff);
                }
                catch (ManipulationLicenseException)
                {
                    demoIsInvalid = false;
                }
            }

            return demoIsInvalid;
        }
        /// <summary>
        /// Check if  notification adapter runs in demo mode which would be the case without any license key being available.
        /// Regardless of the fact if PCS7 adapter or notification adapter is installed, which means that only one
        /// timestamp apply at one point in time, where PCS7 adapter is the master timestamp.
        /// In fact both adapters use in the background the same timestamp since it makes no sense to have different starting points
        /// because they are necessary for the same task which is updating HMI runtimes.
        /// </summary>
        /// <returns>true if package is not licensed and is in demo mode</returns>
        public bool CheckDemoNotificationAdapter()
        {
            var demoIsInvalid = false;
            // Uses the same "PCS7" key as the adapter check, matching the shared timestamp
            // described above. The date is still read from the notification adapter entry.
            hideChecker = new HiddenConsistencyCheck("PCS7", fileManager);
            DateTime utcTsNow = DateTime.UtcNow;
            DateTime utcTsInstallation = reader.GetNotificationAdapterInstallationDate();
            if (utcTsInstallation != DateTime.MinValue && hideChecker.CheckValidDate(utcTsInstallation))
            {
                TimeSpan diff = utcTsNow - utcTsInstallation;
                try
                {
                    demoIsInvalid = EvaluateDemoTimeSpan(demoIsInvalid, diff);
                }
                catch (ManipulationLicenseException)
                {
                    demoIsInvalid = false;
                }
            }

            return demoIsInvalid;
        }
        private void InitializeBackgroundLicenseHandling(TimeSpan timeTillEndOfDemo)
        {
            // With zero time remaining there is nothing to watch, so no timers are started.
            if (timeTillEndOfDemo != TimeSpan.Zero)
            {
                blc = new BackgroundLicenseChecker(timeTillEndOfDemo);
                blc.TimeOutHandler += HandleRuntimeExpireDemo;
            }
        }
        private void HandleRuntimeExpireDemo(object sender, BackgroundDetectionReasonEventArgs e)
        {
            if (sender != null)
            {
                // Unsubscribing here makes only the first reported reason get forwarded. A later
                // timer callback from this checker is not passed on.
                blc.TimeOutHandler -= HandleRuntimeExpireDemo;
                // The event args carry a fixed one second, not the elapsed demo time.
                DemoExpireHandler?.Invoke(this, new DemoExpiredEventArgs(TimeSpan.FromSeconds(1), e.Reason));
            }
        }
        /// <summary>
        /// Callers pass false for result. It is returned unchanged when the demo is over, so that
        /// case reads as not in demo.
        /// </summary>
        private bool EvaluateDemoTimeSpan(bool result, TimeSpan diff)
        {
            // A negative span means the current time is earlier than the installation date.
            if (diff.TotalSeconds < 0)
            {
                throw new ManipulationLicenseException("System clock was manipulated");
            }

            // Installed 31 days ago: 31 is greater than 30, so the event is raised and false is
            // returned. Exactly 30.0 days still counts as in demo.
            if (diff.TotalDays > DemoDays)
            {
                DemoExpireHandler?.Invoke(this, new DemoExpiredEventArgs(diff, ExpireReason.DemoExpiredNormally));
            }
            else
            {
                result = true;
                // Watches the remaining demo time. Installed 12 days ago, the end timer fires in
                // 18 days.
                InitializeBackgroundLicenseHandling(TimeSpan.FromDays(DemoDays) - diff);
            }

            return result;
        }
        #region Dispose

        private bool disposedValue; // To detect redundant calls

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    blc?.Dispose();
                    hideChecker?.Dispose();
                }

                disposedValue = true;
            }
        }
        /// <summary>
        /// The finalizer passes false, so the timers and the consistency check are not touched from
        /// the finalizer thread.
        /// </summary>
        ~LicenseChecker()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(false);
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);

            // Suppressing finalization is safe because the managed resources were already released
            // by Dispose(true).
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
