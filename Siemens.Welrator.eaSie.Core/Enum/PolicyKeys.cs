/*
 * Two keys naming HTTP policies, visible only inside this assembly.
 */
namespace Siemens.Welrator.eaSie.Core.Enum
{
    internal enum PolicyKeys
    {
        HttpTransientPolicy,
        HttpCircuitBreakerPolicy
    }
}
