/*
 * Two component states: Added has value 0 and Approved has 1.
 */
namespace Siemens.Welrator.eaSie.Core.Enum
{
    public enum ComponentStatus
    {
        Added,
        Approved
    }
}
