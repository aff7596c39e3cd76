namespace eaSie.Interfaces
{
    /// <summary>
    ///     Permissions and device settings of the platform.
    /// </summary>
    public interface IPermissions
    {
        /// <summary>
        /// Tells whether the app may currently show notifications.
        /// </summary>
        bool GetNotificationPermission();

        void OpenDeviceSettings(string deviceSetting);
    }
}
