/*
 * Implements a text box that takes its input from the shared on-screen keyboard in KBInput instead
 * of from NGUI's own input. A BindData overload stores typed data (a fee with its price, a note,
 * or a quantity pair), and DatatostringDISPLAY renders it into strDisp and the label. Clicking the
 * box makes it kbInput.curBox. Selection(true) turns the data into editable raw text in strVal,
 * KBInput appends keystrokes to strVal, and Selection(false) parses strVal back into data and
 * redisplays it. Every currency lookup uses VALS.CurCurrencyIndex and falls back to the first
 * currency.
 */
using System;
using System.Text;
using System.Xml.Serialization;
using System.Globalization;
using System.Linq;
using UnityEngine;

using RMS.Data;
using POS.Business;
using POS.Data;

public class KBBox : MonoBehaviour
{
	/// <summary>
	/// Initialize some box only.
	/// </summary>
	private void Start()
	{
		// Start and OnEnable both fill strDefault from the UILocalize key when the inspector left
		// it empty; whichever runs first sets it and the other then skips.
		if (String.IsNullOrEmpty(this.strDefault))
		{
			UILocalize loc = gameObject.GetComponent<UILocalize>();
			if (loc != null)
			{
				this.strDefault = Localization.Get(loc.key);
			}
		}
	}

	/// <summary>
	/// Initialize some boxes: table name, suggestion, search, keyboard...
	/// </summary>
	void OnEnable()
	{
		if (String.IsNullOrEmpty(this.strDefault))
		{
			UILocalize loc = gameObject.GetComponent<UILocalize>();
			if (loc != null)
			{
				this.strDefault = Localization.Get(loc.key);
			}
		}
		// Every enable puts the default text back on the label, so any value shown before is
		// hidden until the next display call.
		lb.text = strDefault;
		//Try to remove UIInput component from all button
		if (uiInput)
		{
			uiInput.enabled = false;
			// Disabling and then destroying the UIInput leaves text entry to KBInput alone.
			GameObject.Destroy(uiInput);
		}

		if (null != wg)
		{
			// Fixed pixel insets are applied to the widget's anchors, and UpdateAnchors applies
			// them at once.
			wg.leftAnchor.absolute = 120;
			wg.rightAnchor.absolute = -95;
			wg.UpdateAnchors();
		}
	}

	/// <summary>
	/// Lets change the selected box
	/// </summary>
	public void OnClick()
	{
		//Lets reset the box if this is for searching
		if (inputType == InputType.Search)
		{
			// A search box empties its data, its label and the menu's top label on each click, so
			// every search starts from nothing.
			ReSet();

			lb.text = String.Empty;
			kbInput.viewMenu.topLabel.text = String.Empty;
		}

		//Chage the current selection box
		if (kbInput.curBox != null)
		{
			// Deselecting the previous box commits its strVal into data through
			// StringToDATAthenDISPLAY before this box takes over. The pad columns are only
			// switched here when a previous box exists; OpenKeyBoard sets them otherwise.
			kbInput.curBox.Selection(false);

			//If it's keyboard, we change the keypad style
			if (kbInput.kbPadNumeric.activeSelf &&
				inputType == InputType.AppliedFee)
			{
				kbInput.colCurrency.SetActive(true);
				kbInput.colNumeric.SetActive(false);
			}
			if (kbInput.kbPadNumeric.activeSelf &&
				inputType != InputType.AppliedFee)
			{
				kbInput.colCurrency.SetActive(false);
				kbInput.colNumeric.SetActive(true);
			}
		}
		//Set this box to the current selected box
		kbInput.curBox = this;

		//Open keyboard
		if (!MGUI.KeyBoardVisible)
			kbInput.OpenKeyBoard();

		//Change the button state
		Selection(true);
	}

	/// <summary>
	/// Binds an applied fee and the price it applies to
	/// </summary>
	public void BindData(AppliedFee gAppliedFee, Price gPrice)
	{
		// Percent mode is detected from the fee's string form containing "%".
		valAF = gAppliedFee;
		price = gPrice;
		usePercent = valAF.ToString().Contains("%");
		DatatostringDISPLAY();
	}

	/// <summary>
	/// Binds a note
	/// </summary>
	public void BindData(string gNote)
	{
		valNote = gNote;
		DatatostringDISPLAY();
	}

	/// <summary>
	/// Binds a quantity on a total quantity
	/// </summary>
	public void BindData(int gApplyQuan, int gQuan)
	{
		// For example, 2 and 5 display as "2 / 5".
		valQuan = gApplyQuan;
		valQuanTotal = gQuan;
		DatatostringDISPLAY();
	}

	/// <summary>
	/// Do we use the selection or not
	/// </summary>
	public void Selection(bool isSelected)
	{
		// Index 1 of colorLB and colorBG is the selected color and index 0 the normal one, so both
		// arrays need at least two entries.
		selected = isSelected;
		if (selected)
		{
			lb.color = colorLB[1];
			bg.color = colorBG[1];

			DatatostringEDIT();
		}
		else if (!selected)
		{
			lb.color = colorLB[0];
			bg.color = colorBG[0];

			StringToDATAthenDISPLAY();
		}
	}

	/// <summary>
	/// Converts to pretty display
	/// </summary>
	public void DatatostringDISPLAY()
	{
		// An out-of-range index is swallowed, which leaves the first currency, or null when there
		// are no currencies.
		Currency[] arCur;
		BusinessEntity<Currency, CurrencyData>.Populate(out arCur);
		Currency cur = arCur.FirstOrDefault();
		try
		{
			cur = arCur[VALS.CurCurrencyIndex];
		}
		catch (Exception)
		{
		}

		if (inputType == InputType.Note && valNote != null)
		{
			strDisp = valNote.Replace("\n", ", ");
			strDisp = valNote.Replace("\n", ",");
		}
		else if (inputType == InputType.LoginName)
		{
			strDisp = strVal.Replace("\n", "");
		}
		else if (inputType == InputType.LoginPass)
		{
			// A password shows one asterisk per character. The check further down keeps strVal
			// unchanged for passwords, so the real text survives.
			strDisp = "";
			for (int i = 0; i < strVal.Length; ++i)
			{
				strDisp += "*";
			}
		}
		else if (inputType == InputType.QuanOnTotal)
		{
			strDisp = valQuan + " / " + valQuanTotal;
		}
		else if (inputType == InputType.AppliedFee)
		{
			if (valAF != null && price != null)
			{
				if (usePercent)
				{
					strDisp = valAF;
				}
				else
				{
					strDisp = (valAF.ToFixed(price).FixedValue ^ cur).ToString(true);
				}
			}
		}
		else if (inputType == InputType.CheckOutCash)
		{
			// strVal must be a plain invariant-culture number here, as StringToDATAthenDISPLAY
			// leaves it; an empty string makes decimal.Parse throw.
			decimal num = decimal.Parse(strVal, CultureInfo.InvariantCulture);
			strDisp = Price.Create(num, cur).ToString();
		}

		if (inputType != InputType.LoginPass)
		{
			// After display, strVal holds the formatted text. StringToDecimal strips separators
			// when it reads that text back.
			strVal = strDisp;
		}

		lb.text = strDisp;
	}

	/// <summary>
	/// Turns bound data into raw editable text. A fee becomes a bare number, cleaned by
	/// ValidateString, with "%" or the currency name appended on the label. For other types, strVal
	/// is left as it is.
	/// </summary>
	private void DatatostringEDIT()
	{
		Currency[] arCur;
		BusinessEntity<Currency, CurrencyData>.Populate(out arCur);
		Currency cur = arCur.FirstOrDefault();
		try
		{
			cur = arCur[VALS.CurCurrencyIndex];
		}
		catch (Exception)
		{
		}

		if (inputType == InputType.Note && valNote != null)
		{
			strVal = valNote.Replace(", ", "\n");
			strVal = valNote.Replace(",", "\n");
			lb.text = strVal;
		}
		else if (inputType == InputType.AppliedFee)
		{
			if (valAF != null && price != null)
			{
				if (usePercent)
				{
					strVal = valAF.ToPercentage(price);
				}
				else
				{
					strVal = valAF.ToFixed(price) ^ cur;
				}
			}
			strVal = ValidateString(strVal);
			lb.text = usePercent ? (strVal + "%") : (strVal + cur.Name);
		}
		else if (inputType == InputType.LoginPass)
		{
			strDisp = "";
			for (int i = 0; i < strVal.Length; ++i)
			{
				strDisp += "*";
			}
			lb.text = strDisp;
		}
	}

	/// <summary>
	/// Inverse of DatatostringEDIT: it parses the edited strVal back into data and then always
	/// redisplays.
	/// </summary>
	public void StringToDATAthenDISPLAY()
	{
		Currency[] arCur;
		BusinessEntity<Currency, CurrencyData>.Populate(out arCur);
		Currency cur = arCur.FirstOrDefault();
		try
		{
			cur = arCur[VALS.CurCurrencyIndex];
		}
		catch (Exception)
		{
		}
		if (inputType == InputType.Note)
		{
			valNote = strVal;
		}
		else if (inputType == InputType.AppliedFee)
		{
			decimal num = StringToDecimal(strVal);

			if (usePercent)
			{
				valAF = AppliedFee.Create(num);
			}
			else
			{
				valAF = AppliedFee.Create(Price.Create(num, cur));
			}

			if (priceOnEditting != null)
			{
				// valAF is passed by ref, so GetCheckoutPrice may replace it using the counter
				// box's fee; counterBox must be set whenever priceOnEditting is.
				priceOnEditting.GetCheckoutPrice(ref valAF, counterBox.valAF);
			}
		}
		else if (inputType == InputType.CheckOutCash)
		{
			// Grouping is removed before the decimal separator is converted. For example, with "."
			// for grouping and "," for decimals, "1.250,5" becomes "1250,5" and then "1250.5".
			strVal = strVal.Replace(KBInput.sepeGr, string.Empty);
			strVal = strVal.Replace(KBInput.sepeDec, ".");
			strVal = ValidateString(strVal);
			// ValidateString turns a lone "0" into an empty string under numeric validation, so
			// "0" is restored here.
			if (string.IsNullOrEmpty(strVal))
				strVal = "0";
		}

		DatatostringDISPLAY();
	}

	/// <summary>
	/// Button '+'
	/// </summary>
	public void Plus()
	{
		if (inputType == InputType.QuanOnTotal)
		{
			// The quantity cannot go above the total.
			if (valQuan < valQuanTotal) valQuan++;
			DatatostringDISPLAY();
		}
		else if (inputType == InputType.AppliedFee && usePercent)
		{
			decimal temp = StringToDecimal(strVal);

			// Percent steps are 5 points. A negative box moves toward zero and stops at 0 (for
			// example -5 becomes 0), and a positive box stops at 100. The toast checks the stored
			// fee, not the typed text.
			if (mustBeNegative && valAF.PercentageValue > -5)
			{
				MGUI.Toast(ToastType.Overide, 1, Localization.Get("str-DiscZero"));
			}
			if (mustBeNegative && temp <= -5)
			{
				temp += 5;
			}
			if (mustBePositive && temp <= 95)
			{
				temp += 5;
			}

			strVal = temp.ToString();
			StringToDATAthenDISPLAY();
		}
	}

	/// <summary>
	/// Button '-'
	/// </summary>
	public void Minus()
	{
		if (inputType == InputType.QuanOnTotal)
		{
			// The quantity cannot go below 1.
			if (valQuan > 1)
				valQuan--;
			DatatostringDISPLAY();
		}
		else if (inputType == InputType.AppliedFee && usePercent)
		{
			decimal temp = StringToDecimal(strVal);

			// A negative box moves down to -100 (-95 becomes -100), and a positive box moves down
			// to 0.
			if (!mustBeNegative && temp < 5)
			{
				MGUI.Toast(ToastType.Overide, 1, Localization.Get("str-FeeZero"));
			}
			if (mustBeNegative && temp >= -95)
			{
				temp -= 5;
			}
			if (mustBePositive && temp >= 5)
			{
				temp -= 5;
			}

			strVal = temp.ToString();
			StringToDATAthenDISPLAY();
		}
	}

	/// <summary>
	/// Clearing hadInteraction makes the next keystroke empty the box before it appends.
	/// </summary>
	public void ReSet()
	{
		valAF = null;
		valNote = String.Empty;
		valQuan = 0;
		valQuanTotal = 0;

		strDisp = strVal = String.Empty;
		lb.text = strDefault;

		hadInteraction = false;
	}

	/// <summary>
	/// Clear the data string
	/// </summary>
	public void EmptyOut()
	{
		lb.text = strDisp = strVal = String.Empty;
	}

	#region COMMON VALIDATION METHODS

	/// <summary>
	/// Validate string format
	/// </summary>
	private decimal StringToDecimal(string stringIn)
	{
		// Turns keyboard text into a decimal. A failed parse leaves 0, and mustBeNegative forces
		// the sign. For example, "12,5" with "," as the decimal separator gives 12.5, or -12.5 in
		// a negative box.
		stringIn = stringIn.Replace(KBInput.sepeGr, string.Empty);
		stringIn = stringIn.Replace(KBInput.sepeDec, ".");
		stringIn = ValidateString(stringIn);
		if (string.IsNullOrEmpty(stringIn)) stringIn = "0";
		decimal test = 0;
		Decimal.TryParse(stringIn, NumberStyles.Number, CultureInfo.InvariantCulture, out test);
		if (mustBeNegative)
			test = -(Math.Abs(test));

		return test;
	}

	/// <summary>
	/// The string is rebuilt one character at a time, and ValidateChar sees the text kept so far
	/// and its length; a returned (char)0 drops the character.
	/// </summary>
	private string ValidateString(string str)
	{
		if (string.IsNullOrEmpty(str)) return string.Empty;

		StringBuilder sb = new StringBuilder(str.Length);

		for (int i = 0; i < str.Length; ++i)
		{
			char c = str[i];
			c = ValidateChar(sb.ToString(), sb.Length, c);
			if (c != 0) sb.Append(c);
		}
		str = sb.ToString();
		if((str=="0" || str=="-0") && (validation==UIInput.Validation.Float || validation==UIInput.Validation.Integer))
			str="";
		return str;
	}

	/// <summary>
	/// A minus sign is only kept at position 0. Under Float, a comma is kept as '.'.
	/// </summary>
	private char ValidateChar(string text, int pos, char ch)
	{

		if (validation == UIInput.Validation.None || validation == UIInput.Validation.Alphanumeric)
		{
			return ch;
		}
		else if (validation == UIInput.Validation.Integer)
		{
			if (ch >= '0' && ch <= '9') return ch;
			if (ch == '-' && pos == 0 && !text.Contains("-")) return ch;
			return ch;
		}
		else if (validation == UIInput.Validation.Float )
		{
			if (ch >= '0' && ch <= '9') return ch;
			if (ch == '-' && pos == 0 && !text.Contains("-")) return ch;
			if (ch == '.' && !text.Contains(".")) return ch;
			if (ch == ',' && !text.Contains(",")) return '.';
		}

		return (char)0;
	}

	#endregion

	void LateUpdate()
	{
		// While the box is selected, the label's caret toggles between two forms every half second
		// of real time. HadInteractionOrNot strips it and restarts the timer on each key.
		if ((selected) && RealTime.time > nextCaret)
		{
			careting = !careting;
			String caret = careting ? "|" : "[00]|[ff]";
			String remove = careting ? "[00]|[ff]" : "|";
			lb.text = lb.text.Replace(remove, string.Empty) + caret;
			nextCaret = RealTime.time + 0.5f;
		}
	}

	#region VARIABLES

	//Components related to UI
	public KBInput kbInput;
	public UIInput uiInput;
	public UILabel lb;
	public UISprite bg;
	public UIWidget wg;
	//Validation
	public bool mustBeNegative = false;
	public bool mustBePositive = false;
	public InputType inputType;
	public UIInput.Validation validation;
	public string strDefault;
	/// <summary>
	/// Raw text while editing, but formatted text after DatatostringDISPLAY for every type except
	/// passwords.
	/// </summary>
	public string strVal;		// The string value that is on editting
	public string strDisp;		// The string part of 'strVal' to display
	public AppliedFee valAF;		// The DATA of AppliedFee
	public Price price;			// Use to check for AppliedFee
	public string valNote;		// The DATA of Note
	public int valQuan;			// The DATA of Quantity
	private int valQuanTotal;		// The DATA of Quantity
	public bool selected;
	//Color-theme
	public Color[] colorLB;
	/// <summary>
	/// Index 0 is the normal color and index 1 the selected color, as with colorLB.
	/// </summary>
	public Color[] colorBG;
	//Components related to counting
	public KBBox counterBox;	//Usually the counter-box for discount percentage
	/// <summary>
	/// When set, every committed fee is passed through GetCheckoutPrice together with counterBox's
	/// fee.
	/// </summary>
	public POS.Data.ExtraEstimation priceOnEditting;
	//Special variables
	public bool usePercent = false;
	/// <summary>
	/// False until the first key after a reset or bind; HadInteractionOrNot then clears the shown
	/// text so that typing replaces it.
	/// </summary>
	public bool hadInteraction = false;
	public bool careting = false;
	public float nextCaret = 0.0f;
	#endregion
}
