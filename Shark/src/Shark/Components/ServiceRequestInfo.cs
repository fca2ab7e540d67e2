/*
 * Wraps request data of type T, which only the constructor sets. Dispose does nothing here and is
 * virtual, so subclasses can release resources.
 */
using System;

namespace Shark.Components
{
    public class ServiceRequestInfo<T> : IServiceRequestInfo, IDisposable
    {
        #region Properties
        public T Data
        {
            get;
            private set;
        }
        #endregion

        #region Constructors
        public ServiceRequestInfo(T data)
        {
            Data = data;
        }
        #endregion

        #region IDisposable Members
        public virtual void Dispose()
        {
        }
        #endregion
    }
}
