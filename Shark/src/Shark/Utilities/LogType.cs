/*
 * Byte-sized log severity; ERROR, WARNING and Info are aliases of Error, Warning and Information.
 */
using Shark.Runtime;

namespace Shark.Utilities
{
    public enum LogType : byte
    {
        Unknown,
        Error,
        Warning,
        Information,
        Debug,
        ERROR = Error,
        WARNING = Warning,
        Info = Information
    }
}
