using System;
using System.Globalization;
using Microsoft.Win32;

namespace Siemens.eaSieClient.eaSieClient.eaSieLicenseChecker
{
    /// <summary>
    /// Reads per-component install dates and license flags under a fixed local-machine registry
    /// path. Any missing key, missing value or caught failure gives demo-mode results: MinValue or
    /// false.
    /// </summary>
    internal class RegistryReader : IRegistryReader
    {
        private const string rootKeyRegistry = @"SOFTWARE\WOW6432Node\Siemens\Automation\_InstalledSW";
        private const string subKeyDetectLicense = @"\EditionMain";
        private const string InstallationDateKey = "InstalledDate";
        private const string LicenseKey = "LicenseKey";
        private const string CoreInstallation = "EASIE";
        private const string PCS7AdapterInstallation = "EASIEPCS7";
        private const string PCS7NotificationAdapterInstallation = "EASIENOTIFICATION";
        private readonly RegistryKey regKey;

        /// <summary>
        /// Ctor which checks if OS is Windows and thus supported and opens already registry key.
        /// </summary>
        /// <exception cref="PlatformNotSupportedException">if the OS is not Windows</exception>
        public RegistryReader()
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                // OpenSubKey returns null when the path is absent. Every getter checks regKey for
                // null and then reports demo mode.
                regKey = Registry.LocalMachine.OpenSubKey(rootKeyRegistry);
            }
            else
            {
                throw new PlatformNotSupportedException(
                    "Cannot detect windows operating system - required for registry api calls");
            }
        }

        private DateTime GetInstallationDateForComponent(string componentKey)
        {
            DateTime installDate = DateTime.MinValue;
            if (regKey != null && !string.IsNullOrWhiteSpace(componentKey))
            {
                // This builds a path relative to the root key, for example "EASIE" +
                // "\EditionMain" gives EASIE\EditionMain.
                string key = componentKey + subKeyDetectLicense;
                try
                {
                    RegistryKey sub = regKey.OpenSubKey(key);
                    if (sub != null)
                    {
                        //overwrite already checked date with purpose to add hiding functionality
                        //still no license key means demo is active --> datetime.minvalue again
                        installDate = ParseDateTimeFromRegValue((string)sub.GetValue(InstallationDateKey));
                        // This is reached only for a value that is present but unparsable, or that
                        // equals MinValue. A missing value makes ParseExact throw
                        // ArgumentNullException, which is caught below, so the result stays
                        // MinValue and nothing is written.
                        if (installDate == DateTime.MinValue)
                        {
                            WriteUTCTimeStampForDemo(componentKey);
                            // The current time is returned even if the write did not take effect.
                            // In that case each later call stamps and returns a newer time.
                            installDate = DateTime.UtcNow;
                        }
                    }
                }
                catch (Exception e) when (e is ArgumentNullException || e is ObjectDisposedException || e is System.Security.SecurityException)
                {
                    //handling of execption -> return value indicates demo mode
                }
            }

            return installDate;
        }

        private void WriteUTCTimeStampForDemo(string componentKey)
        {
            if (regKey != null && !string.IsNullOrWhiteSpace(componentKey))
            {
                string key = componentKey + subKeyDetectLicense;
                try
                {
                    // The key is opened writable, which needs write rights on the machine hive.
                    // Access failures are swallowed and leave the stored value unchanged.
                    RegistryKey sub = regKey.OpenSubKey(key, true);
                    if (sub != null)
                    {
                        // The value is stored with the same invariant "s" pattern
                        // (yyyy-MM-ddTHH:mm:ss) that ParseDateTimeFromRegValue expects. Changing
                        // one without the other makes every stored date unreadable.
                        sub.SetValue(InstallationDateKey, DateTime.UtcNow.ToString("s", CultureInfo.InvariantCulture),
                            RegistryValueKind.String);
                    }
                }
                catch (Exception e) when (e is ArgumentNullException || e is ObjectDisposedException ||
                                          e is ArgumentException || e is UnauthorizedAccessException ||
                                          e is System.IO.IOException || e is System.Security.SecurityException)
                {
                    //handling of execption -> return value indicates demo mode
                }
            }
        }

        private static DateTime ParseDateTimeFromRegValue(string date)
        {
            try
            {
                // Only FormatException is caught here. A null date throws ArgumentNullException to
                // the caller.
                return DateTime.ParseExact(date, "s", CultureInfo.InvariantCulture);
            }
            catch (FormatException)
            {
                return DateTime.MinValue;
            }
        }

        private bool GetLicenseStatusOfComponent(string componentKey)
        {
            bool licensed = false;
            if (regKey != null && !string.IsNullOrWhiteSpace(componentKey))
            {
                string key = componentKey + subKeyDetectLicense;
                try
                {
                    RegistryKey sub = regKey.OpenSubKey(key);
                    if (sub != null)
                    {
                        // A missing value converts to false, and a DWORD value converts to true
                        // when non-zero. A string value must read "True" or "False", in any letter
                        // case.
                        licensed = Convert.ToBoolean(sub.GetValue(LicenseKey), CultureInfo.InstalledUICulture);
                    }
                }
                catch (Exception e) when (e is ArgumentNullException || e is ObjectDisposedException || e is System.Security.SecurityException)
                {
                    //handling of execption -> return value indicates demo mode
                }
            }

            return licensed;
        }

        /// <summary>
        /// get the installation date of the Core component.
        /// </summary>
        /// <returns>either the date fetched from the registry key or MinValue if not available</returns>
        public DateTime GetCoreInstallationDate()
        {
            return GetInstallationDateForComponent(CoreInstallation);
        }

        /// <summary>
        /// get the installation date of the PCS7 adapter component
        /// </summary>
        /// <returns>either the date fetched from the registry key or MinValue if not available</returns>
        public DateTime GetPCS7AdapterInstallationDate()
        {
            return GetInstallationDateForComponent(PCS7AdapterInstallation);
        }

        /// <summary>
        /// get the installation date of the notification adapter component
        /// </summary>
        /// <returns>either the date fetched from the registry key or MinValue if not available</returns>
        public DateTime GetNotificationAdapterInstallationDate()
        {
            return GetInstallationDateForComponent(PCS7NotificationAdapterInstallation);
        }

        /// <summary>
        /// get the installation date of the PCS7 package whereas both installation types are checked and compared.
        /// Decision for returning PCS7 adapter date or notification adapter depends which date comes first, as this
        /// is incidentally the time from which the license will expire.
        /// </summary>
        /// <returns>either the date fetched from the registry key or MinValue if not available</returns>
        public DateTime GetPCS7PackageInstallation()
        {
            DateTime pcs7adapter = GetInstallationDateForComponent(PCS7AdapterInstallation);
            DateTime notificationAdapter = GetInstallationDateForComponent(PCS7NotificationAdapterInstallation);
            // MinValue sorts first, so if either component has no date the result is MinValue. On
            // equal dates the notification adapter's value is returned, which is the same date.
            if (DateTime.Compare(pcs7adapter, notificationAdapter) < 0)
            {
                return pcs7adapter;
            }

            return notificationAdapter;
        }

        /// <summary>
        /// Check if license is detected in the registry or possibly even not. If not the package runs in demo mode.
        /// </summary>
        /// <returns>
        /// true if license is detected which is indicated by keyvalue "true" .
        /// false if no key is availble or is set to false explicitly</returns>
        public bool CheckLicensedModeOfCorePackage()
        {
            return GetLicenseStatusOfComponent(CoreInstallation);
        }

        /// <summary>
        /// Check if license for PCS7 adapter is detected in the registry or possibly even not. This would turn component
        /// into demo mode.
        /// </summary>
        /// <returns>
        /// true if license is detected which is indicated by keyvalue "true" .
        /// false if no key is availble or is set to false explicitly</returns>
        public bool CheckLicensePCS7Adapter()
        {
            return GetLicenseStatusOfComponent(PCS7AdapterInstallation);
        }

        /// <summary>
        /// Check if license for notification adapter is detected in the registry or possibly even not.
        /// This would turn component into demo mode.
        /// </summary>
        /// <returns>
        /// true if license is detected which is indicated by keyvalue "true" .
        /// false if no key is availble or is set to false explicitly</returns>
        public bool CheckLicenseNotificationAdapter()
        {
            return GetLicenseStatusOfComponent(PCS7NotificationAdapterInstallation);
        }
    }
}
