/*
 * Static helpers that read staff records and keep the chosen currency index, cached in memory and
 * persisted in PlayerPrefs.
 */
using UnityEngine;
using System;
using POS.Business;
using RMS.Data;

public class VALS
{

	// Variables
	private static DateTime first = new DateTime();

    #region Staff
    static Staff[] cacheStaffs = null;
    /// <summary>
    /// Each call repopulates a fresh array from Staff.Populate.
    /// </summary>
    public static Staff[] AllStaffs()
    {
        Staff[] res = new Staff[0];
        Staff.Populate(out res);
        return res;
    }
    #endregion

	public static bool limit = true;

    #region Currency

    private static int _curCurrencyIndex = -1;
    public static int CurCurrencyIndex
    {
        get
        {
            // A value of -1 means not yet loaded. The saved index is used if present; otherwise
            // the first currency whose name contains VND is chosen, or 0 if none does, and that
            // default is saved. Example: names USD, VND give 1.
            if (_curCurrencyIndex == -1)
            {
                if (PlayerPrefs.HasKey("savedCurrencyIndex"))
                {
                    _curCurrencyIndex = PlayerPrefs.GetInt("savedCurrencyIndex");
                }
                else
                {
                    Currency[] defaultCrc;
                    Currency.Populate(out defaultCrc);

                    for (int i=0; i<defaultCrc.Length; i++)
                    {
                        if (defaultCrc[i].Name.Contains("VND")) {
                            _curCurrencyIndex = i;
                            break;
                        }
                    }

                    if (_curCurrencyIndex == -1)
                        _curCurrencyIndex = 0;

                    PlayerPrefs.SetInt("savedCurrencyIndex", _curCurrencyIndex);
                }
            }

            return _curCurrencyIndex;
        }
        set
        {
            // Writes through to PlayerPrefs immediately.
            _curCurrencyIndex = value;
            PlayerPrefs.SetInt("savedCurrencyIndex", value);
        }
    }
    #endregion

}
