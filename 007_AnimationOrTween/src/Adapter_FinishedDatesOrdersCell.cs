using System;

using POS;
using POS.Client;
using POS.Business;
using POS.Business.Report;

using RMS.Client;
using RMS.Core;

using Shark.Tools;
using Shark.Printing;

using UnityEngine;
using UnityEngine.Assertions;

[Serializable]
public class Adapter_FinishedDatesOrdersCell : Adapter
{
    internal GO_FinishedDatesOrdersCell go;
    /// <summary>
    /// Nullable, so a row without a date can leave this unset.
    /// </summary>
    internal DateTime? daData;
    internal FinishedOrder foData;
}
