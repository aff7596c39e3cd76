/*
 * Signals a detected clock manipulation: LicenseChecker's EvaluateDemoTimeSpan throws it when the
 * time since installation is negative, and its demo checks catch it and report false.
 */
using System;
using System.Runtime.Serialization;

namespace Siemens.eaSieClient.eaSieClient.eaSieLicenseChecker
{
    [Serializable]
    public class ManipulationLicenseException : Exception
    {
        public ManipulationLicenseException()
        {
        }

        public ManipulationLicenseException(string message) : base(message)
        {
        }

        public ManipulationLicenseException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected ManipulationLicenseException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
