/*
 * Holds the connection and component settings a client needs, with defaults of host localhost,
 * port 1883 and the assembly's own version. Setting the component password immediately stores a
 * salted SHA-256 hash of it, as lowercase hex, computed by a CryptoHandler this object owns.
 * Dispose releases that handler.
 */
using System;
using System.Reflection;
using Siemens.eaSieCryptoHandler;

namespace Siemens.eaSieClient
{
    public class AdapterSettings : IAdapterSettings, IDisposable
    {
        private string _eaSieComponentPwd;
        private const int DefaultInfrastructPort = 1883;
        private bool _disposedValue;

        private readonly CryptoHandler _eEaSieClientCryptoHandler;

        public string InfrastructIp { get; set; }
        public int InfrastructPort { get; set; }
        public string ClientName { get; set; }
        public string eaSieComponentName { get; set; }
        public string eaSieComponentUser { get; set; }
        public string eaSieUserLanguage { get; set; }
        public string eaSieComponentPwd
        {
            get { return _eaSieComponentPwd; }
            set
            {
                _eaSieComponentPwd = value;
                // Null or empty passwords give an empty hash without hashing, and any other value
                // gives 64 hex characters. Once Dispose has cleared the handler, setting a
                // non-empty password fails with EaSieCryptoException.
                ComponentUserPasswordHash = string.IsNullOrEmpty(value) ? string.Empty : _eEaSieClientCryptoHandler.CalculateSHA256HashAsString(_eaSieComponentPwd);
            }
        }
        public string ComponentUserPasswordHash { get; private set; }
        public string eaSieComponentTyp { get; set; }
        public string eaSieComponentSubTyp { get; set; }
        public string Version { get; set; }

        /// <summary>
        /// Field initializers run before the constructor body, so this value is already set when it
        /// is copied into Version.
        /// </summary>
        internal readonly string EaSieClientVersion = Assembly.GetAssembly(typeof(AdapterSettings)).GetName().Version.ToString();

        public AdapterSettings()
        {
            InfrastructIp = "localhost";
            InfrastructPort = DefaultInfrastructPort;
            Version = EaSieClientVersion;
            _eEaSieClientCryptoHandler = new CryptoHandler();
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_disposedValue) { return; }
            if (disposing)
            {
                _eEaSieClientCryptoHandler.Dispose();
            }
            _disposedValue = true;
        }

        ~AdapterSettings()
        {
            Dispose(disposing: false);
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
