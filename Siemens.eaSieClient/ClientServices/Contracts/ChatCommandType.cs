namespace Siemens.evviMex.ClientServices.Contracts
{
    /// <summary>
    /// The kind of a chat command sent to the eaSie backend.
    /// </summary>
    public enum ChatCommandType
    {
        /// <summary>
        /// Being the zero value, it is what a new ChatCommand carries.
        /// </summary>
        TextMsg
    }
}
