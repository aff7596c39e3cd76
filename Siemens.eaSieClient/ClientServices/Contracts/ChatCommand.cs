namespace Siemens.evviMex.ClientServices.Contracts
{
    /// <summary>
    /// A chat command sent by the user to the eaSie backend.
    /// </summary>
    public class ChatCommand
    {
        /// <summary>
        /// TextMsg is the only value, and it is the default.
        /// </summary>
        public ChatCommandType CommandType { get; set; }

        public string ChatText { get; set; }

        /// <summary>
        /// The user's language, e.g. "en" or "de".
        /// </summary>
        public string ChatLanguage { get; set; }
    }
}
