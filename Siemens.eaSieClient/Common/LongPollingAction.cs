/*
 * Delegate type for an asynchronous callback that consumes a StreamReader.
 */
using System.IO;
using System.Threading.Tasks;

namespace Siemens.eaSieClient.Common
{
    internal delegate Task LongPollingAction(StreamReader reader);
}
