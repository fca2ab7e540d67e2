/*
 * Logs its arguments joined by "; "; db logs only when debug.txt exists.
 */
using System.Linq;
using UnityEngine;

public static class LG
{
	public static void db(params object[] objs)
	{
		if(MGUI.debugTxtExist)
			l(objs);
	}

	public static void l(params object[] objs)
	{
		var logText = string.Join("; ", objs);
		Debug.Log(logText);
	}
}
