/*
 * Reports platform facts. Printing counts as supported only on the Win32NT or Win32Windows
 * platforms. The printer list is requested as "System.ListPrinters" from a local service on the
 * loopback address, port 2802. An empty array is returned when printing is unsupported or the
 * request yields null.
 */
using System;
using System.Net;
using Shark.Net;
using Shark;
using Shark.Utilities;
using RMS.Runtime.Data;

namespace RMS.Runtime
{
	[GUISupport("Information", "System Information", "Provides information about the system on which the application is currently running")]
	public static class SystemInfo
    {
		[GUISupport("Information", "Printing support", "Indicates whether the system has support for printing")]
		public static Boolean PrintingSupport
		{
			get
			{
				return
					global::System.Environment.OSVersion.Platform == global::System.PlatformID.Win32NT ||
					global::System.Environment.OSVersion.Platform == global::System.PlatformID.Win32Windows;
			}
		}

		[GUISupport("Information", "Printers", "All system's installed printers")]
		public static PrinterInfo[] Printers
		{
			get
			{
				if (!PrintingSupport)
					return new PrinterInfo[0];

				var rlist = Shark.Net.Communicator.Request<PrinterInfo[]>(new IPEndPoint(IPAddress.Loopback, 2802), "System.ListPrinters", "", null);

				return (rlist != null) ? rlist : new PrinterInfo[0];
			}
		}
    }
}
