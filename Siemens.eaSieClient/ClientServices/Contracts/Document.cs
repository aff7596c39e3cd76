namespace Siemens.evviMex.ClientServices.Contracts
{
    /// <summary>
    /// A document attached to a chat answer.
    /// </summary>
    public class Document
    {
        public string FileName { get; set; }

        /// <summary>
        /// The address the document is downloaded from; its last segment is the document id.
        /// </summary>
        public string DocumentUriDetails { get; set; }
    }
}
