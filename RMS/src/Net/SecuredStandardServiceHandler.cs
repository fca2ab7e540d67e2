/*
 * Base for authenticated handlers whose replies are wrapped in an RMSResponse. The sealed Process
 * checks the payload and resolves the credential, passing the connection to GetCredential. It then
 * builds the request info and asks PermissionResolve, turning each failed step into its own result
 * code.
 */
using RMS.Security;
using Shark.Components;
using Shark.IO;
using Shark.Net;

namespace RMS.Net
{
    public abstract class SecuredStandardServiceHandler<TData, TReturn, TCredential> : NetworkServiceHandler<RMSRequest<TData>, RMSResponse<TReturn>>
        where TCredential : ICredential
    {
        protected abstract TCredential GetCredential(Connection connection, string credentialID, CredentialType credentialType);

        protected abstract TReturn Process(RMSRequestInfo<TData, TCredential> request);

        protected abstract bool PermissionResolve(RMSRequestInfo<TData, TCredential> request);

        protected sealed override RMSResponse<TReturn> Process(NetworkServiceRequestInfo<RMSRequest<TData>> request)
        {
            if (request.Data == null)
                return new RMSResponse<TReturn>(RMSRequestResult.InvalidRequest);

            var credential = GetCredential(request.Connection, request.Data.CredentialID, request.Data.CredentialType);

            if (credential == null)
                return new RMSResponse<TReturn>(RMSRequestResult.AccessDenied);

            var info = new RMSRequestInfo<TData, TCredential>(request.Connection, credential, request.RequestState, request.ResponseState, request.Data.Data);

            // Permission is checked against the built info, so PermissionResolve sees both the
            // credential and the payload. A false result gives NotEnoughPermission, distinct from
            // AccessDenied for an unresolved credential.
            if (!PermissionResolve(info))
                return new RMSResponse<TReturn>(RMSRequestResult.NotEnoughPermission);

            // Whatever Process returns, null included, is wrapped with Success.
            return new RMSResponse<TReturn>(RMSRequestResult.Success, Process(info));
        }
    }
}
