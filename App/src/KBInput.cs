/*
 * Drives a single on-screen keyboard that is shared by every KBBox. Start registers the instance
 * in the static s, and curBox holds the box now being edited. Keys from pad buttons or from the
 * physical keyboard (through OnGUI) reach the KeyInput overloads. Each overload strips the caret
 * and handles first-key clearing, raises OnKBInput, edits curBox.strVal, refreshes the label, and
 * then updates the suggestion labels or runs the menu and table search. OpenKeyBoard and
 * CloseKeyBoard choose the pad, the Enter icon and the currency column and play the slide tween.
 * The currency buttons step VALS.CurCurrencyIndex with wraparound, and SuggestCash derives cash
 * amounts for the checkout box.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using UnityEngine;

using POS.UI;
using RMS.Data;
using POS.Business;
using POS.Data;

/// <summary>
/// Carries one object; KBInput sends the pressed KeyType in it.
/// </summary>
public class GenericEventArgs : EventArgs
{
	public GenericEventArgs(object obj = null)
	{
		Object = obj;
	}

	public object Object;
}

public class KBInput : MonoBehaviour
{


	#region EVENT

	/// <summary>
	/// Raised for each key on the current box, before the key changes strVal.
	/// </summary>
	public static event EventHandler<GenericEventArgs> OnKBInput;

	#endregion

	#region REFERENCES

	public GO_TableOrder go_TableOrder;
	public Operator op;
	public GameObject ObjGrKeyBoard;
	public ViewTable viewTable;
	public ViewMenu viewMenu;
	public GO_CheckOut goCheckOut;
	public GameObject objGr;
	public UILabel lbTopBar;

	#endregion

	#region STATIC FIELDS

	/// <summary>
	/// Set in Start; KBBox reaches the keyboard through its own kbInput field instead.
	/// </summary>
	public static KBInput s;

	#endregion

	#region INTERN FIELDS

	//KB Sections
	public KBKey[] allKeys;
	//Current Selected Box
	public KBBox curBox;
	//Animation
	public UIPlayTween twKB;
	//Background
	public GameObject kbPadAlphabet;
	public GameObject kbPadNumeric;
	//Column
	public GameObject colNumeric;
	public GameObject colCurrency;
	//Suggestions
	public GameObject grSuggestions;
	public KBKey commaKey;
	//Enter or Hide keyboard icon
	public UILabel lbCommaKey;
	public UI2DSprite iconKeyEnterA;
	public UI2DSprite iconKeyEnterN;
	public Sprite iconEnter;
	public Sprite iconHideKB;
	//Separator
	public static string sepeDec;
	/// <summary>
	/// KBBox parsing strips this grouping separator. The decimal separator above also becomes the
	/// comma key's label and value on numeric boxes.
	/// </summary>
	public static string sepeGr;

	/// <summary>
	/// True while the open or close tween is playing; DoneTween clears it.
	/// </summary>
	public bool kbMoving = false;

	public bool usePercent = true;
	public UIToggle togglePercent;

	public UILabel lbCurCurrency;
	public UILabel[] labelSuggs;
	public UILabel lbSuggestA;
	public UILabel lbSuggestB;
	public UILabel lbSuggestC;
	public KBBox shopPassBox;
	#endregion

	#region UNITY

	void Start()
	{
		s = this;
		MGUI.ObjGrKeyBoard = objGr;
	}

	#endregion

	#region PUBLIC FUNCTIONS
	Event curEvent;

	#region KEY INPUT

	/// <summary>
	/// Does nothing when no box is selected. For a password, with strVal "ab" and "c" typed, the
	/// label reads "**c" on mobile and "***" elsewhere.
	/// </summary>
	public void KeyInput(KeyType kType, String val)
	{
		if (curBox == null)
			return;

		HadInteractionOrNot();

		if (OnKBInput != null)
			OnKBInput(this, new GenericEventArgs(kType));

		// Xử lý xuống dòng trong các note box (Dùng disable ký tự ',' trên bàn phím ảo)
		if (curBox.inputType == InputType.Note && val == ",")
			val = "\n";

		// Add input value into String Value.
		curBox.strVal += val;

		// Show numeric value.
		if (curBox.inputType == InputType.LoginPass)
		{
			// Bugs fixing: Issue: The last asterisk is not recognized until next input key typed
			// Working around: Check running platform.
			// - When running on ANDROID, IOS, the last character didn't delete on display.
			// - When running on other, the last asterisk is not recognized.
			String pass = String.Empty;

			if (Application.isMobilePlatform)
			{
				for (; pass.Length < curBox.strVal.Length - 1; pass += "*") ;
				pass += val;
			}
			else
			{
				for (; pass.Length < curBox.strVal.Length; pass += "*") ;
			}
			curBox.lb.text = curBox.strDisp = pass;
		}
		else
		{
			curBox.lb.text = curBox.strVal;
		}

		SuggestionsOrSearch();
	}

	/// <summary>
	/// The digit is appended in its decimal text form. A cash box also refreshes the checkout
	/// change display.
	/// </summary>
	public void KeyInput(KeyType kType, int val)
	{
		if (curBox == null)
			return;

		HadInteractionOrNot();

		if (OnKBInput != null)
			OnKBInput(this, new GenericEventArgs(kType));

		curBox.strVal += val;

		// Show numeric value.
		if (curBox.inputType == InputType.LoginPass)
		{
			String pass = String.Empty;
			if (Application.isMobilePlatform)
			{
				for (; pass.Length < curBox.strVal.Length - 1; pass += "*") ;
				pass += val;
			}
			else
			{
				for (; pass.Length < curBox.strVal.Length; pass += "*") ;
			}

			curBox.lb.text = curBox.strDisp = pass;
		}
		else
		{
			curBox.lb.text = curBox.strVal;
		}

		if (curBox.inputType == InputType.CheckOutCash)
		{
			goCheckOut.layout.DisplayChange(curBox.strVal);
		}

		SuggestionsOrSearch();
	}

	public void KeyInput(KeyType kType)
	{
		if (curBox == null)
			return;

		HadInteractionOrNot();

		if (OnKBInput != null)
			OnKBInput(this, new GenericEventArgs(kType));



		switch (kType)
		{
			case KeyType.SwitchAlphabet:
				{
					kbPadAlphabet.SetActive(true);
					kbPadNumeric.SetActive(false);

					break;
				}
			case KeyType.SwitchNumeric:
				{
					kbPadAlphabet.SetActive(false);
					kbPadNumeric.SetActive(true);

					break;
				}
			case KeyType.BackSpace:
				{
					String s = String.Empty;
					// Drops the last character; an empty strVal stays empty because the loop runs
					// zero times.
					for (int i = 0; i < curBox.strVal.Length-1; ++i)
					{
						s += curBox.strVal[i];
					}
					curBox.strVal = s;

					if (curBox.inputType == InputType.LoginPass)
					{
						String pass = "";
						for (int i = 0; i < curBox.strVal.Length; ++i)
						{
							pass += "*";
						}

						curBox.lb.text = curBox.strDisp = pass;
					}
					else
					{
						curBox.lb.text = curBox.strVal;
					}

					if (curBox.inputType == InputType.CheckOutCash)
					{
						goCheckOut.layout.DisplayChange(curBox.strVal);
					}

					SuggestionsOrSearch();

					break;
				}

			case KeyType.Enter:
				{
					// Outside notes, Enter deselects the box, which commits its text, and closes
					// the keyboard. In a note it inserts a line break.
					if (curBox.inputType != InputType.Note)
					{
						//Selection for reset
						curBox.Selection(false);

						curBox = null;

						//Close keyboard
						CloseKeyBoard();
					}
					else if (curBox.inputType == InputType.Note)
					{
						//Newline for Note
						curBox.strVal += "\n";
						curBox.lb.text = curBox.strVal;
					}
					break;
				}
			case KeyType.Shilf:
				{
					// Toggles case on every key in allKeys.
					ChangeCase();
					break;
				}
			case KeyType.Space:
				{
					curBox.strVal += " ";

					if (curBox.inputType != InputType.LoginPass)
					{
						curBox.lb.text = curBox.strVal;
					}

					SuggestionsOrSearch();

					break;
				}
			case KeyType.Thousand:
				{
					// For example, "12" becomes "12000". A password label gets three more
					// asterisks instead of the digits.
					curBox.strVal += "000";
					if (curBox.inputType == InputType.LoginPass)
					{
						curBox.lb.text += "***";
					}
					else
					{
						curBox.lb.text = curBox.strVal;
					}

					if (curBox.inputType == InputType.CheckOutCash)
					{
						goCheckOut.layout.DisplayChange(curBox.strVal);
					}

					SuggestionsOrSearch();

					break;
				}
		}
	}

	/// <summary>
	/// Runs before every key: it removes the caret, delays the next blink, and extends the
	/// table-view return timer when that timer is running. On the first key into a prefilled
	/// non-note box, it empties the box so that typing replaces the old value.
	/// </summary>
	private void HadInteractionOrNot()
	{
		if (curBox == null)
			return;

		curBox.lb.text = curBox.lb.text.Replace("|", string.Empty);
		curBox.careting = false;
		curBox.nextCaret = RealTime.time + 0.5f;

		// When this was interactive by keyboard type, it means that this control has time counter and need to be extended.

		if (GO_TableOrder.TimeToBackToTableView != 0)
		{
			GO_TableOrder.ExtendTimeToBackToTableView();
		}

		if (!curBox.hadInteraction && curBox.inputType != InputType.Note)
		{
			curBox.EmptyOut();
			curBox.hadInteraction = true;
		}
	}

	#endregion

	/// <summary>
	/// Float and Integer boxes get the numeric pad, and the comma key only takes the decimal
	/// separator once the shop is initialised. The Search and emergency-mode password checks that
	/// follow override that choice. Only fee boxes show the currency column.
	/// </summary>
	public void OpenKeyBoard()
	{
		if (curBox == null)
			return;

		if (curBox.validation == UIInput.Validation.Float || curBox.validation == UIInput.Validation.Integer)
		{
			if (POS.Business.Shop.Initialised)
			{
				lbCommaKey.text = commaKey.valueStr = sepeDec;
			}
			kbPadAlphabet.SetActive(false);
			kbPadNumeric.SetActive(true);
		}
		else
		{
			kbPadAlphabet.SetActive(true);
			kbPadNumeric.SetActive(false);
		}

		if (curBox.inputType == InputType.Note)
		{
			iconKeyEnterA.sprite2D = iconEnter;
			iconKeyEnterN.sprite2D = iconEnter;
		}
		else
		{
			iconKeyEnterA.sprite2D = iconHideKB;
			iconKeyEnterN.sprite2D = iconHideKB;
		}

		if (curBox.inputType == InputType.Search)
		{
			if (ViewTable.vState == ViewState.Shown)
			{
				kbPadNumeric.SetActive(true);
				kbPadAlphabet.SetActive(false);
			}
			else if (ViewMenu.vState == ViewState.Shown)
			{
				kbPadNumeric.SetActive(false);
				kbPadAlphabet.SetActive(true);
			}

			lbTopBar.text = Localization.Get("str-TypeToSearch");
		}

		if (curBox.inputType == InputType.LoginPass && Shop.IsEmergencyModeReady)
		{
			kbPadAlphabet.SetActive(false);
			kbPadNumeric.SetActive(true);
		}

		twKB.Play(true);
		kbMoving = true;

		bool bPrice = (curBox.inputType == InputType.AppliedFee);

		colCurrency.SetActive(bPrice);
		colNumeric.SetActive(!bPrice);
		UpdateKeyBoard();
	}

	public void CloseKeyBoard()
	{
		// Already hidden: only the moving flag is cleared.
		if (!MGUI.KeyBoardVisible)
		{
			kbMoving = false;
			return;
		}

		SuggestionsReset();

		twKB.Play(false);
		kbMoving = true;
	}

	public void DoneTween()
	{
		kbMoving = false;
	}

	#region PRICE RELATED
	private void ChangeCase()
	{
		for (int i = 0; i < allKeys.Length; ++i)
		{
			allKeys[i].ChangeCase();
		}
	}

	/// <summary>
	/// Applies the percent toggle to the box and re-parses its current text in the new mode.
	/// </summary>
	public void SwitchCurrencyPercent(bool value)
	{
		if (curBox == null)
			return;

		usePercent = value;
		curBox.usePercent = usePercent;
		curBox.StringToDATAthenDISPLAY();
		UpdateKeyBoard();
	}

	/// <summary>
	/// Steps back through the currencies with wraparound; with three currencies, index 0 goes to 2.
	/// </summary>
	public void SwitchCurrencyLeft()
	{
		if (curBox == null)
			return;

		if (VALS.CurCurrencyIndex > 0)
		{
			--VALS.CurCurrencyIndex;
		}
		else
		{
			VALS.CurCurrencyIndex = BusinessEntity<Currency, CurrencyData>.Count - 1;
		}

        /* DISPLAY THE CHANGE */
        curBox.DatatostringDISPLAY();

		UpdateKeyBoard();
	}

	public void SwitchCurrencyRight()
	{
		if (curBox == null)
			return;

		// Steps forward with wraparound; with three currencies, index 2 goes to 0.
		if (VALS.CurCurrencyIndex < BusinessEntity<Currency, CurrencyData>.Count - 1)
		{
			++VALS.CurCurrencyIndex;
		}
		else
		{
			VALS.CurCurrencyIndex = 0;
		}

        /* DISPLAY THE CHANGE */
        curBox.DatatostringDISPLAY();

		UpdateKeyBoard();
	}

	/// <summary>
	/// Refreshes the currency label and the suggestion bar. When the currency column is shown but
	/// no currency exists, it forces the percent toggle on and shows a toast. Suggestions appear
	/// only for fee, cash and note boxes.
	/// </summary>
	void UpdateKeyBoard()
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

		if (curBox == null)
			return;


		if (colCurrency.activeSelf)
		{
			if (arCur.Length > 0)
			{
				lbCurCurrency.text = cur.Name;
			}
			else
			{
				togglePercent.value = true;
				String str = Localization.Get("Tst-NoCurrency");
				MGUI.Toast(ToastType.Overide, 2.0f, str);
			}
		}

		if (curBox.inputType == InputType.AppliedFee ||
			curBox.inputType == InputType.CheckOutCash ||
			curBox.inputType == InputType.Note)
		{
			grSuggestions.SetActive(true);
		}
		else
		{
			grSuggestions.SetActive(false);
		}
	}
	#endregion

	public void SuggestionsOrSearch()
	{
		if (curBox == null)
			return;
		// A search box sends its text to both the menu and the table and skips suggestions.
		if (curBox.inputType == InputType.Search)
		{
			viewMenu.SearchInput(curBox.strVal);
			viewTable.SearchInput(curBox.strVal);
			return;
		}

		if (string.IsNullOrEmpty(curBox.strVal))
		{
			SuggestionsReset();
			return;
		}

		// cur is the currency at the current index, or the first one when the index is out of range.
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

		if (curBox.inputType == InputType.Note)
		{
			// Only the text after the last line break is searched. Up to three matching notes are
			// shown, and unused labels are cleared.
			String[] words = curBox.strVal.Split("\n"[0]);
			Note[] arNote = Note.Search(words[words.Length - 1], true);
			for (int i = 0; i < 3; ++i)
			{
				if (i < arNote.Length)
				{
					labelSuggs[i].text = arNote[i].Text;
				}
				else
				{
					labelSuggs[i].text = String.Empty;
				}
			}
		}
		else if (curBox.inputType == InputType.AppliedFee)
		{
			// Percent fees get no suggestions.
			if (curBox.usePercent == true && curBox.inputType == InputType.AppliedFee)
			{
				SuggestionsReset();
				return;
			}
			else if (cur != null)
			{
				// Non-digits, including separators and minus, are stripped first. In VND, "12"
				// suggests 12000, 120000 and 1200000; the other currencies below use 10, 100 and
				// 1000 as multipliers.
				if (cur.Name == "VND" || cur.Name == "VNĐ")
				{
					decimal temp = 0;
					decimal.TryParse(Regex.Replace(curBox.strVal, "([^0-9])", String.Empty), out temp);
					if (curBox.mustBeNegative)
						temp = -(Math.Abs(temp));

					labelSuggs[0].text = Price.Create((temp * 1000), cur);
					labelSuggs[1].text = Price.Create((temp * 10000), cur);
					labelSuggs[2].text = Price.Create((temp * 100000), cur);

					return;
				}
			}

			decimal temp2 = 0;
			decimal.TryParse(Regex.Replace(curBox.strVal, "([^0-9])", String.Empty), out temp2);
			if (curBox.mustBeNegative)
				temp2 = -(Math.Abs(temp2));

			labelSuggs[0].text = Price.Create((temp2 * 10), cur);
			labelSuggs[1].text = Price.Create((temp2 * 100), cur);
			labelSuggs[2].text = Price.Create((temp2 * 1000), cur);
		}
		else if (curBox.inputType == InputType.CheckOutCash)
		{
			if (cur != null)
			{
				// Cash suggestions are only filled for VND; for other currencies, the labels keep
				// whatever text they had.
				if (cur.Name == "VND" || cur.Name == "VNĐ")
				{
					labelSuggs[0].text = labelSuggs[1].text = labelSuggs[2].text = string.Empty;

					float temp = 0;
					float.TryParse(Regex.Replace(curBox.strVal, "([^0-9])", String.Empty), out temp);
					// Suggests cash amounts from the checkout total and the digits typed so far.
					float[] suggess = SuggestCash((float)goCheckOut.adapter.checkOutPrice.Value, temp);
					if (suggess.Length >= 1)
						labelSuggs[0].text = Price.Create((decimal)suggess[0], cur);
					if (suggess.Length >= 2)
						labelSuggs[1].text = Price.Create((decimal)suggess[1], cur);
					if (suggess.Length >= 3)
						labelSuggs[2].text = Price.Create((decimal)suggess[2], cur);
				}
			}
		}
	}

	public void SuggestionsChoseA()
	{
		SuggestionsChose(lbSuggestA.text);
	}

	public void SuggestionsChoseB()
	{
		SuggestionsChose(lbSuggestB.text);
	}

	public void SuggestionsChoseC()
	{
		SuggestionsChose(lbSuggestC.text);
	}

	/// <summary>
	/// An empty label is ignored. In a note the suggestion replaces the last line, so "rice\nno sp"
	/// becomes "rice\nno spice". For a fee or cash box, it replaces the whole text with the
	/// formatted price, which StringToDATAthenDISPLAY then parses back.
	/// </summary>
	public void SuggestionsChose(String str)
	{
		if (curBox == null)
			return;

		if (!String.IsNullOrEmpty(str))
		{
			if (curBox.inputType == InputType.Note)
			{
				String[] words = curBox.strVal.Split("\n"[0]);
				curBox.strVal = "";
				for (int i = 0; i < words.Length - 1; ++i)
				{
					curBox.strVal += words[i] + "\n";
				}
				curBox.strVal += str;
			}
			else if (curBox.inputType == InputType.AppliedFee || curBox.inputType == InputType.CheckOutCash)
			{
				curBox.strVal = str;

				if (curBox.inputType == InputType.CheckOutCash)
					goCheckOut.layout.DisplayChange(curBox.strVal);
			}

			curBox.StringToDATAthenDISPLAY();
		}
	}

	private void SuggestionsReset()
	{
		labelSuggs[0].text = labelSuggs[1].text = labelSuggs[2].text = string.Empty;
	}
	#endregion

	#region SPECIAL RELATED
	/// <summary>
	/// Turns the search box red when nothing matched, and back to its selected color otherwise.
	/// </summary>
	public void SearchIsEmpty(bool isEmpty)
	{
		if (curBox == null)
		{
			return;
		}

		if (isEmpty)
		{
			curBox.bg.color = Color.red;
		}
		else
		{
			curBox.bg.color = curBox.colorBG[1];
		}
	}

	/// <summary>
	/// Handles physical keys only while a box is selected. Enter in a login box runs the shop login
	/// when the login panel is active and no logout is in progress. Tab in the login name box moves
	/// to the password box. Other characters are sent by kind: letters and punctuation as text,
	/// digits through the int overload, and whitespace as Space.
	/// </summary>
	void OnGUI()
	{
		if (curBox == null)
			return;

		//* Detect and input key type by Key-Down Events -> Only for Computer  
		curEvent = Event.current;
		if (!curEvent.isKey)
		{
			curEvent = null;
			return;
		}

		if (Input.GetKeyUp(KeyCode.Backspace))
		{
			KeyInput(KeyType.BackSpace);
		}
		else if ((curEvent.keyCode == KeyCode.Return || curEvent.keyCode == KeyCode.KeypadEnter) && curEvent.type == EventType.KeyDown)
		{
			if (curBox.inputType == InputType.LoginName || curBox.inputType == InputType.LoginPass)
			{
				if (UIOperator.IsShopLoginUIAccessible == true &&
					op.grShopLogin.activeSelf && MGUI.UIState != GUIState.ShopLogOut)
				{
					Operator.DoShopLogin();
				}
				else
				{
					KeyInput(KeyType.Enter);
				}
			}
			else
			{
				KeyInput(KeyType.Enter);
			}
			curEvent = null;
		}
		else if (curEvent.keyCode == KeyCode.Tab)
		{
			if (curBox.inputType == InputType.LoginName && UIOperator.IsShopLoginUIAccessible && op.grShopLogin.activeSelf)
			{
				shopPassBox.OnClick();
			}
			curEvent = null;
		}
		else
		{
			if (char.IsLetter(curEvent.character))
			{
				KeyInput(KeyType.Alphabet, curEvent.character.ToString());
			}
			else if (char.IsNumber(curEvent.character))
			{
				KeyInput(KeyType.Numeric, int.Parse(curEvent.character.ToString()));
			}
			else if (char.IsPunctuation(curEvent.character))
			{
				KeyInput(KeyType.Alphabet, curEvent.character.ToString());
			}
			else if (char.IsWhiteSpace(curEvent.character))
			{
				KeyInput(KeyType.Space);
			}

			curEvent = null;
		}
		curEvent = null;
	}
	#endregion

	#region SUGGESTIONS LOGIC
	/// <summary>
	/// Returns no amounts for a non-positive total. An input of 0 takes the first suggestion for
	/// inputs 1, 2 and 5.
	/// </summary>
	public static float[] SuggestCash(float source, float input)
	{
		if (source <= 0f) return new float[0];

		if (input == 0f)
		{
			return new float[3] { SuggestCash(source, 1)[0], SuggestCash(source, 2)[0], SuggestCash(source, 5)[0] };
		}

		float beforeRounding = source;
		// The input is scaled to the total's magnitude. For a total of 1250 with input 1, the loop
		// gives 1.25 and gap 1000, so input becomes 1000 and the step unit is 100.
		while (Mathf.Floor(beforeRounding) > input)
		{
			beforeRounding /= 10f;
		}

		float gap = source / beforeRounding;

		input *= gap; // scale up to re-gain lost decimal number of rounding

		gap /= 10f;

		beforeRounding = Mathf.Ceil(source); // rounding to use up the smallest

		// Input already at or above the rounded-up total gives the input times 1, 10 and 100. For
		// a total of 1250, input 2 scales to 2000, which gives 2000, 20000 and 200000.
		if (input >= beforeRounding)
		{
			return new float[3] { (float)input, (float)input * 10f, (float)input * 100f };
		}

		float[] rule5_2_1 = new float[3] { 5f * gap, 2f * gap, 1f * gap };

		List<float> suggess = new List<float>();

		for (int i = 0; i < rule5_2_1.Length; i++)
		{
			// Rounds up by steps of 5, 2 and 1 units and carries the whole steps forward. For a
			// total of 1250 from 1000, this gives 1500, 1400 and 1300. Duplicates are skipped, so
			// fewer than three amounts can come back.
			float element = input + (Mathf.Ceil((beforeRounding - input) / rule5_2_1[i]) * rule5_2_1[i]);

			if (!suggess.Contains(element)) suggess.Add(element);

			input += Mathf.Floor((beforeRounding - input) / rule5_2_1[i]) * rule5_2_1[i];

			if (input >= beforeRounding) break;
		}

		return suggess.ToArray();
	}
	#endregion

	#region STATIC FUNCTIONS

	#endregion

}

public enum KeyType
{
	Alphabet,		//Alphabet
	Numeric,		//Numeric keypad
	/// <summary>
	/// Alias with the same value as Numeric.
	/// </summary>
	Number = Numeric,
	Space,			//Space Key
	Thousand,		//Type three-digit zeros on Numeric keypad (Test)
	Enter,			//Done key
	Shilf,			//Shilf only
	BackSpace,		//Backspace key
	SwitchAlphabet,	//Switch to alphabet
	SwitchNumeric	//Switch to numeric keypad
}
