using System.IO;

namespace Siemens.eaSieClient.DataModel.DataStructures
{
    /// <summary>
    /// Supported file types.
    /// </summary>
    public enum EaSieSupportedFileFormats
    {
        /// <summary>
        /// RuntimeMessageTelegram writes these names into slots with ToString and reads them back
        /// with a case-sensitive Enum.Parse. Renaming a member breaks parsing of telegrams that
        /// still carry the old name.
        /// </summary>
        PDF,
        JPG,
        PNG,
        MOV,
        HTML,
        /// <summary>
        /// Set together with an empty filename and empty data when the document slots of a received
        /// telegram cannot be parsed. It is never a real format.
        /// </summary>
        INVALIDFILEFORMAT
    }

    /// <summary>
    /// Interface for File objects used in eaSieClient.
    /// </summary>
    public interface IFile
    {
        /// <summary>
        /// Name of the file without extension
        /// </summary>
        string Filename { get; set; }

        /// <summary>
        /// Filename including extension
        /// </summary>
        string FilenameWithEnding { get; }

        /// <summary>
        /// Returns the file ending, like e.g. PDF, JPG...
        /// </summary>
        EaSieSupportedFileFormats FileEnding { get; set; }

        /// <summary>
        /// raw data bytes of the file
        /// </summary>
        byte[] RawFileData { get; set; }

        /// <summary>
        /// Preparation for the import of the file. This method needs to be called after <see cref="IFile">IFile</see>.
        /// If "<strong>C:/Users/Users/darf.pdf</strong>" is specified as filepath, the DocumentRepresentation object properties will be:
        /// - <em>Filename</em> = "darf"
        /// - <em>Extension</em> = PDF
        /// The rest, e.g. byte array will be imported.
        /// </summary>
        /// <param name="filepath">absolute filepath as string</param>
        void SetFile(string filepath);

        /// <summary>
        /// This method additionally needs the name of the file. After calling <see cref="IFile">IFile</see>, this method needs to be called.
        /// Separating filename and filepath is necessary, because eaSie should be able to send an TTS response (Siri, Alexa) without contacting the server.
        /// The obtained file will be stored in the App. Writing/Hiding a file in the AdapterBase does not lose rights in contrast to the App.
        /// This method is an addition to <see cref="SetFile(string filepath)"/>, <see cref="Filename"/>.
        /// </summary>
        /// <param name="filename">name of the file without its extension.</param>
        /// <param name="filepath">absolute filepath as string</param>
        void SetFile(string filename, string filepath);
    }
}
