// Stand-in: the shop that the central server replacement serves, read from its data file, and the
// sessions of the terminals logged into it.
using System;
using System.Collections.Generic;
using System.Xml.Linq;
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

        readonly Dictionary<string, DateTime> _Sessions = new Dictionary<string, DateTime>();

        public static void Load(string path)
        {
            XElement root = XDocument.Load(path).Root;
            XElement account = root.Element("account");
            Current = new Shop
            {
                ID = (ulong)root.Attribute("id"),
                Name = (string)root.Attribute("name"),
                Username = (string)account.Attribute("username"),
                PasswordHash = ((string)account.Attribute("password")).ToMD5(),
            };
        }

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
