/*
 * Base of the service exceptions. Its constructors are internal, so only this assembly can
 * construct it or derive new subclasses from it.
 */
using System;
using System.Runtime.CompilerServices;
using Shark.Runtime;

namespace Shark.Components
{
    public class ServiceException : Exception
    {
        internal ServiceException()
            : base()
        {
        }

        internal ServiceException(string message)
            : base(message)
        {
        }

        internal ServiceException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
