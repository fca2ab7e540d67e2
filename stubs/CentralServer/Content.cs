// Stand-in: the central server's services for texts, images, reports, printing, online orders and
// application updates, answered from the data file, the files beside it and what terminals submit.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using CentralServer;
using POS.Data;
using RMS.Data;
using RMS.Net;
using Shark.Components;
using Shark.Net;

[assembly: SharkService("Coffee.GetLanguage", typeof(LanguageHandler))]
[assembly: SharkService("POS.Shop:BillHeader", typeof(BillHeaderHandler))]
[assembly: SharkService("RMS.Staff.Image:Get", typeof(StaffImageHandler))]
[assembly: SharkService("RMS.MenuItem.Image:Get", typeof(MenuItemImageHandler))]
[assembly: SharkService("Coffee.GetStaffGrossAmount", typeof(StaffGrossAmountHandler))]
[assembly: SharkService("Coffee.RequestPrintingData", typeof(PrintingDataHandler))]
[assembly: SharkService("Coffee.GetOnlineOrders", typeof(OnlineOrdersHandler))]
[assembly: SharkService("Coffee.AcceptOnlineOrder", typeof(AcceptOnlineOrderHandler))]
[assembly: SharkService("RMS.App.Newest_5_0_1000", typeof(NewestAppHandler))]
[assembly: SharkService("RMS.App.Download_5_0_1000", typeof(DownloadAppHandler))]

namespace CentralServer
{
    class LanguageHandler : SessionHandler<string, Dictionary<string, string>>
    {
        protected override Dictionary<string, string> Process(RMSRequestInfo<string, Session> request) => Shop.Current.Texts;
    }

    static class Images
    {
        /// <summary>
        /// The JPEG file of that name beside the data file, or a blank placeholder where there is none.
        /// </summary>
        public static byte[] Get(string name)
        {
            string path = Path.Combine(Shop.Folder, name);
            if (File.Exists(path))
                return File.ReadAllBytes(path);

            using (var blank = new Bitmap(8, 8))
            using (var stream = new MemoryStream())
            {
                blank.Save(stream, ImageFormat.Jpeg);
                return stream.ToArray();
            }
        }
    }

    class BillHeaderHandler : SessionHandler<string, byte[]>
    {
        protected override byte[] Process(RMSRequestInfo<string, Session> request) => Images.Get("bill-header.jpg");
    }

    class StaffImageHandler : SessionHandler<ulong, byte[]>
    {
        protected override byte[] Process(RMSRequestInfo<ulong, Session> request) => Images.Get(Path.Combine("images", "staff-" + request.Data + ".jpg"));
    }

    class MenuItemImageHandler : SessionHandler<ulong, byte[]>
    {
        protected override byte[] Process(RMSRequestInfo<ulong, Session> request) => Images.Get(Path.Combine("images", "menuitem-" + request.Data + ".jpg"));
    }

    /// <summary>
    /// The staff member's sales in the time range: the checkout prices of the paid orders that the
    /// terminals submitted with that staff member last on them.
    /// </summary>
    class StaffGrossAmountHandler : SessionHandler<StaffGrossAmountRequestData, Price>
    {
        protected override Price Process(RMSRequestInfo<StaffGrossAmountRequestData, Session> request)
        {
            var shop = Shop.Current;
            lock (shop)
                return shop.Orders.Values
                    .Where(o => o.LastStaffID == request.Data.StaffID && (o.State & OrderStates.Paid) != 0 && o.LastUpdate >= request.Data.FromTime && o.LastUpdate <= request.Data.ToTime)
                    .Aggregate(Price.Create(0), (sum, o) => sum + o.CheckoutPrice);
        }
    }

    /// <summary>
    /// The queued print pages after the last one printed.
    /// </summary>
    class PrintingDataHandler : SessionHandler<ulong, PrintPageData[]>
    {
        protected override PrintPageData[] Process(RMSRequestInfo<ulong, Session> request) => Shop.Current.PrintPages.Where(p => p.ID > request.Data).ToArray();
    }

    /// <summary>
    /// The queued online orders that no terminal has accepted yet.
    /// </summary>
    class OnlineOrdersHandler : SessionHandler<int[], OnlineOrdersData>
    {
        protected override OnlineOrdersData Process(RMSRequestInfo<int[], Session> request)
        {
            var shop = Shop.Current;
            lock (shop)
                return new OnlineOrdersData(shop.OnlineOrders.Where(o => !shop.AcceptedOnlineOrders.Contains(o.ID)).ToArray(), shop.Configuration.CancelablePeriod);
        }
    }

    /// <summary>
    /// Each online order can be accepted once.
    /// </summary>
    class AcceptOnlineOrderHandler : SessionHandler<ulong, bool>
    {
        protected override bool Process(RMSRequestInfo<ulong, Session> request)
        {
            var shop = Shop.Current;
            lock (shop)
                return shop.OnlineOrders.Any(o => o.ID == request.Data) && shop.AcceptedOnlineOrders.Add(request.Data);
        }
    }

    static class Updates
    {
        /// <summary>
        /// The builds in the updates folder for the system: files named after their version.
        /// </summary>
        public static FileInfo[] For(OS os)
        {
            var folder = new DirectoryInfo(Path.Combine(Shop.Folder, "updates"));
            string extension = new AppInfoResponseData(0, "0", os).FileName.Substring(1);
            return folder.Exists ? folder.GetFiles("*" + extension).Where(f => Version.TryParse(Path.GetFileNameWithoutExtension(f.Name), out _)).ToArray() : new FileInfo[0];
        }
    }

    /// <summary>
    /// The newest build in the updates folder, or none.
    /// </summary>
    class NewestAppHandler : NetworkServiceHandler<AppInfoRequestData, AppInfoResponseData>
    {
        protected override AppInfoResponseData Process(NetworkServiceRequestInfo<AppInfoRequestData> request)
        {
            var newest = Updates.For(request.Data.OS).OrderBy(f => Version.Parse(Path.GetFileNameWithoutExtension(f.Name))).LastOrDefault();
            return newest == null ? null : new AppInfoResponseData(newest.Length, Path.GetFileNameWithoutExtension(newest.Name), request.Data.OS);
        }
    }

    /// <summary>
    /// The bytes of a build from the offset on, at most the limit.
    /// </summary>
    class DownloadAppHandler : NetworkServiceHandler<AppBinaryRequestData, byte[]>
    {
        protected override byte[] Process(NetworkServiceRequestInfo<AppBinaryRequestData> request)
        {
            var file = Updates.For(request.Data.OS).FirstOrDefault(f => Path.GetFileNameWithoutExtension(f.Name) == request.Data.Version);
            if (file == null)
                return new byte[0];

            using (var stream = file.OpenRead())
            {
                stream.Seek(request.Data.Offset, SeekOrigin.Begin);
                var buffer = new byte[Math.Max(0, Math.Min(request.Data.Limit, stream.Length - request.Data.Offset))];
                int read = 0;
                while (read < buffer.Length)
                    read += stream.Read(buffer, read, buffer.Length - read);
                return buffer;
            }
        }
    }
}
