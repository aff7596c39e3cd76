namespace Siemens.eaSieClient.eaSieClient.eaSieLicenseChecker
{
    /// <summary>
    /// An enum describing why the trial version has expired
    /// </summary>
    public enum ExpireReason
    {
        // The trial version is expired due to lasting up to the end date
        DemoExpiredNormally,

        // The evaluation function might be manipulated by the user;
        SystemClockManipulated
    }
}
