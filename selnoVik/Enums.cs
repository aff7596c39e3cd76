/*
 * Enumerations used as log arguments; SerilogFormatProvider renders categories by name and
 * sequence types as markers.
 */
using System;

namespace selnoVik
{
    public enum LogCategory
    {
        Exception,
        Diagnostic,
        Performance,
        Usability,
        Telemetry,
        NET
    }
    public enum LogSequenceType
    {
        Default,
        Entry,
        Exit
    }
}
