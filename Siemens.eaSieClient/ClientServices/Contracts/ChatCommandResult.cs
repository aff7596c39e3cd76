using System;

namespace Siemens.evviMex.ClientServices.Contracts
{
    /// <summary>
    /// The eaSie backend's answer to a REST call: the id of the created chat session or of the posted message.
    /// </summary>
    public class ChatCommandResult
    {
        /// <summary>
        /// Stays Guid.Empty when the response carries no id.
        /// </summary>
        public Guid Id { get; set; }
    }
}
