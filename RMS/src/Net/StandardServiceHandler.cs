/*
 * Base for public handlers with enveloped replies. The sealed Process rejects a missing payload
 * with InvalidRequest. Otherwise it passes the payload and the shared public credential to the
 * subclass and wraps the return value as Success.
 */
using RMS.Security;
using Shark.Components;
using Shark.IO;
using Shark.Net;

namespace RMS.Net
{
    public abstract class StandardServiceHandler<TData, TReturn> : NetworkServiceHandler<RMSRequest<TData>, RMSResponse<TReturn>>
    {
        protected abstract TReturn Process(RMSRequestInfo<TData, RMSPublicAccess> request);

        protected sealed override RMSResponse<TReturn> Process(NetworkServiceRequestInfo<RMSRequest<TData>> request)
        {
            if (request.Data == null)
                return new RMSResponse<TReturn>(RMSRequestResult.InvalidRequest);

            var info = new RMSRequestInfo<TData, RMSPublicAccess>(request.Connection, RMSPublicAccess.Singleton, request.RequestState, request.ResponseState, request.Data.Data);

            return new RMSResponse<TReturn>(RMSRequestResult.Success, Process(info));
        }
    }
}
