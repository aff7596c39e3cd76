/*
 * Describes one config file that is read as a resource through IFileAccess rather than from disk.
 * The constructor opens a stream once to decide Exists and disposes it at once; each later
 * CreateReadStream call opens a fresh stream. The remaining properties are fixed values.
 */
using System;
using System.IO;
using eaSieAppPlatforms.Interfaces;
using Microsoft.Extensions.FileProviders;

namespace eaSieAppPlatforms.Services
{
    public class EaSieConfigFileInfo : IFileInfo
    {
        private readonly IFileAccess resourceFileAccess;

        public EaSieConfigFileInfo(string path, IFileAccess eaSieResourceAccess)
        {
            this.PhysicalPath = null;
            this.Name = path;
            this.LastModified = DateTimeOffset.Now;
            this.IsDirectory = false;

            this.resourceFileAccess = eaSieResourceAccess;
            // A null stream is allowed in a using block, and it leaves Exists false.
            using (var stream = this.CreateReadStream())
            {
                this.Exists = stream != null;
            }
        }

        /// <summary>
        /// Gets an View with which you can ready the resource file embedded.
        /// </summary>
        public Stream CreateReadStream()
        {
            // call a dependency service
            try
            {
                // FileNotFoundException, NotImplementedException and BadImageFormatException
                // become null, which makes Exists false; any other exception propagates, even out
                // of the constructor.
                return resourceFileAccess.GetResourceStream(this.Name);
            }
            catch (FileNotFoundException)
            {
                return null;
            }
            catch (NotImplementedException)
            {
                return null;
            }
            catch (BadImageFormatException)
            {
                return null;
            }


        }
        
        /// <summary>
        /// dummy implementations, but Exists tells whether the resource can be read
        /// </summary>
        public bool Exists { get; }
        /// <summary>
        /// Reports 1 regardless of the resource's real size.
        /// </summary>
        public long Length { get { return 1L; } }
        public string PhysicalPath { get; }
        public string Name { get; }
        /// <summary>
        /// Set to the construction time, so each GetFileInfo call gets a new timestamp.
        /// </summary>
        public DateTimeOffset LastModified { get; }
        public bool IsDirectory { get; }
    }
}
