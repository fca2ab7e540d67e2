/*
 * Public ServiceException subtype whose three constructors only forward to the matching base
 * constructors, so code outside this assembly can create it.
 */
using System;
using System.Runtime.CompilerServices;
using Shark.Runtime;

namespace Shark.Components
{
    public class NotProcessedServiceException : ServiceException
    {
        public NotProcessedServiceException()
            : base()
        {
        }

        public NotProcessedServiceException(string message)
            : base(message)
        {
        }

        public NotProcessedServiceException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
