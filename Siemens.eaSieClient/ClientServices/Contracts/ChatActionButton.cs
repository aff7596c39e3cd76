namespace Siemens.evviMex.ClientServices.Contracts
{
    /// <summary>
    /// A button offered with a chat answer: its text is shown, its content is sent back when it is tapped.
    /// </summary>
    public class ChatActionButton
    {
        public string Text { get; set; }

        public string Content { get; set; }
    }
}
