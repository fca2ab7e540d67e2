/*
 * Base for authenticated handlers that reply with a raw DataStream. The sealed Process resolves
 * the credential from the request's ID and type, wraps it with the payload and then asks
 * PermissionResolve. Only when all three succeed does the subclass Process run.
 */
using RMS.Security;
using Shark.Components;
using Shark.IO;
using Shark.Net;

namespace RMS.Net
{
    public abstract class SecuredNonStandardServiceHandler<TData, TCredential> : NetworkServiceHandler<RMSRequest<TData>, DataStream>
        where TCredential : ICredential
    {
        protected abstract TCredential GetCredential(string credentialID, CredentialType credentialType);

        protected abstract DataStream Process(RMSRequestInfo<TData, TCredential> request);

        protected abstract bool PermissionResolve(RMSRequestInfo<TData, TCredential> request);

        protected sealed override DataStream Process(NetworkServiceRequestInfo<RMSRequest<TData>> request)
        {
            // A missing payload, an unresolved credential and a denied permission all return the
            // same null.
            if (request.Data == null)
                return null;

            var credential = GetCredential(request.Data.CredentialID, request.Data.CredentialType);

            if (credential == null)
                return null;

            var info = new RMSRequestInfo<TData, TCredential>(request.Connection, credential, request.RequestState, request.ResponseState, request.Data.Data);

            if (!PermissionResolve(info))
                return null;

            return Process(info);
        }
    }
}
