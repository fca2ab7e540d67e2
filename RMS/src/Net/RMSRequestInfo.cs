/*
 * Extends the network request info with the credential resolved for the request. The constructor
 * is internal, so only this assembly's handlers build it.
 */
using RMS.Security;
using Shark.Net;

namespace RMS.Net
{
    public class RMSRequestInfo<TData, TCredential> : NetworkServiceRequestInfo<TData> where TCredential : ICredential
    {
        public TCredential Credential { get; private set; }

        internal RMSRequestInfo(Connection connection, TCredential credential, object requestState, object responseState, TData data) : base(connection, requestState, responseState, data)
        {
            Credential = credential;
        }
    }
}
