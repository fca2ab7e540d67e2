// Stand-in: the central server's services, on the RMS handler bases.
using System;
using CentralServer;
using RMS.Net;
using RMS.Security;
using Shark.Components;
using Shark.Net;

[assembly: SharkService("RMS:Login", typeof(LoginHandler))]
[assembly: SharkService("RMS:Validate", typeof(ValidateHandler))]
[assembly: SharkService("RMS:Time", typeof(TimeHandler))]

namespace CentralServer
{
    /// <summary>
    /// The shop's session, which every secured request names.
    /// </summary>
    class Session : ICredential
    {
        public string ID { get; set; }
    }

    abstract class SessionHandler<TData, TReturn> : SecuredStandardServiceHandler<TData, TReturn, Session>
    {
        protected override Session GetCredential(Connection connection, string credentialID, CredentialType credentialType)
        {
            return Shop.Current.HasSession(credentialID) ? new Session { ID = credentialID } : null;
        }

        protected override bool PermissionResolve(RMSRequestInfo<TData, Session> request) => true;
    }

    class LoginHandler : StandardServiceHandler<LoginRequestData, LoginResultData>
    {
        protected override LoginResultData Process(RMSRequestInfo<LoginRequestData, RMSPublicAccess> request)
        {
            var shop = Shop.Current;
            if (request.Data?.Username != shop.Username)
                return LoginResultData.Create(LoginResult.UsernameError, null, 0);
            if (request.Data.Password != shop.PasswordHash)
                return LoginResultData.Create(LoginResult.PasswordError, null, 0);

            return LoginResultData.Create(LoginResult.Succeed, shop.OpenSession(), shop.ID);
        }
    }

    /// <summary>
    /// Logout: true, and the session ends, only when the password is the account's.
    /// </summary>
    class ValidateHandler : SessionHandler<string, bool>
    {
        protected override bool Process(RMSRequestInfo<string, Session> request)
        {
            return request.Data == Shop.Current.PasswordHash && Shop.Current.CloseSession(request.Credential.ID);
        }
    }

    class TimeHandler : StandardServiceHandler<string, DateTime>
    {
        protected override DateTime Process(RMSRequestInfo<string, RMSPublicAccess> request) => DateTime.UtcNow;
    }
}
