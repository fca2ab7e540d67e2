/*
 * Service exception that records whether the request data or the response data was rejected, as a
 * ServiceDataTypes value fixed at construction. ServiceHandler throws it for a wrong request type
 * or an unacceptable response.
 */
using System;
using System.Runtime.CompilerServices;

namespace Shark.Components
{
    public class InvalidServiceDataException : ServiceException
    {
        private ServiceDataTypes type;

        public ServiceDataTypes DataType
        {
            get { return type; }
        }

        public InvalidServiceDataException(ServiceDataTypes type)
        {
            this.type = type;
        }

        public InvalidServiceDataException(ServiceDataTypes type, string message)
            : base(message)
        {
            this.type = type;
        }

        public InvalidServiceDataException(ServiceDataTypes type, string message, Exception innerException)
            : base(message, innerException)
        {
            this.type = type;
        }
    }
}
