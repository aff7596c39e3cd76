/*
 * Component subtypes: the five UI kinds and Worker take the values 0 to 5.
 */
namespace Siemens.Welrator.eaSie.Core.Enum
{
    public enum EaSieComponentSubType
    {
        WPFUI,
        UWPUI,
        AndroidUI,
        iOSUI,
        OtherUI,
        Worker,
        /// <summary>
        /// The explicit values skip 6, 9 to 11, 13 and 14.
        /// </summary>
        PCS7Adapter = 7,
        PCSNeoAdapter = 8,
        OtherAdapter = 12,
        DocumentAdapter = 15,
        OPCUAAdapter = 16,
        NotificationAdapter = 17
    }
}
