using Siemens.eaSieClient.DataModel;
using Siemens.eaSieClient.DataModel.RuntimeTelegram;
using System;

namespace Siemens.eaSieClient
{
    /// <summary>
    /// Provides mandatory parameters for new InfrastructClient.
    /// </summary>
    public interface IAdapterSettings : IDisposable
    {
        /// <summary>
        /// IP address of the eaSie-core server (IPv4 or IPv6)
        /// </summary>
        string InfrastructIp { get; set; }

        /// <summary>
        /// IP port of the eaSie-core server.
        /// </summary>
        int InfrastructPort { get; set; }

        /// <summary>
        /// Name of the client application.
        /// </summary>
        string ClientName { get; set; }

        /// <summary>
        /// Unique name of the adapter.
        /// </summary>
        string eaSieComponentName { get; set; }

        /// <summary>
        /// User account of the adapter or functional user impersonation by adapter
        /// </summary>
        string eaSieComponentUser { get; set; }

        /// <summary>
        /// User specific language as LCID code 1033 or 1031.
        /// </summary>
        string eaSieUserLanguage { get; set; }

        /// <summary>
        /// Password of the adapter.
        /// </summary>
        string eaSieComponentPwd { get; set; }

        /// <summary>
        /// Hashed password of the adapter calculated by eaSie (not required if password property is used. 
        /// </summary>
        string ComponentUserPasswordHash { get; }

        /// <summary>
        /// Type of the client application as enum value
        /// </summary>
        string eaSieComponentTyp { get; set; }

        /// <summary>
        /// SubType of the client application as enum value
        /// </summary>
        string eaSieComponentSubTyp { get; set; }

        /// <summary>
        /// Application versioning
        /// </summary>
        string Version { get; set; }
    }
}
