/*
 * Watches for new and cancelled ordered items in the background and leaves a notice file for when
 * the app is not on screen. On Android only, Start launches a thread that wakes once a second
 * while the bar view is the UI state. When the item or order data has changed since the last scan,
 * it counts items from the previous scan that are now cancelled and items created after the newest
 * one seen before. A non-zero count moves the state from NoNotic to PrepareNotic. After five
 * seconds it moves to DoNotic, which writes the counts to poswatcher.txt and returns to NoNotic.
 * The Unity focus and pause callbacks run on the main thread and set the flags this thread reads;
 * showing or resuming the app deletes the file.
 */
using UnityEngine;
using POS.Business;
using RMS.Data;
using POS;
using System.Threading;
using System;
using System.IO;
using System.Collections.Generic;


public class BarChecker : MonoBehaviour
{
    public CheckState stt;
    System.Threading.Thread thrd;
    public GO_Bar bar;

    int CancelledCount = 0;
    int NewCount = 0;
    /// <summary>
    /// Items created after this time count as new. It starts at the default DateTime, so the first
    /// scan counts every item of the processible orders.
    /// </summary>
    DateTime lastNewestCreationTime = new DateTime();
    /// <summary>
    /// Newest data modification time already scanned; a scan runs only when the data is newer than
    /// this.
    /// </summary>
    public DateTime lastFindingNewItems = new DateTime();
    /// <summary>
    /// Items from the last scan, checked again on the next scan for cancellation.
    /// </summary>
    List<OrderedItem> LItems = new List<OrderedItem>();
    /// <summary>
    /// Time PrepareNotic was entered; the notice waits five seconds from here.
    /// </summary>
    DateTime timeAAwatin = new DateTime();

    /// <summary>
    /// 0 means no callback yet, 1 means true and -1 means false.
    /// </summary>
    int iAppFocus = 0;
    int iAppPaused = 0;
    string pathWatcher = string.Empty;


    public enum CheckState { Quit, NoNotic, PrepareNotic, DoNotic }


    void Start()
    {
        if (Application.platform != RuntimePlatform.Android)
            return;

        pathWatcher = Path.Combine(Operator.WorkPath, "poswatcher.txt");

        // A file left from an earlier run is removed before watching starts.
        if (HasCache)
        {
            File.Delete(pathWatcher);
        }

        stt = CheckState.NoNotic;

        if (thrd == null)
        {
            thrd = new Thread(CheckBar);
        }

        if (! thrd.IsAlive)
            thrd.Start();
    }


    void OnApplicationQuit()
    {
        stt = CheckState.Quit;
    }


    void CheckBar()
    {
        while (true)
        {
            // The one-second sleep sets how finely the five-second delay is measured.
            Thread.Sleep(1000);

            if (stt == CheckState.Quit)
            {
                thrd.Abort();
                return; //stop this endless thread.
            }


            // In other views the loop idles and keeps its state.
            if (MGUI.UIState != GUIState.ViewBar)
                continue;
			
			
			
			//------------------------------------------------------------
            if (AppShowing &&
                stt != CheckState.NoNotic)
            {
                // While the app is visible, any pending notice is dropped: the counts reset, the
                // state returns to NoNotic and the file is deleted.
                NewCount = 
                    CancelledCount = 0;

                stt = CheckState.NoNotic;

                if (HasCache)
                {
                    File.Delete(pathWatcher);
                }
            }


            
            //----------------------------------------------------   
            if (stt == CheckState.PrepareNotic)
            {
                // Example: a change found at 12:00:00 waits until an iteration at 12:00:05 or
                // later sets DoNotic. DoNotic itself runs on the iteration after that.
                if ((DateTime.Now - timeAAwatin).TotalSeconds < 5)
                    continue;

                stt = CheckState.DoNotic;
            }
            else if (stt == CheckState.DoNotic)
            {
                DoNotic();
            }
            else if (stt == CheckState.NoNotic)//------------------------------------------------------------   
            {
                DateTime dLatestItem = SynchronizedEntity<OrderedItemData>.LastDataModifiedUtc;
                DateTime dLatestOrder = SynchronizedEntity<OrderData>.LastDataModifiedUtc;
                DateTime current = (dLatestItem > dLatestOrder) ? dLatestItem : dLatestOrder;

                if (current <= lastFindingNewItems)
                    continue;

                lastFindingNewItems = current;
                
                CancelledCount = 0;

                // first: count how many is cancelled upon previous update
                for (int i = 0; i < LItems.Count; i++)
                {
                    // Compares the previous scan's items against their current session data.
                    if (OrderedItem.GetSessionData(LItems[i].ID).FinalizedState.HasFlag(OrderedItemStates.Cancelled))
                    {
                        CancelledCount++;
                    }
                }

                NewCount = 0;

                //检查新增的、未做过的菜
                Order[] orders = new Order[] { };
                Order.Populate(out orders);

                LItems = new List<OrderedItem>();

                DateTime newestCreationTime = new DateTime();

                for (int i = 0; i < orders.Length; i ++)
                {
                    if(! orders[i].IsProcessible)
                        continue;
                    
                    for (int z = 0; z < orders[i].Items.Length; z ++)
                    {
                        DateTime date = orders[i].Items[z].CreationTime;

                        // Example: the last newest item is 10:00; items created at 10:02 and 10:05
                        // give NewCount 2, and 10:05 becomes the new mark.
                        if ( date > lastNewestCreationTime)
                        {
                            NewCount++;
                        }

                        if (date > newestCreationTime)
                            newestCreationTime = date;
                    }

                    LItems.AddRange(orders[i].Items);
                }

                // If no items are found, this resets to the default DateTime.
                lastNewestCreationTime = newestCreationTime; 

                //-----------------------------------------------
                if (NewCount > 0 || CancelledCount > 0)
                {

                    stt = CheckState.PrepareNotic;
					  
                    timeAAwatin = DateTime.Now;
                }

                Debug.Log("rightnow: +" + NewCount + "  -" + CancelledCount + "  appshowing:" + AppShowing + "_" + iAppFocus + "_" + iAppPaused + "  stt:" + stt);
            }
        }
    }

    bool HasCache
    {
        get
        {
            return File.Exists(pathWatcher);
        }
    }
    
    /// <summary>
    /// Writes "new_cancelled", for example "3_1", replacing any earlier content, and only while the
    /// app is not showing. Either way the state returns to NoNotic.
    /// </summary>
    void DoNotic()
    {
        if (!AppShowing)
		{
			//-----------------------------------------

            string append = NewCount + "_" + CancelledCount;

            File.WriteAllText(pathWatcher, append);

            Debug.Log("WRITE " + append);
		}

        stt = CheckState.NoNotic;
    }


	//=================================================================	
    void OnApplicationFocus(bool focus)
    {
        iAppFocus = (focus) ? 1 : -1;
    }
  
    void OnApplicationPause(bool pause)
    {
        iAppPaused = (pause) ? 1 : -1;

        if (pause)
            return;

        
        // Resuming clears the notice file.
        if (HasCache)
		{
            File.Delete(pathWatcher);
		}
    }
	

	//-----------
	bool AppShowing
	{
		get
		{
			// Focus 1 with pause -1 or 0 counts as showing; focus 1 with pause 1 does not.
			return iAppFocus == 1 && !(iAppPaused == 1);
		}
	}
}
