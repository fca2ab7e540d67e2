/*
 * Static helpers for a Unity and NGUI interface. MC derives palette colours by shifting RGB
 * channels in steps of 0.1. MT holds single-axis Transform setters and easers, NGUI label markup
 * builders, and formatters that turn object arrays into debug text. It also maps order and item
 * flags to OrderState values and wraps the Unity console. The helpers read MGUI, Localization and
 * POS configuration but keep no state of their own; the only stored values are MC's palette
 * fields.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public static class MC
{
	/// <summary>
	/// Base palette colours read by the m-prefixed builders; nothing in this class assigns them.
	/// </summary>
	public static Color JalmezaOrange;
	public static Color Green;
	public static Color Cyan;
	public static Color Purple;
	public static Color Red;

	/// <summary>
	/// Each step shifts all three channels by 0.1, with alpha forced to 1 and no clamping: a step
	/// of 2 adds 0.2, -1 subtracts 0.1, and the default 0 returns the base colour at full alpha.
	/// The three builders below do the same for their own base colour.
	/// </summary>
	public static Color mJalmezaOrange(float brightStep = 0)
	{
		return new Color(JalmezaOrange.r + 0.1f * brightStep, JalmezaOrange.g + 0.1f * brightStep, JalmezaOrange.b + 0.1f * brightStep, 1);
	}

	public static Color mCyan(float brightStep)
	{
		return new Color(Cyan.r + 0.1f * brightStep, Cyan.g + 0.1f * brightStep, Cyan.b + 0.1f * brightStep, 1);
	}

	public static Color mGreen(float brightStep)
	{
		return new Color(Green.r + 0.1f * brightStep, Green.g + 0.1f * brightStep, Green.b + 0.1f * brightStep, 1);
	}

	public static Color mRed(float brightStep)
	{
		return new Color(Red.r + 0.1f * brightStep, Red.g + 0.1f * brightStep, Red.b + 0.1f * brightStep, 1);
	}

	//build new color with same value
	public static Color Gray(float brightness)
	{
		return new Color(brightness, brightness, brightness, 1);
	}

	/// <summary>
	/// Adds 0.1 to each channel without clamping, unlike ColDarker, so a channel at 0.95 comes out
	/// as 1.05.
	/// </summary>
	public static Color ColLighter(Color c)
	{
		return new Color(c.r + 0.1f, c.g + 0.1f, c.b + 0.1f, 1);
	}

	/// <summary>
	/// Each channel drops by 0.1 and is clamped into 0..1, so 0.05 becomes 0 rather than going
	/// negative; alpha is reset to 1.
	/// </summary>
	public static Color ColDarker(Color c)
	{
		float rr = Mathf.Clamp(c.r - 0.1f, 0, 1);
		float gg = Mathf.Clamp(c.g - 0.1f, 0, 1);
		float bb = Mathf.Clamp(c.b - 0.1f, 0, 1);
		return new Color(rr, gg, bb, 1);
	}

	/// <summary>
	/// Extension form with a step count: times 3 subtracts 0.3 before clamping, and a negative
	/// count lightens, still capped at 1.
	/// </summary>
	public static Color ColDarker(this Color c, int times)
	{
		float rr = Mathf.Clamp(c.r - (0.1f * times), 0, 1);
		float gg = Mathf.Clamp(c.g - (0.1f * times), 0, 1);
		float bb = Mathf.Clamp(c.b - (0.1f * times), 0, 1);
		return new Color(rr, gg, bb, 1);
	}
}

/// <summary>
/// The single-axis methods below share one convention: direction 1, 2 and 3 select x, y and z, and
/// any other value leaves the transform untouched.
/// </summary>
public static class MT
{

	/// <summary>
	/// Debug hook called by VecPos and VecPos2 with every value they write; it logs an error only
	/// when the transform name equals the one fixed string, so tracing a different object means
	/// changing that literal.
	/// </summary>
	public static void WatchObj(string name, object objA, object objB)
	{
		if (name == "go_ MENU GROUPS_trans_gr")
			UnityEngine.Debug.LogError(name + "_" + objA + "_" + objB);
	}

	public static void VecPos(this Transform target, int direction, float value)
	{
		if (target != null)
		{
			WatchObj(target.name, value, null);

			// A NaN coordinate is logged and replaced by 0 before it reaches localPosition.
			if (float.IsNaN(value))
			{
				Debug.Log("someFloatIsNaN");
				value = 0;
			}

			if (direction == 1) target.localPosition = new Vector3(value, target.localPosition.y, target.localPosition.z);
			else if (direction == 2) target.localPosition = new Vector3(target.localPosition.x, value, target.localPosition.z);
			else if (direction == 3) target.localPosition = new Vector3(target.localPosition.x, target.localPosition.y, value);
		}
	}

	/// <summary>
	/// Same axis selection as VecPos, but writes localScale and does no NaN check.
	/// </summary>
	public static void VecScale(Transform target, int direction, float value)
	{
		if (target != null)
		{
			if (direction == 1) target.localScale = new Vector3(value, target.localScale.y, target.localScale.z);
			else if (direction == 2) target.localScale = new Vector3(target.localScale.x, value, target.localScale.z);
			else if (direction == 3) target.localScale = new Vector3(target.localScale.x, target.localScale.y, value);
		}
	}

	/// <summary>
	/// Adds to the chosen scale axis, so a value of -0.1 on a scale of 1 leaves 0.9.
	/// </summary>
	public static void VecScaleAdd(Transform target, int direction, float value)
	{
		if (target != null)
		{
			if (direction == 1) target.localScale = new Vector3(target.localScale.x + value, target.localScale.y, target.localScale.z);
			else if (direction == 2) target.localScale = new Vector3(target.localScale.x, target.localScale.y + value, target.localScale.z);
			else if (direction == 3) target.localScale = new Vector3(target.localScale.x, target.localScale.y, target.localScale.z + value);
		}
	}

	/// <summary>
	/// Both NaN checks run before the null check, so a NaN is logged even when target is null.
	/// </summary>
	public static void VecPos2(this Transform target, float x, float y)
	{
		if (float.IsNaN(x))
		{
			Debug.Log("someFloatIsNaN");
			x = 0;
		}

		if (float.IsNaN(y))
		{
			Debug.Log("someFloatIsNaN");
			y = 0;
		}

		if (target != null)
		{
			WatchObj(target.name, x, y);

			// The Vector2 converts to a Vector3 with z set to 0, so the previous local z is
			// discarded.
			target.localPosition = new Vector2(x, y);
		}
	}

	public static void VecAdd(this Transform target, int direction, float value)
	{
		if (target != null)
		{
			if (direction == 1) target.localPosition = new Vector3(target.localPosition.x + value, target.localPosition.y, target.localPosition.z);
			else if (direction == 2) target.localPosition = new Vector3(target.localPosition.x, target.localPosition.y + value, target.localPosition.z);
			else if (direction == 3) target.localPosition = new Vector3(target.localPosition.x, target.localPosition.y, target.localPosition.z + value);
		}
	}

	/// <summary>
	/// Meant to be called once per frame. Each call moves the chosen axis by Time.deltaTime * 22 of
	/// the remaining distance, about 0.37 at 60 frames per second. Mathf.Lerp clamps that factor to
	/// 1, so frames longer than about 45 ms jump straight to valTo.
	/// </summary>
	public static void VecLerp(this Transform target, int direction, float valTo)
	{
		if (target != null)
		{
			float ret = 0;

			if (direction == 1)
			{
				ret = Mathf.Lerp(target.localPosition.x, valTo, Time.deltaTime * 22);
				target.localPosition = new Vector3(ret, target.localPosition.y, target.localPosition.z);
			}
			else if (direction == 2)
			{
				ret = Mathf.Lerp(target.localPosition.y, valTo, Time.deltaTime * 22);
				target.localPosition = new Vector3(target.localPosition.x, ret, target.localPosition.z);
			}
			else if (direction == 3)
			{
				ret = Mathf.Lerp(target.localPosition.z, valTo, Time.deltaTime * 22);
				target.localPosition = new Vector3(target.localPosition.x, target.localPosition.y, ret);
			}
		}
	}

	/// <summary>
	/// Same easing as VecLerp at half the rate: factor 11, about 0.18 per frame at 60 frames per
	/// second.
	/// </summary>
	public static void VecLerpSlower(Transform target, int direction, float valTo)
	{
		if (target != null)
		{
			float ret = 0;

			if (direction == 1)
			{
				ret = Mathf.Lerp(target.localPosition.x, valTo, Time.deltaTime * 11);
				target.localPosition = new Vector3(ret, target.localPosition.y, target.localPosition.z);
			}
			else if (direction == 2)
			{
				ret = Mathf.Lerp(target.localPosition.y, valTo, Time.deltaTime * 11);
				target.localPosition = new Vector3(target.localPosition.x, ret, target.localPosition.z);
			}
			else if (direction == 3)
			{
				ret = Mathf.Lerp(target.localPosition.z, valTo, Time.deltaTime * 11);
				target.localPosition = new Vector3(target.localPosition.x, target.localPosition.y, ret);
			}
		}
	}

	/// <summary>
	/// Eases localScale instead of position, with factor 12.
	/// </summary>
	public static void VecLerpS(Transform target, int direction, float valTo)
	{
		if (target != null)
		{
			float ret = 0;

			if (direction == 1)
			{
				ret = Mathf.Lerp(target.localScale.x, valTo, Time.deltaTime * 12);
				target.localScale = new Vector3(ret, target.localScale.y, target.localScale.z);
			}
			else if (direction == 2)
			{
				ret = Mathf.Lerp(target.localScale.y, valTo, Time.deltaTime * 12);
				target.localScale = new Vector3(target.localScale.x, ret, target.localScale.z);
			}
			else if (direction == 3)
			{
				ret = Mathf.Lerp(target.localScale.z, valTo, Time.deltaTime * 12);
				target.localScale = new Vector3(target.localScale.x, target.localScale.y, ret);
			}
		}
	}

	public static float FloatDistance(float floatA, float floatB)
	{
		return Mathf.Abs(floatA - floatB);
	}

	/// <summary>
	/// Builds bracket markup around input from a comma-separated tag list. For example "b,i" with
	/// "x" gives "[b][i]x[/b][/i]", with the closing tags in the same order as the opening ones.
	/// Names outside the six listed tags get "[ff]" as their closing text, and a null or empty list
	/// returns input unchanged.
	/// </summary>
	public static string LbFormat(string symbols, string input)
	{
		string sFormat = string.Empty;
		string eFormat = string.Empty;

		if (!string.IsNullOrEmpty(symbols))
		{
			string[] arr = symbols.Split(',');
			for (int i = 0; i < arr.Length; i++)
			{
				sFormat += "[" + arr[i] + "]";
				if (arr[i] == "b" || arr[i] == "i" || arr[i] == "u" || arr[i] == "s" || arr[i] == "sub" || arr[i] == "sup") eFormat += "[/" + arr[i] + "]";
				else eFormat += "[ff]";
			}
		}

		return sFormat + input + eFormat;
	}

	/// <summary>
	/// Wraps input in NGUI colour markup, with the colour encoded as hex by NGUIText.EncodeColor;
	/// "[-]" ends the colour and "[/c]" ends the "[c]" block.
	/// </summary>
	public static string LbColor(this string input, Color color)
	{
		return "[c][" + NGUIText.EncodeColor(color) + "]" + input + "[-][/c]";
	}

	public static string LbColor(string input, string strColor)
	{
		return "[c][" + strColor + "]" + input + "[-][/c]";
	}

	public static bool StringNotNull(string str)
	{
		return string.IsNullOrEmpty(str) == false;
	}

	/// <summary>
	/// Logs each item's processing and served flags, then returns true without using them.
	/// </summary>
	public static bool OrderDoneProcessing(POS.Business.Order o)
	{
		bool result = true;
		foreach (var orderedItem in o.Items)
		{
			L(orderedItem.IsProccessing + "~" + orderedItem.IsServed);
		}
		return result;
	}

	/// <summary>
	/// Processing maps to Orange; otherwise served maps to Gray and anything else to Green.
	/// </summary>
	public static OrderState CheckTableState(POS.Business.Order o)
	{
		OrderState orderState;
		orderState = o.IsProcessing ? OrderState.Orange : OrderState.Green;
		if (!o.IsProcessing && o.IsServed == true) orderState = OrderState.Gray;
		return orderState;
	}

	/// <summary>
	/// A null item counts as Orange. Neither processing nor served is Gray, and processing but not
	/// served is Orange. Every served item is Green whatever its processing flag.
	/// </summary>
	public static OrderState CheckItemState(this POS.Business.OrderedItem oi)
	{
		if (oi == null) return OrderState.Orange;
		if (oi.IsProccessing == false && oi.IsServed == false) return OrderState.Gray;
		if (oi.IsProccessing == true && oi.IsServed == false) return OrderState.Orange;
		return OrderState.Green;
	}

	/// <summary>
	/// Puts each item on its own line after "_ ", so {"a", 1} gives "_ a\n_ 1\n"; List below joins
	/// the same input as "a _ 1".
	/// </summary>
	public static string ListLines(System.Object[] arr)
	{
		string str = string.Empty;

		for (int i = 0; i < arr.Length; i++)
			str += "_ " + arr[i] + "\n";

		return str;
	}

	public static string List(System.Object[] arr)
	{
		string str = string.Empty;

		for (int i = 0; i < arr.Length; i++)
			str += arr[i] + (i < arr.Length - 1 ? " _ " : string.Empty);

		return str;
	}

	/// <summary>
	/// Treats the array as alternating names and values: {"a", 1, "b", 2} gives "  a=1;  b=2;", and
	/// an odd-length array ends with a bare name.
	/// </summary>
	public static string ListPairH(System.Object[] arr)
	{
		string str = string.Empty;
		bool nameToken = true;

		for (int i = 0; i < arr.Length; i++)
		{
			str += nameToken ? "  " + arr[i] : "=" + arr[i] + ";";
			nameToken = !nameToken;
		}

		return str;
	}

	/// <summary>
	/// Same pairing, one pair per line: {"a", 1, "b", 2} gives "a _ 1\nb _ 2\n".
	/// </summary>
	public static string ListPairV(System.Object[] arr)
	{
		string str = string.Empty;
		bool nameToken = true;

		for (int i = 0; i < arr.Length; i++)
		{
			str += nameToken ? string.Empty + arr[i] : " _ " + arr[i] + "\n";
			nameToken = !nameToken;
		}

		return str;
	}

	public static string CheckNull(System.Object arr)
	{
		if (arr == null)
			return "NULL";
		return arr.ToString();
	}

	/// <summary>
	/// (0.2, 0.5, 1) becomes (0.8, 0.5, 0), and alpha is set to 1 whatever the input.
	/// </summary>
	public static Color ColInvert(Color c)
	{
		return new Color(1 - c.r, 1 - c.g, 1 - c.b, 1);
	}

	/// <summary>
	/// Joins non-empty lines with ", ": "a\n\nb\n" gives "a, b", and null or empty input gives an
	/// empty string.
	/// </summary>
	public static string LinesToComas(string line)
	{
		if (!string.IsNullOrEmpty(line))
		{
			string ss = string.Empty;
			string[] arr = line.Split('\n');

			foreach (string s in arr)
			{
				if (!string.IsNullOrEmpty(s) && string.IsNullOrEmpty(ss)) ss += s;
				else if (!string.IsNullOrEmpty(s) && !string.IsNullOrEmpty(ss)) ss += ", " + s;
			}
			return ss;
		}
		else return string.Empty;
	}

	/// <summary>
	/// Two null fees count as equal and a single null does not. Otherwise each fee is fixed against
	/// its own price and only the resulting values are compared.
	/// </summary>
	public static bool AppliedFeeAreEqual(RMS.Data.AppliedFee afA, RMS.Data.Price priceA, RMS.Data.AppliedFee afB, RMS.Data.Price priceB)
	{
		if (afA == null && afB != null) return false;
		if (afA != null && afB == null) return false;
		if (afA == null) return true;
		if (afA.ToFixed(priceA).Value != afB.ToFixed(priceB).Value) return false;
		return true;
	}

	public static decimal ShorterDecimal(decimal value)
	{
		// Rounds to two decimals through float: 3.14159 becomes 314.159, rounds to 314 and returns
		// as 3.14.
		return (decimal)(Mathf.Round((float)value * 100) / 100);
	}

	public static bool ItemState(POS.Business.OrderedItem oi, RMS.Data.OrderedItemStates state)
	{
		// Compares as text: true when the name of state appears anywhere in the item's state
		// string.
		return (oi.State.ToString().Contains(state.ToString()));
	}

	public static string LocalizedDayOfWeek(this System.DayOfWeek dow)
	{
		switch (dow)
		{
			case DayOfWeek.Monday:
				return Localization.Get("Dt-Mon");
			case DayOfWeek.Tuesday:
				return Localization.Get("Dt-Tue");
			case DayOfWeek.Wednesday:
				return Localization.Get("Dt-Wed");
			case DayOfWeek.Thursday:
				return Localization.Get("Dt-Thu");
			case DayOfWeek.Friday:
				return Localization.Get("Dt-Fri");
			case DayOfWeek.Saturday:
				return Localization.Get("Dt-Sat");
			case DayOfWeek.Sunday:
				return Localization.Get("Dt-Sun");
		}
		// Reached only by a value outside the seven named days.
		return "?";
	}

	/// <summary>
	/// Scales a screen position by the UI root's pixel size adjustment, then moves the origin from
	/// the bottom-left corner to the centre of MGUI.whl. With an adjustment of 1 and an 800 by 600
	/// area, (400, 300) becomes (0, 0).
	/// </summary>
	public static Vector2 BotLeftToCenterPerspective(this Vector2 vec)
	{
		vec *= MGUI.sUIRoot.pixelSizeAdjustment;
		return new Vector2(vec.x - MGUI.whl.width * 0.5f, vec.y - MGUI.whl.height * 0.5f);
	}

	public static Vector3 VecClone(Vector3 org)
	{
		Vector3 v3 = new Vector3(org.x, org.y, org.z);
		return v3;
	}

	public static void VecCopy(Vector3 org, out Vector3 target)
	{
		target = VecClone(org);
	}

	public static string FeeLBcolor(RMS.Data.AppliedFee fee, RMS.Data.Price price)
	{
		// Non-negative fixed fees get a leading "+" and one colour; negative ones keep their minus
		// sign and get the other. Both start on a new line.
		RMS.Data.Price val = fee.ToFixed(price).FixedValue;
		if (val >= 0)
			return LbColor("\n+" + (string)val, "1265ba");
		else
			return LbColor("\n" + (string)val, "db102d");
	}

	/// <summary>
	/// Inserts a space before every fifth character: cc counts the current group and resets at 4,
	/// so "12345678901" becomes "1234 5678 901".
	/// </summary>
	public static string PhoneNumberSplit(string str)
	{
		string ss = string.Empty;
		int cc = 0;
		for (int i = 0; i < str.Length; i++)
		{
			if (cc <= 3) ss += str[i];
			else
			{
				cc = 0;
				ss += " " + str[i];
			}
			cc++;
		}
		return ss;
	}

	public static DateTime CorrectTime(this DateTime get)
	{
		// Shifts by the configured time zone offset, in hours.
		return get.AddHours(POS.Business.Configuration.TimeZoneOffset);
	}

	public static string TimeSpanText(this DateTime get)
	{
		String text = string.Empty;
		// Measured against local DateTime.Now, so the result assumes get is in local time.
		TimeSpan ts = DateTime.Now - get;

		// Up to one minute gives the just-now text, and under an hour gives rounded minutes (30
		// gives "30" followed by the minutes text). Between one and two hours gives the one-hour
		// text; past two hours gives rounded hours, so 180 minutes gives "3" before the hours
		// text.
		if (ts.TotalMinutes <= 1)
			text = Localization.Get("str-DelJustNow");
		else if (ts.TotalMinutes < 60)
			text = Mathf.RoundToInt((float)ts.TotalMinutes) + Localization.Get("str-MinutesAgo");
		else if (ts.TotalMinutes > 60 && ts.TotalMinutes < 120)
			text = Localization.Get("str-1HourAgo");
		else if (ts.TotalMinutes > 120)
			text = Mathf.RoundToInt((float)ts.TotalHours) + Localization.Get("str-HoursAgo");

		return text;
	}

	/// <summary>
	/// Shorthands for the Unity console at info, warning and error levels; the object overloads
	/// call ToString on the message.
	/// </summary>
	public static void L(string message)
	{
		UnityEngine.Debug.Log(message);
	}

	public static void L(object message)
	{
		UnityEngine.Debug.Log(message.ToString());
	}

	public static void LW(object message)
	{
		UnityEngine.Debug.LogWarning(message.ToString());
	}

	public static void LE(object message)
	{
		UnityEngine.Debug.LogError(message.ToString());
	}
}
