using RMS.Net;
using RMS.Runtime;
using RMS.Services;
using Shark.Components;

// The automations and services of RMS, registered when Framework.Start reads them.
[assembly: SharkAutomation(typeof(RMSTime))]
[assembly: SharkAutomation(typeof(RMSApplicationUpdator))]
[assembly: SharkService("System.ListPrinters", typeof(SystemListPrintersHandler))]
[assembly: SharkService("System.Scale", typeof(SystemScaleHandler))]
