/*
 * Keeps network details for a shared set of labels. Dank records a label, shows the version, asks
 * the Android native utility for network info and subscribes to its result. The handler reads the
 * SSID, lists this host's addresses from DNS, unsubscribes, and redraws every registered label.
 */
using System.Runtime;
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Net;
using System.Diagnostics;
using UnityEngine;

public class SysInfoWorker
{
	static bool Danking = false;
	public static string SSID = string.Empty;
	public static string IP = string.Empty;
	static List<UILabel> labels = new List<UILabel>();

	public static void Dank(UILabel label)
	{
		label.text = "v:" + Operator.s.AppVersionName;
		// Each label is added once, so enabling it again does not duplicate it.
		if (!labels.Contains(label))
			labels.Add(label);
		SA_s<AndroidNativeUtility>.instance.LoadNetworkInfo();
		AndroidNativeUtility.ActionNetworkInfoLoaded += HandleActionNetworkInfoLoaded;

		Danking = true;

		DrawInfos();

	}

	static void HandleActionNetworkInfoLoaded(AN_NetworkInfo info)
	{

		string str = string.Empty;
		str += "IpAddress: " + info.IpAddress + " \n";

		// Both values are reset before filling, so a second load does not append to the old text.
		SSID = IP = string.Empty;
		SSID += info.SSID;
		// IP comes from this host's DNS entry, one address per line, not from the reported
		// info.IpAddress.
		IPAddress[] infp = (Dns.GetHostEntry(Dns.GetHostName())).AddressList;
		for (int i = 0; i < infp.Length; i++)
		{
			IP += infp[i].ToString() + "\n";
		}

		str += "SSID: " + info.SSID + " \n";
		str += "IpAddress: " + info.IpAddress + " \n";
		str += "LinkSpeed: " + info.LinkSpeed + " \n";
		str += "NetworkId: " + info.NetworkId + " \n";

		UnityEngine.Debug.Log(str);

		AndroidNativeUtility.ActionNetworkInfoLoaded -= HandleActionNetworkInfoLoaded;

		DrawInfos();

		Danking = false;
	}

	static void DrawInfos()
	{
		for (int i = 0; i < labels.Count; i++)
		{
			// Each redraw rebuilds the text from scratch, so anything a label's owner appended is
			// replaced.
			labels[i].text = string.Empty;

			if (!string.IsNullOrEmpty(SSID))
				labels[i].text += "wifi:" + SSID.Replace("\"", string.Empty) + "\n";
			if (!string.IsNullOrEmpty(IP))
				labels[i].text += "ip:" + IP + "\n";
			labels[i].text += "v:" + Operator.s.AppVersionName;
		}
	}
}
