using System;

namespace selnoVik
{
    public enum LogCategory
    {
        Exception,
        Diagnostic,
        Performance,
        Usability,
        Telemetry
    }
    public enum LogSequenceType
    {
        Default,
        Entry,
        Exit
    }
}
