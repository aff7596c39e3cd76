/*
 * Component categories numbered 0 to 7 in declaration order, with no explicit values.
 */
namespace Siemens.Welrator.eaSie.Core.Enum
{
    public enum EaSieComponetTypeVisual
    {
        Adapter,
        DocumentAdapter,
        OPCUAAdapter,
        PCS7Adapter,
        NotificationAdapter,
        DesktopUI,
        MobileUI,
        Worker
    }
}
