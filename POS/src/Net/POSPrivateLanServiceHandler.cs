/*
 * Base for secured handlers that identify callers by a client id and port. The credential is
 * parsed, and the client's endpoint is registered with the host. The staff bound to that client is
 * then fetched, renewed and passed to subclasses. Permission checks always pass.
 */
using System;
using System.Net;
using RMS.Data;
using RMS.Security;
using Shark;
using Shark.Net;
using POS.Business;

namespace POS.Net
{
	public abstract class POSPrivateLanServiceHandler<TData, TReturn> : RMS.Net.SecuredStandardServiceHandler<TData, TReturn, Staff>
	{
		protected abstract TReturn Process(Staff staff, int clientID, TData data);
		
		#region SecuredStandardServiceHandler implementation

		protected override Staff GetCredential(Connection connection, string credentialID, CredentialType credentialType)
		{
			// Only PaymentID credentials are accepted; any other type, or an empty id, yields
			// null.
			if(credentialType != CredentialType.PaymentID) return null;
			if(string.IsNullOrEmpty(credentialID)) return null;
			
			// Expects exactly "id:port": "7:5000" gives client 7 on port 5000, while "7" or
			// "7:5000:1" yields null.
			string[] parseResult = credentialID.Split(':');
			if(parseResult.Length != 2) return null;
			
			int clientId = 0;
			int clientPort = 0;
			
			if(!int.TryParse(parseResult[0], out clientId) || !int.TryParse(parseResult[1], out clientPort)) return null;
			
			// Uses the caller's remote address, or loopback without a connection, paired with the
			// port the client supplied.
			IPEndPoint clientInfo = new IPEndPoint((connection == null) ? IPAddress.Loopback : connection.RemoteEndPoint.Address, clientPort);
			
			//Reigster 当前客户端
			Host.UpdateClient(clientId, clientInfo);
			
			//查询Client对应的登陆账户
			
			Staff staff = Host.GetCredential(clientId);
			
			Host.RenewCredential(staff);
			
			return staff;
		}
		#endregion

		#region SecuredStandardServiceHandler implementation

		protected override bool PermissionResolve(RMS.Net.RMSRequestInfo<TData, Staff> request)
		{
			return true;
		}

		#endregion

		#region SecuredStandardServiceHandler implementation

		protected override TReturn Process(RMS.Net.RMSRequestInfo<TData, Staff> request)
		{
			// The client id is looked up again from the staff, not reused from the parsed
			// credential.
			return Process(request.Credential, Host.GetClientID(request.Credential), request.Data);
		}

		#endregion
	}
	
	
}
