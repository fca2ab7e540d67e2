/*
 * Network handlers for local hardware: one lists installed printers, the other reads a weight from
 * a serial scale, keeping the port that last gave a reading in a static field for reuse.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Printing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using RMS.Runtime.Data;
using RMS.Runtime;
using Shark;
using System.Globalization;
using Shark.Net;
using System.IO.Ports;

namespace RMS.Services
{
	public class SystemListPrintersHandler : NetworkServiceHandler<String, PrinterInfo[]>
	{
		protected override PrinterInfo[] Process(NetworkServiceRequestInfo<string> info)
		{
			try
			{
				var printers = PrinterSettings.InstalledPrinters;
				var rlist = new List<PrinterInfo>();

				foreach (string r in printers)
				{
					try
					{
						var settings = new PrinterSettings();

						settings.PrinterName = r;
						// Paper width comes from the printer's default page settings; a printer
						// that throws InvalidPrinterException is left out rather than failing the
						// whole list.
						rlist.Add(new PrinterInfo(settings.PrinterName, settings.DefaultPageSettings.PaperSize.Width, settings.IsDefaultPrinter));
					}
					catch (global::System.Drawing.Printing.InvalidPrinterException)
					{
					}
				}

				return rlist.ToArray();
			}
			catch (global::System.ComponentModel.Win32Exception)
			{
				return new PrinterInfo[0];
			}
			catch (NotImplementedException)
			{
				return new PrinterInfo[0];
			}
		}
	}

	public class SystemScaleHandler : NetworkServiceHandler<String, decimal>
	{
		private static SerialPort scaleConnector = null;

		protected override decimal Process(NetworkServiceRequestInfo<string> info)
		{
			try
			{
				// With a cached open connection only that port is tried; otherwise each port is
				// opened in turn, and ports that fail to open are skipped.
				var portNames = (scaleConnector != null && scaleConnector.IsOpen) ? new string[] { scaleConnector.PortName } : SerialPort.GetPortNames();

				foreach (string portName in portNames)
				{
					SerialPort port;

					if (scaleConnector == null || !scaleConnector.IsOpen)
					{
						port = new SerialPort(portName);

						if (port.IsOpen)
							port.Close();

						try
						{
							port.Open();
						}
						catch (Exception)
						{
							port.Dispose();
							continue;
						}
					}
					else
					{
						port = scaleConnector;
					}

					var started = DateTime.UtcNow;

					// Polls for up to 2 seconds, every 100 ms, until at least 10 bytes wait; the
					// text is then searched from the right, so the last reading such as "= 12.50B"
					// wins and yields 12.50.
					while (port.IsOpen && (DateTime.UtcNow - started).TotalSeconds < 2)
					{
						if (port.BytesToRead < 10)
						{
							Thread.CurrentThread.Join(100);
						}
						else
						{
							var data = port.ReadExisting();
							var match = Regex.Match(data, "=([0-9\\. \\-]+)(B|C)", RegexOptions.RightToLeft);

							if (match.Success)
							{
								scaleConnector = port;
								return decimal.Parse(match.Groups[1].Value.Trim(' '), CultureInfo.InvariantCulture);
							}
						}
					}

					if (port != scaleConnector)
						port.Close();
				}
			}
			catch (Exception)
			{
				try
				{
					scaleConnector.Close();
				}
				catch (Exception)
				{
				}
			}

			// -1 means no port produced a reading.
			return decimal.MinusOne;
		}
	}
}
