using System;
using System.Threading;
using RMS.Net;
using RMS.Runtime;
using RMS.Security;
using Shark.Components;
using Shark.Utilities;
using Xunit;

[assembly: SharkService("RMS:Login", typeof(Tests.LoginHandler))]
[assembly: SharkService("RMS:Time", typeof(Tests.TimeHandler))]

namespace Tests
{
    public class LoginHandler : StandardServiceHandler<LoginRequestData, LoginResultData>
    {
        protected override LoginResultData Process(RMSRequestInfo<LoginRequestData, RMSPublicAccess> request)
        {
            bool good = request.Data.Username == "shop" && request.Data.Password == Cryptor.ToMD5("secret");
            return LoginResultData.Create(good ? LoginResult.Succeed : LoginResult.PasswordError, good ? "session-1" : null, 1);
        }
    }

    public class TimeHandler : StandardServiceHandler<string, DateTime>
    {
        public static readonly DateTime Answer = DateTime.UtcNow.AddDays(3);

        protected override DateTime Process(RMSRequestInfo<string, RMSPublicAccess> request) => Answer;
    }

    public class RMSTests
    {
        [Fact]
        public void Login_stores_the_session_and_a_refused_login_leaves_it_logged_out()
        {
            TestHost.Start();
            int loggedIn = 0;
            Action count = () => loggedIn++;
            RMSCommunicator.LoggedIn += count;
            try
            {
                Assert.Equal(LoginResult.Succeed, RMSCommunicator.Login("shop", "secret", CredentialType.Host));
                Assert.True(RMSCommunicator.IsLoggedIn);
                Assert.Equal("session-1", RMSCommunicator.PrimarySessionID);
                Assert.Equal(1, loggedIn);

                Assert.Equal(LoginResult.PasswordError, RMSCommunicator.Login("shop", "wrong", CredentialType.Host));
                Assert.False(RMSCommunicator.IsLoggedIn);
                Assert.Equal(1, loggedIn);
            }
            finally { RMSCommunicator.LoggedIn -= count; }
        }

        [Fact]
        public void RMSTime_takes_the_time_the_server_answers()
        {
            TestHost.Start();

            Assert.True(SpinWait.SpinUntil(() => RMSTime.Synchronized, 10000));
            Assert.InRange(RMSTime.UtcNow, TimeHandler.Answer, TimeHandler.Answer.AddMinutes(1));
        }

        [Fact]
        public void Emergency_mode_accepts_the_token_of_the_shown_key_and_refuses_another()
        {
            TestHost.Start();
            RMSCommunicator.Retire();
            Assert.True(SpinWait.SpinUntil(() => RMSTime.Synchronized, 10000));
            RMSCommunicator.SetEmergencyInformation("session-1", 7);

            string key = RMSCommunicator.GenerateEmergencyModeActivationKey();
            string[] parts = key.Split('-');
            DateTime now = RMSTime.UtcNow;
            int token = (int.Parse(parts[0]) ^ int.Parse(parts[1])) ^ (now.Year ^ now.Month ^ now.Day ^ now.Hour ^ now.Minute / 15 * 1500);

            Assert.False(RMSCommunicator.ActivateEmergencyMode(key, (token + 1).ToString()));
            Assert.True(RMSCommunicator.ActivateEmergencyMode(key, token.ToString()));
            Assert.True(RMSCommunicator.IsEmergencySubstitute);
            Assert.Equal("session-1", RMSCommunicator.PrimarySessionID);
            Assert.True(RMSCommunicator.DeactivateEmergencyMode());
        }
    }
}
