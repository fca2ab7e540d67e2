/*
 * Holds the UI's static state and tells views when to redraw. Data-change events from the host and
 * from staff and menu item images compare the latest modification times with cached copies and
 * stamp a request time on each affected view. UpdateStates, serialized on the class, drains queued
 * toasts and alerts to subscribers, picks the active view and initialization message from client,
 * host, staff and table state, and raises OnViewDataUpdated for each updatable view whose request
 * is newer than its last update.
 */
using POS.Business;
using POS.Net;
using System;
using System.Collections.Generic;
using System.Linq;
using RMS.Data;
using POS.Data;
using RMS.Net;

namespace POS.UI
{
  public static class UIOperator
  {
    /// <summary>
    /// Makes the first UpdateStates call raise OnActiveViewChanged even when the view hasn't
    /// changed.
    /// </summary>
    static bool _FirstRun = true;

    static Queue<string> _Alerts = new Queue<string>();

    struct ToastInfo
    {
      public string Message;
      public float Duration;
    }

    static Queue<ToastInfo> _Toasts = new Queue<ToastInfo>();

    /// <summary>
    /// A view has pending data when its request time is later than its last update time in
    /// _LastViewUpdated.
    /// </summary>
    static Dictionary<UIViews, DateTime> _ViewUpdateRequest = new Dictionary<UIViews, DateTime>();
    static Dictionary<UIViews, DateTime> _LastViewUpdated = new Dictionary<UIViews, DateTime>();
    /// <summary>
    /// While false for a view, its requests build up and are raised once it becomes updatable
    /// again.
    /// </summary>
    static Dictionary<UIViews, bool> _IsViewUpdatable = new Dictionary<UIViews, bool>();

    /// <summary>
    /// Snapshots taken at type initialization, so only later changes request view updates.
    /// </summary>
    static DateTime _LastTableDataModifiedUtc = SynchronizedEntity<TableData>.LastDataModifiedUtc;
    static DateTime _LastTableLockModifiedUtc = Table.LastLockModifiedUtc;

    static DateTime _LastOrderedItemDataModifiedUtc = SynchronizedEntity<OrderedItemData>.LastDataModifiedUtc;
    static DateTime _LastOrderDataModifiedUtc = SynchronizedEntity<OrderData>.LastDataModifiedUtc;

    static DateTime _LastStaffDataModifiedUtc = SynchronizedEntity<StaffData>.LastDataModifiedUtc;
    static DateTime _LastStaffImageModifiedUtc = Staff.LastestImageUpdate;

    static DateTime _LastTableGroupDataModifiedUtc = SynchronizedEntity<TableGroupData>.LastDataModifiedUtc;

    static DateTime _LastMenuItemDataModifiedUtc = SynchronizedEntity<MenuItemData>.LastDataModifiedUtc;
    static DateTime _LastMenuItemImageModifiedUtc = MenuItem.LastestImageUpdate;

    static DateTime _LastMenuGroupDataModifiedUtc = SynchronizedEntity<MenuGroupData>.LastDataModifiedUtc;

    public static UIViews ActiveView { get; private set; } = UIViews.InitializationView;
    public static UIInitializationMessages InitializationMessage { get; private set; } = UIInitializationMessages.StartingUp;

    public static bool IsShopLoginUIAccessible { get; private set; } = false;

    static UIOperator()
    {
      // Last updated is set one second before the request, so every view starts with pending data.
      var now = DateTime.UtcNow;
      foreach (var value in Enum.GetValues(typeof(UIViews)))
      {
        _ViewUpdateRequest[(UIViews)value] = now;
        _LastViewUpdated[(UIViews)value] = now.AddSeconds(-1);
        _IsViewUpdatable[(UIViews)value] = true;
      }

      // All three events share one handler, which rechecks every timestamp whichever event fired.
      POS.Net.Host.DataUpdated += Host_DataUpdated;
      Staff.ImageUpdated += Host_DataUpdated;
      MenuItem.ImageUpdated += Host_DataUpdated;
    }

    /// <summary>
    /// Maps each changed source to the views that show it: tables, table groups and menu groups
    /// refresh the table and bartender views; table locks only the table view; orders and ordered
    /// items the bartender, table and menu views; staff data and images the staff login view; menu
    /// items and their images the menu view.
    /// </summary>
    static void Host_DataUpdated()
    {
      var dataModified = SynchronizedEntity<TableData>.LastDataModifiedUtc;
      if (dataModified != _LastTableDataModifiedUtc)
      {
        _LastTableDataModifiedUtc = dataModified;
        _ViewUpdateRequest[UIViews.TableView] = DateTime.UtcNow;
        _ViewUpdateRequest[UIViews.BartenderView] = DateTime.UtcNow;
      }

      dataModified = SynchronizedEntity<TableGroupData>.LastDataModifiedUtc;
      if (dataModified != _LastTableGroupDataModifiedUtc)
      {
        _LastTableGroupDataModifiedUtc = dataModified;
        _ViewUpdateRequest[UIViews.TableView] = DateTime.UtcNow;
        _ViewUpdateRequest[UIViews.BartenderView] = DateTime.UtcNow;
      }

      dataModified = SynchronizedEntity<MenuGroupData>.LastDataModifiedUtc;
      if (dataModified != _LastMenuGroupDataModifiedUtc)
      {
        _LastMenuGroupDataModifiedUtc = dataModified;
        _ViewUpdateRequest[UIViews.TableView] = DateTime.UtcNow;
        _ViewUpdateRequest[UIViews.BartenderView] = DateTime.UtcNow;
      }

      dataModified = Table.LastLockModifiedUtc;
      if (dataModified != _LastTableLockModifiedUtc)
      {
        _LastTableLockModifiedUtc = dataModified;
        _ViewUpdateRequest[UIViews.TableView] = DateTime.UtcNow;
      }

      dataModified = SynchronizedEntity<OrderedItemData>.LastDataModifiedUtc;
      if (dataModified != _LastOrderedItemDataModifiedUtc)
      {
        _LastOrderedItemDataModifiedUtc = dataModified;
        _ViewUpdateRequest[UIViews.BartenderView] = DateTime.UtcNow;
        _ViewUpdateRequest[UIViews.TableView] = DateTime.UtcNow;
        _ViewUpdateRequest[UIViews.MenuView] = DateTime.UtcNow;
      }

      dataModified = SynchronizedEntity<OrderData>.LastDataModifiedUtc;
      if (dataModified != _LastOrderDataModifiedUtc)
      {
        _LastOrderDataModifiedUtc = dataModified;
        _ViewUpdateRequest[UIViews.BartenderView] = DateTime.UtcNow;
        _ViewUpdateRequest[UIViews.TableView] = DateTime.UtcNow;
        _ViewUpdateRequest[UIViews.MenuView] = DateTime.UtcNow;
      }

      dataModified = SynchronizedEntity<StaffData>.LastDataModifiedUtc;
      if (dataModified != _LastStaffDataModifiedUtc)
      {
        _LastStaffDataModifiedUtc = dataModified;
        _ViewUpdateRequest[UIViews.StaffLoginView] = DateTime.UtcNow;
      }

      dataModified = Staff.LastestImageUpdate;
      if (dataModified != _LastStaffImageModifiedUtc)
      {
        _LastStaffImageModifiedUtc = dataModified;
        _ViewUpdateRequest[UIViews.StaffLoginView] = DateTime.UtcNow;
      }

      dataModified = SynchronizedEntity<MenuItemData>.LastDataModifiedUtc;
      if (dataModified != _LastMenuItemDataModifiedUtc)
      {
        _LastMenuItemDataModifiedUtc = dataModified;
        _ViewUpdateRequest[UIViews.MenuView] = DateTime.UtcNow;
      }

      dataModified = MenuItem.LastestImageUpdate;
      if (dataModified != _LastMenuItemImageModifiedUtc)
      {
        _LastMenuItemImageModifiedUtc = dataModified;
        _ViewUpdateRequest[UIViews.MenuView] = DateTime.UtcNow;
      }
    }

    public static bool IsViewDataUpdated(UIViews view)
    {
      // Ignores the 300 ms throttle and the updatable flag, unlike UpdateStates.
      return _ViewUpdateRequest[view] > _LastViewUpdated[view];
    }

    public static event Action<string> OnAlert;

    public static event Action<string, float> OnToast;

    public static event Action OnActiveViewChanged;

    public static event Action<UIViews> OnViewDataUpdated;

    /// <summary>
    /// Synchronized on a static method locks on the type, so concurrent calls run one at a time.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
    public static void UpdateStates()
    {
      ToastInfo[] toasts;
      lock(_Toasts)
      {
        // The queue is copied and cleared under its lock and handlers run on the copy, so a
        // handler calling Toast adds to the next batch instead of changing the one being read.
        toasts = _Toasts.ToArray();
        _Toasts.Clear();
      }
      foreach(var toast in toasts)
        OnToast?.Invoke(toast.Message, toast.Duration);

      string[] alerts;
      lock(_Alerts)
      {
        alerts = _Alerts.ToArray();
        _Alerts.Clear();
      }
      foreach(var alert in alerts)
        OnAlert?.Invoke(alert);


      var oldActiveView = ActiveView;

      // Example: with the client started and ready, staff whose permissions are exactly Bartender
      // get the bartender view, other staff get the table view until a table is current and then
      // the menu view.
      if(!Client.Started || !Client.Ready)
        ActiveView = UIViews.InitializationView;
      else
      {
        var staff = Staff.Current;
        if(staff == null)
          ActiveView = UIViews.StaffLoginView;
        else
          ActiveView = staff.Permissions == StaffPermissions.Bartender
            ? UIViews.BartenderView
            : Table.Current == null
            ? UIViews.TableView
            : UIViews.MenuView;
      }

      if(oldActiveView != ActiveView || _FirstRun)
      {
        OnActiveViewChanged?.Invoke();

        _FirstRun = false;
      }


      var oldInitializationMessage = InitializationMessage;
      // Branches that assign nothing, such as a ready host with a started client, keep the
      // previous message.
      if(ActiveView == UIViews.InitializationView)
      {
        if(Host.Started)
        {
          if(!Host.Ready)
            InitializationMessage = UIInitializationMessages.SynchronizingDataWithServer;
          else
          {
            if(!Client.Started)
              InitializationMessage = UIInitializationMessages.HostIsRunning;
          }
        }
        else
        {
          if(Client.Started)
          {
            if(!Client.Ready)
              InitializationMessage = UIInitializationMessages.SynchronizingDataWithHost;
          }
          else
          {
            InitializationMessage = RMSCommunicator.IsLoggingIn ? UIInitializationMessages.AcquiringCredentialFromServer : UIInitializationMessages.SearchingForHost;
          }
        }
      }
      else
        InitializationMessage = UIInitializationMessages.None;

      // A changed message or login access stamps the initialization view so it redraws.
      if(oldInitializationMessage != InitializationMessage)
        _ViewUpdateRequest[UIViews.InitializationView] = DateTime.UtcNow;


      var oldIsShopLoginUIAccessible = IsShopLoginUIAccessible;
      // The shop login is only offered while searching for a host on the initialization view.
      IsShopLoginUIAccessible = ActiveView == UIViews.InitializationView && InitializationMessage == UIInitializationMessages.SearchingForHost;
      if(oldIsShopLoginUIAccessible != IsShopLoginUIAccessible)
        _ViewUpdateRequest[UIViews.InitializationView] = DateTime.UtcNow;

      foreach(var viewValue in Enum.GetValues(typeof(UIViews)))
      {
        var view = (UIViews)viewValue;
        var time = _ViewUpdateRequest[view];
        // Example: a request at 10.000 s with the last update at 9.800 s is held at 10.050 s (250
        // ms) and raised at 10.110 s; the last update then becomes 10.000 s, the request time, not
        // the current time.
        if(time > _LastViewUpdated[view] && _IsViewUpdatable[view] && (DateTime.UtcNow - _LastViewUpdated[view]).TotalMilliseconds > 300)
        {
          OnViewDataUpdated?.Invoke(view);
          // Storing the request time rather than now keeps a request stamped during the handler
          // pending for the next call.
          _LastViewUpdated[view] = time;
        }
      }
    }

    public static void SetUpdatable(UIViews view, bool value)
    {
      _IsViewUpdatable[view] = value;
    }

    public static bool IsUpdatable(UIViews view)
    {
      return _IsViewUpdatable[view];
    }

    public static void Alert(params string[] messages)
    {
      // Null or empty messages are skipped; the rest are queued in order for the next
      // UpdateStates.
      lock(_Alerts)
        foreach(var message in messages)
          if(!string.IsNullOrEmpty(message))
            _Alerts.Enqueue(message);
    }

    public static void Toast(string message, float duration)
    {
      // Empty messages and non-positive durations are dropped.
      if(string.IsNullOrEmpty(message) || duration <= 0)
        return;

      lock(_Toasts)
      {
        _Toasts.Enqueue(new ToastInfo { Message = message, Duration = duration });
      }
    }
  }
}
