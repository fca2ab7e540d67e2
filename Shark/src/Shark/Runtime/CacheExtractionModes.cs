/*
 * Lists the cache extraction modes, separating primary from backup files and file info from file
 * contents.
 */
using System.Runtime.CompilerServices;

using Shark;
using Shark.Utilities;

namespace Shark.Runtime
{
    public enum CacheExtractionModes : byte
    {
        Unknown = 0x00,
        PrimaryFileInfo = 0x01,
        BackupFileInfo = 0x02,
        PrimaryFileContents = 0x03,
        BackupFileContents = 0x04
    }
}
