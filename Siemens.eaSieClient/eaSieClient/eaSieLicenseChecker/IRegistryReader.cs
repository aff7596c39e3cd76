using System;

namespace Siemens.eaSieClient.eaSieClient.eaSieLicenseChecker
{
    /// <summary>
    /// Represents interface for reading data in system's registry.
    /// </summary>
    public interface IRegistryReader
    {
        /// <summary>
        /// Gets installation date of eaSieCore.
        /// </summary>
        DateTime GetCoreInstallationDate();

        /// <summary>
        /// Gets installation date of PCS7 Adapter.
        /// </summary>
        DateTime GetPCS7AdapterInstallationDate();

        /// <summary>
        /// Gets installation date of eaSieNotificationAdapter.
        /// </summary>
        DateTime GetNotificationAdapterInstallationDate();

        /// <summary>
        /// Gets installation date of PCS7 Adapter package.
        /// </summary>
        DateTime GetPCS7PackageInstallation();

        /// <summary>
        /// Checks if Core is licensed
        /// </summary>
        bool CheckLicensedModeOfCorePackage();

        /// <summary>
        /// Checks if PCS7Adapter is licensed
        /// </summary>
        bool CheckLicensePCS7Adapter();

        /// <summary>
        /// Checks if NotificationAdapter is licensed
        /// </summary>
        bool CheckLicenseNotificationAdapter();
    }
}
