/*
 * Pairs a finished-orders cell view with a nullable date and a finished order.
 */
using System;

using POS;
using POS.Business;



using UnityEngine;

[Serializable]
public class Adapter_FinishedDatesOrdersCell : Adapter
{
    internal GO_FinishedDatesOrdersCell go;
    internal DateTime? daData;
    internal FinishedOrder foData;
}
