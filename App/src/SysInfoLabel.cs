/*
 * On enable, hands its UILabel to SysInfoWorker, which writes the version and network text, then
 * appends the server endpoint. CreateIPEndPoint parses "address:port" text into an endpoint.
 */
using System;
using UnityEngine;
using System.Net;
using System.Net.NetworkInformation;
using System.Globalization;
using RMS.Net;

public class SysInfoLabel : MonoBehaviour
{
	private UILabel label;

	void OnEnable()
	{
		if (!label)
			label = this.gameObject.GetComponent<UILabel>();

		SysInfoWorker.Dank(label);

		this.label.text += "\nhost:" + RMSCommunicator.ServerEndPoint;

	}

	void OnClick()
	{
	}

	public static IPEndPoint CreateIPEndPoint(string endPoint)
	{
		string[] ep = endPoint.Split(':');
		if (ep.Length != 2)
		{ Debug.Log("Invalid endpoint format"); return null; }
		System.Net.IPAddress ip;
		if (!System.Net.IPAddress.TryParse(ep[0], out ip))
		{
			Debug.Log("Invalid ip-adress");
			return null;
		}
		int port;
		// NumberStyles.None rejects signs and surrounding whitespace, so " 80" fails.
		if (!int.TryParse(ep[1], NumberStyles.None, NumberFormatInfo.CurrentInfo, out port))
		{
			Debug.Log("Invalid port");
			return null;
		}
		return new IPEndPoint(ip, port);
	}
}
