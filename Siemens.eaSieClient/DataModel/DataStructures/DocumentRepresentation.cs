using Siemens.eaSieClient.Exceptions;
using System;
using System.IO;
using System.Security.Cryptography;
using Siemens.eaSieClient.DataModel.DataStructures;

namespace Siemens.eaSieClient.DataModel.DataStructures
{
    using Siemens.eaSieClient;

    /// <summary>
    /// Stores date representation information, which should be send via eaSie to the clients.
    /// </summary>
    public class DocumentRepresentation : IFile
    {
        /// <summary>
        /// FileManager used to read raw file data.
        /// </summary>
        public IFileManager FileManager { get; set; }

        /// <summary>
        /// Returns the file ending, like e.g. PDF, JPG...
        /// </summary>
        private EaSieSupportedFileFormats m_FileEnding;

        /// <summary>
        /// Set the file ending, like e.g. PDF, JPG...
        /// This method will also update the <see cref="FilenameWithEnding"/>.
        /// </summary>
        public EaSieSupportedFileFormats FileEnding
        {
            get
            {
                return m_FileEnding;
            }
            set
            {
                m_FileEnding = value;

                // FilenameWithEnding is composed only when a name and a valid ending are both
                // present, never cleared here, e.g. darf and PDF give darf.PDF with the ending
                // upper-cased.
                if (!string.IsNullOrWhiteSpace(this.Filename) && m_FileEnding != EaSieSupportedFileFormats.INVALIDFILEFORMAT)
                {
                    FilenameWithEnding = $"{this.Filename}.{FileEnding.ToString().ToUpperInvariant()}";
                }
            }
        }

        /// <summary>
        /// Returns the filename as plain text, without ending.
        /// </summary>
        private string m_Filename;

        /// <summary>
        /// Sets the filename as plain text, without ending.
        /// This method will also update the <see cref="FilenameWithEnding"/>.
        /// </summary>
        public string Filename
        {
            get
            {
                return m_Filename;
            }
            set
            {
                m_Filename = value;

                // Same rule as FileEnding; whichever of the two is set last composes the name.
                if (!string.IsNullOrWhiteSpace(m_Filename) && m_FileEnding != EaSieSupportedFileFormats.INVALIDFILEFORMAT)
                {
                    FilenameWithEnding = $"{this.Filename}.{FileEnding.ToString().ToUpperInvariant()}";
                }
            }
        }

        /// <summary>
        /// Returns the filename as plain text, with file ending,
        /// e.g. wire1.pdf.
        /// </summary>
        public string FilenameWithEnding { get; set; }

        /// <summary>
        /// Returns the raw data of the file.
        /// </summary>
        public byte[] RawFileData { get; set; }

        /// <summary>
        /// Initializes the DocumentRepresentation.
        /// All setters are set back to default values.
        /// </summary>
        public DocumentRepresentation()
        {
            // The default FileManager is used unless the caller replaces it before SetFile.
            this.FileManager = new FileManager();
            this.m_Filename = string.Empty;
            this.m_FileEnding = EaSieSupportedFileFormats.INVALIDFILEFORMAT;
            this.FilenameWithEnding = string.Empty;
        }

        /// <summary>
        /// Set the filepath to import the file from. Exceptions will be thrown on errors.
        /// </summary>
        /// <remarks>
        /// Setting the file name is mandatory, so if setting the file does not work this setter will also set FilenName to <see cref="String.Empty">String.Empty</see>, Extension to <see cref="EaSieSupportedFileFormats">INVALIDFILEFORMAT</see> and RawFileData to <see cref="new byte[0]"/>, this method will be undone. 
        /// </remarks>
        /// <remarks>
        /// If darf.pdf exists in the .exe directory, so that relative path is also valid, properties will be set:
        /// darf.pdf - Filename: darf, Extension: PDF, RawFileArray will be set.
        /// </remarks>
        /// <param name="filepath">Path to the file to import. Path can be relative or absolute.</param>
        /// <exception cref="EaSieFileException">Thrown when any exception is catched, while setting the filepath, that was an expected one.</exception>
        public void SetFile(string filepath)
        {
            // An empty path or a missing file leaves every property unchanged and throws nothing.
            if (!string.IsNullOrEmpty(filepath) && FileManager.FileExists(filepath))
            {
                try
                {
                    // get information from the path
                    FileInfo fileInfo = new FileInfo(filepath);

                    // e.g. darf.pdf -> darf + pdf
                    string filename = Path.GetFileNameWithoutExtension(fileInfo.Name);

                    // Passes the name without its extension, so darf.pdf ends up as Filename darf
                    // and FilenameWithEnding darf.PDF.
                    SetFile(filename, filepath);
                }
                catch (ArgumentOutOfRangeException exception)
                {
                    // caused by extension is not supported by eaSie, so SetFile for filepath did not work
                    // filename was already set, so delete the content
                    ResetPropertiesInternal();

                    throw new EaSieFileException("No valid file format", exception);
                }
                catch (Exception exception) when (exception is ArgumentNullException ||
                                                  exception is System.Security.SecurityException ||
                                                  exception is UnauthorizedAccessException ||
                                                  exception is PathTooLongException ||
                                                  exception is NotSupportedException)
                {
                    ResetPropertiesInternal();

                    throw new EaSieFileException("Could not load file", exception);
                }
            }
        }

        /// <summary>
        /// Set the filename and the filepath to import the file from. Exceptions will be thrown on errors.
        /// </summary>
        /// <remarks>
        /// Setting the file is mandatory, so if <see cref="IFile.SetFile(string)">SetFile(string filepath)</see> does not work this setter will also set FilenameWithEnding, FilenName to <see cref="String.Empty"/>, <see cref="Extension">PROPERTYEXTENSION</see> to <see cref="EaSieSupportedFileFormats.INVALIDFILEFORMAT">INVALIDFILEFORMAT</see> and RawFileData to <see cref="new byte[0]"/>, this method will be undone. 
        /// </remarks>
        /// <param name="filename">The name of the file including its extension. e.g. device_demo.pdf</param>
        /// <param name="filepath">The filepath to the file which has to be imported, e.g. C:\Temp\device_demo.pdf</param>
        public void SetFile(string filename, string filepath)
        {
            // first check for null or empty and only afterwards use string.IsNullOrWhiteSpace for performance reasons
            if (!string.IsNullOrEmpty(filename) &&
                !string.IsNullOrWhiteSpace(filepath) &&
                FileManager.FileExists(filepath))
            {
                // As in the one-path overload, failed preconditions change nothing and throw
                // nothing.
                try
                {
                    // Set before the ending; on a new object the ending is still invalid, so the
                    // FileEnding assignment below composes FilenameWithEnding.
                    Filename = filename;

                    // cast and remove last .
                    FileInfo fileInfo = new FileInfo(filepath);
                    // Upper-cased so it can match the enum member names; a file without an
                    // extension gives an empty string, which is rejected.
                    string extension = fileInfo.Extension.TrimStart('.').ToUpperInvariant();

                    // is there a valid ending? (its name, not a number)
                    if (Enum.IsDefined(typeof(EaSieSupportedFileFormats), extension) && Enum.TryParse(extension, out EaSieSupportedFileFormats fileFormat))
                    {
                        FileEnding = fileFormat;
                    }
                    else
                    {
                        // Thrown here so the catch below resets the properties already set.
                        throw new ArgumentOutOfRangeException(nameof(filepath), extension, "No valid file format");
                    }

                    // Read last, so a failed read rolls back a name and ending that were already
                    // set.
                    RawFileData = FileManager.ReadAllBytes(filepath);
                }
                catch (IOException exception)
                {
                    // caused after casting byte stream into byte array
                    // filename and extension were successfully imported
                    // undo 
                    ResetPropertiesInternal();

                    // PathTooLongException derives from IOException, so in this overload it also
                    // ends here with this message.
                    throw new EaSieFileException("Could not convert file into byte array", exception);
                }
                catch (ArgumentOutOfRangeException exception)
                {
                    // caused after SetFile( string filepath ), if the extension is not present in the EaSieSupportedFileFormats enum
                    // filename was already set, undo 
                    ResetPropertiesInternal();

                    throw new EaSieFileException("No valid file format", exception);
                }
                catch (Exception exception) when (exception is ArgumentNullException ||
                                                  exception is System.Security.SecurityException ||
                                                  exception is UnauthorizedAccessException ||
                                                  exception is PathTooLongException ||
                                                  exception is NotSupportedException)
                {
                    ResetPropertiesInternal();

                    throw new EaSieFileException("Could not load file", exception);
                }
            }
        }

        /// <summary>
        /// Resets all properties of this class, the status is exactly the same as after creating a new object of this class.
        /// </summary>
        private void ResetPropertiesInternal()
        {
            // Filename is emptied first, so neither setter recomposes FilenameWithEnding during
            // the reset.
            Filename = string.Empty;
            FilenameWithEnding = string.Empty;
            RawFileData = new byte[0];
            FileEnding = EaSieSupportedFileFormats.INVALIDFILEFORMAT;
        }
    }
}
