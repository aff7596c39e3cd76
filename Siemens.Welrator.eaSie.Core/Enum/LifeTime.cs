/*
 * Three lifetime options: PerScope is 0, PerContainer is 1 and PerRequest is 2.
 */
namespace Siemens.Welrator.eaSie.Core.Enum
{
    public enum LifeTime
    {
        PerScope,
        PerContainer,
        PerRequest
    }
}
