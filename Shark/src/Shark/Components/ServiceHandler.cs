/*
 * Typed base for service handlers. The public IServiceHandler members check that the request is a
 * ServiceRequestInfo<TData>, cast it, and call the protected typed overloads that subclasses
 * implement. Process and ComputeIdentifier pass ServiceException through and wrap any other
 * exception in one. DetermineResponseCachingTime never throws and falls back to 0.
 */
using System;

namespace Shark.Components
{
    public abstract class ServiceHandler<TData,TReturn> : IServiceHandler
    {
        #region Methods
        /// <summary>
        /// Subclass hook that does the work. The public Process reaches it because the cast
        /// argument has the static type ServiceRequestInfo&lt;TData&gt;, which selects this
        /// overload instead of recursing.
        /// </summary>
        protected abstract TReturn Process(ServiceRequestInfo<TData> request);
        #endregion

        #region IServiceHandler Members
        public object Process(IServiceRequestInfo request)
        {
            // A null request, or one built for another data type, is rejected before the subclass
            // runs; for example, ServiceRequestInfo<string> is rejected when TData is int.
            if (request == null || !(request is ServiceRequestInfo<TData>))
                throw new InvalidServiceDataException(ServiceDataTypes.RequestData, "Invalid request");

            object tmpResponse;
            try
            {
                tmpResponse = this.Process(request as ServiceRequestInfo<TData>);
            }
            catch (Exception ex)
            {
                throw ex is ServiceException ? ex : new ServiceException("Error detected while processing request", ex);
            }
            // A null result passes only when TReturn allows null: with TReturn int it is rejected,
            // while with string it is returned as is.
            if (tmpResponse == null && default(TReturn) != null || tmpResponse != null && !(tmpResponse is TReturn))
                throw new InvalidServiceDataException(ServiceDataTypes.ResponseData, "Invalid response");

            return tmpResponse;
        }
        #endregion

        #region IServiceHandler Members
        public int ComputeIdentifier(IServiceRequestInfo request)
        {
            if (request == null || !(request is ServiceRequestInfo<TData>))
                throw new InvalidServiceDataException(ServiceDataTypes.RequestData, "Invalid request");

            try
            {
                return this.ComputeIdentifier(request as ServiceRequestInfo<TData>);
            }
            catch (Exception ex)
            {
                if (ex is ServiceException)
                    throw;

                throw new ServiceException("Error detected while computing request identifier", ex);
            }
        }
        #endregion

        #region IServiceHandler Members
        public int DetermineResponseCachingTime(IServiceRequestInfo request, object response)
        {
            // A null response fails the is test, so it yields 0, as does any exception thrown by
            // the override.
            if (!(request != null && request is ServiceRequestInfo<TData>) || !(response is TReturn))
                return 0;

            try
            {
                return this.DetermineResponseCachingTime(request as ServiceRequestInfo<TData>, (TReturn)response);
            }
            catch (Exception)
            {
                return 0;
            }
        }
        #endregion

        #region IServiceHandler Members
        public Type DataType
        {
            get { return typeof(TData); }
        }
        #endregion

        #region IServiceHandler Members
        public Type ReturnType
        {
            get { return typeof(TReturn); }
        }
        #endregion

        #region Methods
        /// <summary>
        /// The default identifier is the data's hash code, or 0 when the data is null.
        /// </summary>
        protected virtual int ComputeIdentifier(ServiceRequestInfo<TData> request)
        {
            return request.Data?.GetHashCode() ?? 0;
        }

        protected virtual int DetermineResponseCachingTime(ServiceRequestInfo<TData> request, TReturn response)
        {
            return 0;
        }
        #endregion
    }
}
