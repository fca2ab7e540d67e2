/*
 * Prints a finished order whose name comes from the client, after checking that name. The ".o"
 * extension is appended and the print request is flagged true. False is returned for a null or
 * unsafe name or when the staff lacks delivery or backup-order access.
 */
namespace POS.Services {
using Data = POS.Data;
using POS;
using POS.Runtime;
using Net = POS.Net;
using Business = POS.Business;
using POS.Data.Synchronization;
using Commom = POS.Common;
using RMS.Data;
using System.IO;
using System.Linq;

public class POSOrderFinishedPrintHandler_5_0_1000 : Net.POSPrivateLanServiceHandler<string, bool> {
  protected override bool Process(Business.Staff staff, int client, string data) {
    if (data == null || !staff.IsAny(StaffPermissions.CanDelivery | StaffPermissions.CanAccessBackupOrders)) return false;
    if (!IsRelativeName(data)) return false;
    Commom.HostHelper.PrintOrder(data + ".o", true);
    return true;
  }

  private static bool IsRelativeName(string name) {
    if (name.Length == 0 || name.IndexOfAny(Path.GetInvalidPathChars()) >= 0 || Path.IsPathRooted(name)) return false;
    // Both separator kinds are split on, and segments are trimmed, so "a/../b" and "a\ .. \b" are
    // refused while "a/b" is accepted.
    return !name.Split(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar).Any(s => s.Trim() == "..");
  }
}
}
