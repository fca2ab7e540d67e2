/*
 * Base for public handlers that reply with a raw DataStream instead of an RMSResponse. The sealed
 * override unwraps the RMSRequest payload, attaches the shared public credential and calls the
 * subclass Process.
 */
using RMS.Security;
using Shark.Components;
using Shark.IO;
using Shark.Net;

namespace RMS.Net
{
    public abstract class NonStandardServiceHandler<TData> : NetworkServiceHandler<RMSRequest<TData>, DataStream>
    {
        protected abstract DataStream Process(RMSRequestInfo<TData, RMSPublicAccess> request);

        protected sealed override DataStream Process(NetworkServiceRequestInfo<RMSRequest<TData>> request)
        {
            // With no result code to report, a missing payload yields a null stream.
            if (request.Data == null)
                return null;

            var info = new RMSRequestInfo<TData, RMSPublicAccess>(request.Connection, RMSPublicAccess.Singleton, request.RequestState, request.ResponseState, request.Data.Data);

            return Process(info);
        }
    }
}
