// Stand-in: the shop that the central server replacement serves, read from its data file, the
// orders and other records that terminals submit to it, and the sessions of the terminals.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using POS.Data;
using RMS.Data;
using Shark.Utilities;

namespace CentralServer
{
    class Shop
    {
        public static Shop Current { get; private set; }

        public ulong ID { get; private set; }
        public string Name { get; private set; }
        public string Username { get; private set; }

        /// <summary>
        /// Lowercase hex MD5 of the account's password, as terminals send it.
        /// </summary>
        public string PasswordHash { get; private set; }

        public ConfigurationData Configuration { get; private set; }
        public StaffData[] Staffs { get; private set; }
        public TableGroupData[] TableGroups { get; private set; }
        public TableData[] Tables { get; private set; }
        public MenuGroupData[] MenuGroups { get; private set; }
        public MenuItemData[] MenuItems { get; private set; }
        public PrintingGroupData[] PrintingGroups { get; private set; }
        public CurrencyData[] Currencies { get; private set; }
        public FeeData[] Fees { get; private set; }
        public Dictionary<string, string> Texts { get; private set; }
        public OnlineOrderData[] OnlineOrders { get; private set; }
        public PrintPageData[] PrintPages { get; private set; }

        /// <summary>
        /// The folder of the data file, which also holds images/, updates/ and bill-header.jpg.
        /// </summary>
        public static string Folder => Path.GetDirectoryName(Path.GetFullPath(_Path));

        /// <summary>
        /// What terminals submit, kept while the server runs.
        /// </summary>
        public readonly Dictionary<ulong, OrderData> Orders = new Dictionary<ulong, OrderData>();
        public readonly Dictionary<ulong, OrderedItemData> OrderedItems = new Dictionary<ulong, OrderedItemData>();
        public readonly Dictionary<ulong, NoteData> Notes = new Dictionary<ulong, NoteData>();
        public readonly Dictionary<ulong, PrinterData> Printers = new Dictionary<ulong, PrinterData>();
        public readonly HashSet<string> AppliedPackages = new HashSet<string>();
        public readonly HashSet<ulong> AcceptedOnlineOrders = new HashSet<ulong>();

        readonly Dictionary<string, DateTime> _Sessions = new Dictionary<string, DateTime>();

        static string _Path;
        static DateTime _FileTimeUtc;
        static readonly Dictionary<string, (string Element, DateTime Stamp)> _Stamps = new Dictionary<string, (string, DateTime)>();

        public static void Load(string path)
        {
            _Path = path;
            _FileTimeUtc = File.GetLastWriteTimeUtc(path);

            // Every record keeps its time until its element changes in the file, so that the records
            // that change, and only they, reach the terminals again (a change back included).
            DateTime t = DateTime.UtcNow;
            DateTime T(XElement e)
            {
                string key = e.Name + "#" + (string)e.Attribute("id"), element = e.ToString();
                if (!_Stamps.TryGetValue(key, out var stamp) || stamp.Element != element)
                    _Stamps[key] = stamp = (element, t);
                return stamp.Stamp;
            }
            XElement root = XDocument.Load(path).Root;
            XElement account = root.Element("account");
            var shop = new Shop
            {
                ID = (ulong)root.Attribute("id"),
                Name = (string)root.Attribute("name"),
                Username = (string)account.Attribute("username"),
                PasswordHash = ((string)account.Attribute("password")).ToMD5(),
                Staffs = All(root, "staff", e => StaffData.Create((ulong)e.Attribute("id"), (string)e.Attribute("name"), (string)e.Attribute("pin"), Enum<StaffPermissions>(e, "permissions"), IDs(e, "areas"), T(e), T(e))),
                TableGroups = All(root, "tablegroup", e => TableGroupData.Create((ulong)e.Attribute("id"), (string)e.Attribute("name"), (bool?)e.Attribute("online") ?? false, T(e), T(e))),
                Tables = All(root, "table", e => TableData.Create((ulong)e.Attribute("id"), (string)e.Attribute("name"), (ulong)e.Attribute("group"), TableStates.Free, T(e), T(e))),
                MenuGroups = All(root, "menugroup", e => MenuGroupData.Create((ulong)e.Attribute("id"), (string)e.Attribute("name"), T(e), T(e))),
                MenuItems = All(root, "menuitem", e => MenuItemData.Create((ulong)e.Attribute("id"), (string)e.Attribute("sku"), (string)e.Attribute("name"), (ulong)e.Attribute("group"), (ulong)e.Attribute("printinggroup"), (bool?)e.Attribute("scalable") ?? false, Price.Create(Decimal(e, "price")), (uint?)e.Attribute("minutes") ?? 0, T(e), T(e))),
                PrintingGroups = All(root, "printinggroup", e => PrintingGroupData.Create((ulong)e.Attribute("id"), (string)e.Attribute("name"), (string)e.Attribute("description"), T(e), T(e))),
                Currencies = All(root, "currency", e => CurrencyData.Create((ulong)e.Attribute("id"), (string)e.Attribute("name"), Decimal(e, "conversion"), (string)e.Attribute("format"), T(e), T(e))),
                Fees = All(root, "fee", e => FeeData.Create((ulong)e.Attribute("id"), (string)e.Attribute("name"), Enum<FeeTypes>(e, "type"), (uint?)e.Attribute("group") ?? 0, Decimal(e, "percent"), e.Attribute("fixed") == null ? null : Price.Create(Decimal(e, "fixed")), 1, 12, 1, 31, 0, 24, WeekDays.All, T(e), T(e))),
            };
            shop.Texts = root.Elements("text").ToDictionary(e => (string)e.Attribute("key"), e => (string)e.Attribute("value"));
            shop.OnlineOrders = All(root, "onlineorder", e => OnlineOrderData.Create((ulong)e.Attribute("id"), (string)e.Attribute("name"), (string)e.Attribute("phone"), (string)e.Attribute("address"),
                Price.Create(Decimal(e, "fee")), Price.Create(e.Elements("item").Sum(i => Decimal(i, "price"))), (double)e.Attribute("distance"), t.AddMinutes((double)e.Attribute("minutes")),
                e.Elements("item").Select(i => OrderedItemData.Create(0, (ulong)e.Attribute("id"), (ulong)i.Attribute("menuitem"), (string)i.Attribute("name"), 1, Price.Create(Decimal(i, "price")), 0, 0, OrderedItemStates.Ordered, new AppliedFee[0], null, null, "", t, t)).ToArray()));
            shop.PrintPages = All(root, "printpage", e => new PrintPageData((ulong)e.Attribute("id"), new PrintTableData { Columns = new[] { (string)e.Attribute("title") }, Rows = e.Elements("row").Select(r => (PrintTableRowData)new[] { r.Value }).ToArray() }));
            XElement c = root.Element("configuration");
            shop.Configuration = ConfigurationData.Create(shop.ID, (ulong)c.Attribute("currency"), (string)c.Attribute("format"), false, true, (bool?)c.Attribute("bartender") ?? false,
                (uint)c.Attribute("cancelable"), WeekDays.All, t.Date, t.Date.AddHours(23.99), (double)c.Attribute("timezone"), ".", ",", 3, (uint)c.Attribute("paperwidth"),
                shop.Name, (string)c.Attribute("address"), Enum<PrintOptions>(c, "print"), (string)c.Attribute("language"), (string)c.Attribute("footer"), new Colour(255, 255, 255, 255), T(c), T(c));

            foreach (var printer in All(root, "printer", e => PrinterData.Create((ulong)e.Attribute("id"), (string)e.Attribute("name"), IDs(e, "groups"), IDs(e, "areas"), (uint)e.Attribute("width"), (bool?)e.Attribute("default") ?? false, T(e), T(e))))
                shop.Printers[printer.ID] = printer;

            // Orders and sessions outlive a reload of the data file.
            if (Current != null)
            {
                foreach (var pair in Current.Orders) shop.Orders[pair.Key] = pair.Value;
                foreach (var pair in Current.OrderedItems) shop.OrderedItems[pair.Key] = pair.Value;
                foreach (var pair in Current.Notes) shop.Notes[pair.Key] = pair.Value;
                foreach (var pair in Current._Sessions) shop._Sessions[pair.Key] = pair.Value;
                shop.AppliedPackages.UnionWith(Current.AppliedPackages);
                shop.AcceptedOnlineOrders.UnionWith(Current.AcceptedOnlineOrders);
            }
            Current = shop;
        }

        /// <summary>
        /// Reads the data file again when it has changed since it was read.
        /// </summary>
        public static void Refresh()
        {
            lock (typeof(Shop))
                if (File.GetLastWriteTimeUtc(_Path) != _FileTimeUtc)
                    Load(_Path);
        }

        static T[] All<T>(XElement root, string name, Func<XElement, T> create) => root.Elements(name).Select(create).ToArray();

        static decimal Decimal(XElement e, string name) => decimal.Parse((string)e.Attribute(name) ?? "0", CultureInfo.InvariantCulture);

        static T Enum<T>(XElement e, string name) where T : struct => (T)System.Enum.Parse(typeof(T), (string)e.Attribute(name) ?? "0");

        static ulong[] IDs(XElement e, string name) => ((string)e.Attribute(name) ?? "").Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries).Select(ulong.Parse).ToArray();

        /// <summary>
        /// A new session id, which does not depend on the connection that asked for it.
        /// </summary>
        public string OpenSession()
        {
            string session = Guid.NewGuid().ToString("N");
            lock (_Sessions)
                _Sessions[session] = DateTime.UtcNow;
            return session;
        }

        public bool HasSession(string session)
        {
            lock (_Sessions)
                return session != null && _Sessions.ContainsKey(session);
        }

        public bool CloseSession(string session)
        {
            lock (_Sessions)
                return _Sessions.Remove(session);
        }
    }
}
