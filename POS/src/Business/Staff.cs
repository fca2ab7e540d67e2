using POS.Data;
using RMS.Common;
using RMS.Data;
using RMS.Net;
using RMS.Security;
using RMS.Runtime;
using Shark;
using Shark.Net;
using Shark.Runtime;
using System;
using System.Drawing;
using System.IO;

namespace POS.Business
{
	/// <summary>
	/// Representing a member of staff
	/// </summary>
	public class Staff : BusinessEntity<Staff, StaffData>, ICredential
	{
		/// <summary>
		/// Occurs when staff image data updated and revalidated.
		/// </summary>
		public static event Action ImageUpdated;

		#region Internals

		/// <summary>
		/// Set only by a successful Login and cleared by Logout or a blocked login; Current reads
		/// it.
		/// </summary>
		internal static Staff _Current = null;

		static Staff()
		{
			// Runs once per process, so every StaffData cache change reaches _EntryModified.
			CacheEntry<ulong, StaffData>.EntryModified += _EntryModified;
		}

		static void _EntryModified(CacheEntry<ulong, StaffData> entry, CacheEntryActions committed)
		{
			// Only updates reload the image; inserts and deletes leave it as it is. ImageUpdated
			// fires only when the load reports success.
			if (committed == CacheEntryActions.Update)
				Shark.Services.ProcessASync<StaffData, bool>("POS.Staff.Image.Load_5_0_1000", entry.Data, false, (result, o) =>
				{
					if (result) ImageUpdated?.Invoke();
				});
		}

		#endregion

		/// <summary>
		/// Gets searchable form of the object.
		/// </summary>
		public override string SearchableForm
		{
			get
			{
				return Name;
			}
		}

		/// <summary>
		/// Gets the name of the staff.
		/// </summary>
		public string Name
		{
			get
			{
				// Never null: with no data the name is "#" followed by the ID, e.g. "#42" for ID
				// 42.
				return Data?.Name ?? ("#" + ID);
			}
		}

		/// <summary>
		/// Gets the permissions of the staff.
		/// </summary>
		public StaffPermissions Permissions
		{
			get
			{
				// No data means no permissions, so IsAll and IsAny deny every non-empty check.
				return Data?.Permissions ?? StaffPermissions.None;
			}
		}

		/// <summary>
		/// Gets the working areas where the staff can be assigned to.
		/// </summary>
		public TableGroup[] WorkingAreas
		{
			get
			{
				// An empty ID list stands in for missing data, so TableGroup.Get is never given
				// null.
				return TableGroup.Get(Data?.WorkingAreas ?? new ulong[0]);
			}
		}

		/// <summary>
		/// Attempts to log in using specified password.
		/// </summary>
		/// <param name="password">The password used to login.</param>
		/// <returns></returns>
		public LoginResult Login(string password)
        {
            // The password is checked locally first; on a mismatch no request is sent.
            if (password == Data.Password)
            {
                // NotAvailable is passed as the fallback result of the registration request.
                var r = Net.Client.RequestCasual<LoginResult>("POS.Staff.Register_5_0_1000", new StaffRegistrationData(RMSCommunicator.EmergencyModeActivationToken, this), LoginResult.NotAvailable);

                // Only Succeeded makes this staff current. Other results leave _Current unchanged,
                // except a blocked login, which clears whichever staff was current.
                if (r == LoginResult.Succeeded)
                    _Current = this;
				if (r == LoginResult.RejectedLoginBlocked)
					_Current = null;

                return r;
			}
            else return LoginResult.RejectedAccessDenied;
		}

		/// <summary>
		/// Attempts asynchronously to log in using specified password.
		/// </summary>
		/// <param name="password">The password used to login.</param>
		/// <param name="handler">The operation callback.</param>
		/// <param name="state">The user defined argument carried to operation callback.</param>
		public void LoginASync(string password, AsyncOperationCallback<LoginResult> handler = null, object state = null)
        {
			// Login runs on a background task and the handler is called there; a null handler just
			// discards the result.
			Parallel.Start(() => 
			{
				var r = Login(password);
				handler?.Invoke(r, state);
			});
		}

		/// <summary>
		/// Retrives <see cref="StaffData"/> from the specified staff.
		/// </summary>
		/// <param name="data">The staff.</param>
		public static implicit operator StaffData(Staff data)
		{
			return data.Data?.Clone();
		}

		/// <summary>
		/// Determines whether the staff has all of the specified permissions or not.
		/// </summary>
		/// <param name="types">Specifies permission to check.</param>
		/// <returns>Returns true of the staff has all specified permissions; otherwise returns false.</returns>
		public bool IsAll(StaffPermissions types)
		{
			// An empty set always passes, since (x & None) == None. With Permissions = A|B,
			// IsAll(A|C) is false.
			return (Permissions & types) == types;
		}

		/// <summary>
		/// Determines whether the staff has any of the specified permissions or not.
		/// </summary>
		/// <param name="types">Specifies permissions to check.</param>
		/// <returns>Returns true of the staff has any of the specified permissions; otherwise returns false.</returns>
		public bool IsAny(StaffPermissions types)
		{
			// IsAny(None) is always false, since nothing overlaps an empty set.
			return (Permissions & types) > 0;
		}

		/// <summary>
		/// Gets gross amount earned by the staff within the specified period.
		/// </summary>
		/// <param name="from">Specifies date to begin counting from.</param>
		/// <param name="to">Specifies date end counting.</param>
		/// <returns></returns>
		public Price GetGrossAmount(DateTime from, DateTime to)
		{
			return Net.Client.RequestRMS<StaffGrossAmountRequestData, Price>("POS.Staff.GrossAmount_5_0_1000", new StaffGrossAmountRequestData(ID, from, to), Price.Create(0M, Configuration.DefaultCurrency));
		}

		/// <summary>
		/// Attempts asynchronously to get gross amount earned by the staff within the specified period.
		/// </summary>
		/// <param name="from">Specifies date to begin counting from.</param>
		/// <param name="to">Specifies date end counting.</param>
		/// <param name="handler">The operation callback.</param>
		/// <param name="state">The user defined argument carried to operation callback.</param>
		public void GetGrossAmountASync(DateTime from, DateTime to, AsyncOperationCallback<Price> handler = null, object state = null)
		{
			Parallel.Start(() =>
			{
				var r = GetGrossAmount(from, to);
				handler?.Invoke(r, state);
			});
		}

		/// <summary>
		/// Gets gross amount earn by the staff today.
		/// </summary>
		public Price TodayGrossAmount
		{
			get
			{
				// Local time is UTC shifted by the configured hour offset.
				var now = RMSTime.UtcNow.AddHours(Configuration.TimeZoneOffset);
				var today = now.AddHours(-now.Hour).AddMinutes(-now.Minute).AddSeconds(-now.Second).AddMilliseconds(-now.Millisecond);
				// The business day starts at the opening time. Example: with opening at 06:00,
				// local 03:30 on the 10th gives 06:00 on the 9th to 06:00 on the 10th; local 07:00
				// gives 06:00 on the 10th to 06:00 on the 11th.
				if (now < today.AddHours(Configuration.OpenTime.Hour).AddMinutes(Configuration.OpenTime.Minute))
					today = today.AddDays(-1);

				today = today.AddHours(Configuration.OpenTime.Hour).AddMinutes(Configuration.OpenTime.Minute);

				return Net.Client.RequestRMS<StaffGrossAmountRequestData, Price>("POS.Staff.GrossAmount_5_0_1000", new StaffGrossAmountRequestData(ID, today, today.AddDays(1)), Price.Create(0M, Configuration.DefaultCurrency));
			}
		}

		/// <summary>
		/// Attempts asynchronously to get gross amount earn by the staff today.
		/// </summary>
		/// <param name="handler">The operation callback.</param>
		/// <param name="state">The user defined argument carried to operation callback.</param>
		public void GetTodayGrossAmountASync(AsyncOperationCallback<Price> handler = null, object state = null)
		{
			Parallel.Start(() =>
			{
				var r = TodayGrossAmount;
				handler?.Invoke(r, state);
			});
		}

		/// <summary>
		/// Logs out the current staff.
		/// </summary>
		/// <returns></returns>
		public bool Logout()
        {
            // Only the staff held in _Current can log out; any other returns false without a
            // request.
            if (_Current?.ID == ID)
            {
                // Registering null in place of a staff ends the session on the server.
                var r = Net.Client.RequestCasual<LoginResult>("POS.Staff.Register_5_0_1000", new StaffRegistrationData(RMSCommunicator.EmergencyModeActivationToken, null), LoginResult.RejectedNotAvailable);

                if (r == LoginResult.Succeeded)
                {
                    _Current = null;
					// The client's record of held table locks ends with the session.
					Table._ClearTableLocks();

					return true;
                }
            }
			return false;
        }

		/// <summary>
		/// Gets a copy of staff image data.
		/// </summary>
		public byte[] ImageData
		{
			get
			{
				// Null until the image has been loaded into the state cache.
				return RMSStateCache<byte[]>.Retrive("staff:image:" + ID, null);
			}
		}
		
		/// <summary>
		/// Loads staff image data synchronously.
		/// </summary>
		/// <returns></returns>
		public bool LoadImage()
		{
			if (Shark.Services.Process<StaffData, bool>("POS.Staff.Image.Load_5_0_1000", Data, false))
			{
				ImageUpdated?.Invoke();
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Loads staff image data asynchronously.
		/// </summary>
		/// <param name="callback">The callback to receive asynchronous actions.</param>
		/// <param name="state">The user defined argument carried to callback.</param>
		public void LoadImageASync(AsyncOperationCallback<bool> callback = null, object state = null)
		{
			Shark.Services.ProcessASync<StaffData, bool>("POS.Staff.Image.Load_5_0_1000", Data, false, (result, o) =>
			{
				if (result) ImageUpdated?.Invoke();

				callback?.Invoke(result, state);
			});
		}

		/// <summary>
		/// Determines whether image data has been loaded or not.
		/// </summary>
		public bool ImageLoaded
		{
			get
			{
				return RMSStateCache<byte[]>.HasEntry("staff:image:" + ID);
			}
		}

		/// <summary>
		/// Gets timestamp of last update of image data.
		/// </summary>
		public DateTime LastImageUpdate
		{
			get
			{
				// BeginOfTime when this staff's image has never been loaded.
				return RMSStateCache<byte[]>.GetLastModifiedUtc("staff:image:" + ID, GlobalSettings.BeginOfTime);
			}
		}

		/// <summary>
		/// Gets timestamp of last staves image data update time. Image data is stored for all staff members at the same time, and there is only one timestamp for all of them together.
		/// </summary>
		public static DateTime LastestImageUpdate
		{
			get
			{
				return RMSStateCache<DateTime>.Retrive("staff:image", GlobalSettings.BeginOfTime);
			}
		}

		/// <summary>
		/// Gets or sets reference to current staff.
		/// </summary>
		public static Staff Current
		{
			get
			{
				return _Current;
			}
			set
			{
				// Assigning null logs out the current staff. Assigning a staff logs in with its
				// own stored password, so only the server's answer counts. The result is not
				// reported, and Current changes only when that login succeeds or is blocked.
				if (value == null) _Current?.Logout();
				else value.Login(value.Data?.Password);
			}
		}

		/// <summary>
		/// Sets printing group of the current staff.
		/// </summary>
		/// <param name="group"></param>
		/// <returns></returns>
		public static bool ViewPrintingGroup(PrintingGroup group)
		{
			return Net.Client.RequestRMS<Identifier, bool>("POS.Staff.View.Update_5_0_1000", group, false);
		}

		/// <summary>
		/// Sets printing group of the current staff.
		/// </summary>
		/// <param name="group"></param>
		/// <returns></returns>
		public static void ViewPrintingGroupASync(PrintingGroup group, AsyncOperationCallback<bool> handler = null, object state = null)
		{
			Parallel.Start(() => 
			{
				var r = ViewPrintingGroup(group);
				handler?.Invoke(r, state);
			});
		}

		#region Nested classes

		/// <summary>
		/// Operator of staff type.
		/// </summary>
		public class Operator : SynchronizedEntityOperator<StaffData>
		{
			/// <summary>
			/// Determines whether the specified data is valid or not.
			/// </summary>
			/// <param name="data">The data.</param>
			/// <returns></returns>
			public override bool IsValid(StaffData data)
			{
				// A staff member with no permissions is invalid, so synchronization removes its
				// cached entry.
				return data.Permissions != StaffPermissions.None;
			}
		}

		#endregion
	}
}
