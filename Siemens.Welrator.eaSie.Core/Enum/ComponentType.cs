/*
 * Component types: UI is 0, Worker is 1 and Adapter is explicitly 3, so 2 is unused.
 */
namespace Siemens.Welrator.eaSie.Core.Enum
{
    public enum EaSieComponentType
    {
        UI,
        Worker,
        Adapter = 3
    }
}
