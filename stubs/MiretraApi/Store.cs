// Stand-in for the Miretra backend: the data it keeps in memory. Seeded from data.json (areas, vendors with
// products, accounts of customers and drivers, remote config, promo codes, special offers, orders); while it
// runs it also keeps sessions, uploaded images and the positions users report.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace MiretraApi
{
    public class Store
    {
        private readonly object _lock = new object();
        private readonly Dictionary<string, string> _sessions = new Dictionary<string, string>();
        private readonly Dictionary<string, StoredImage> _images = new Dictionary<string, StoredImage>();
        private readonly Dictionary<string, JObject> _positions = new Dictionary<string, JObject>();

        private Store(JObject seed)
        {
            Seed = seed;
            Accounts = seed["accounts"].Children<JObject>().ToList();
            Orders = new Orders(seed["orders"].Children<JObject>());
        }

        /// <summary>
        /// The seed as loaded: areas, vendors, remoteConfig, promoCodes, specialOffers (served as they are).
        /// </summary>
        public JObject Seed { get; }

        public List<JObject> Accounts { get; }

        public Orders Orders { get; }

        public static Store Load(string path)
        {
            return new Store(JObject.Parse(File.ReadAllText(path)));
        }

        public JObject Account(string id)
        {
            lock (_lock)
            {
                return Accounts.FirstOrDefault(a => (string)a["id"] == id);
            }
        }

        public JObject AccountOf(string role, string phone, string id)
        {
            lock (_lock)
            {
                return Accounts.FirstOrDefault(a => (string)a["role"] == role &&
                    (phone != null ? (string)a["phone"] == phone : (string)a["id"] == id));
            }
        }

        /// <summary>
        /// Changes an account under the store's lock and answers what the account's owner may see of it.
        /// </summary>
        public JObject ChangeAccount(JObject account, Action<JObject> change)
        {
            lock (_lock)
            {
                change(account);
                return PublicView(account);
            }
        }

        public static JObject PublicView(JObject account)
        {
            var user = (JObject)account.DeepClone();
            user.Remove("password");
            user.Remove("role");
            user.Remove("onShift");
            user["userId"] = user["id"];
            return user;
        }

        public string OpenSession(JObject account)
        {
            var session = Guid.NewGuid().ToString("N");
            lock (_lock)
            {
                _sessions[session] = (string)account["id"];
            }

            return session;
        }

        public void CloseSession(string session)
        {
            lock (_lock)
            {
                _sessions.Remove(session);
            }
        }

        public void CloseSessionsOf(string accountId)
        {
            lock (_lock)
            {
                foreach (var session in _sessions.Where(s => s.Value == accountId).Select(s => s.Key).ToList())
                {
                    _sessions.Remove(session);
                }
            }
        }

        public JObject AccountBySession(string session)
        {
            lock (_lock)
            {
                return session != null && _sessions.TryGetValue(session, out var id) ? Account(id) : null;
            }
        }

        public string AddImage(byte[] content, string mimeType)
        {
            var id = Guid.NewGuid().ToString("N");
            lock (_lock)
            {
                _images[id] = new StoredImage(content, mimeType);
            }

            return id;
        }

        public StoredImage Image(string id)
        {
            lock (_lock)
            {
                return _images.TryGetValue(id, out var image) ? image : null;
            }
        }

        public void SetPosition(string accountId, double lat, double lng)
        {
            lock (_lock)
            {
                _positions[accountId] = new JObject { ["lat"] = lat, ["lng"] = lng, ["at"] = DateTimeOffset.UtcNow };
            }
        }

        public JObject Position(string accountId)
        {
            lock (_lock)
            {
                return _positions.TryGetValue(accountId, out var position) ? (JObject)position.DeepClone() : null;
            }
        }
    }

    public class StoredImage
    {
        public StoredImage(byte[] content, string mimeType)
        {
            Content = content;
            MimeType = mimeType;
        }

        public byte[] Content { get; }

        public string MimeType { get; }
    }
}
