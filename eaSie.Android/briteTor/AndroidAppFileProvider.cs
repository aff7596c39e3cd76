/*
 * File provider rooted at the device's temporary directory, as returned by Path.GetTempPath().
 */
using System.IO;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Primitives;

namespace briteTor
{
    public class AndroidAppFileProvider : PhysicalFileProvider
    {
        public AndroidAppFileProvider() : base(Path.GetTempPath())
        {

        }
    }
}
