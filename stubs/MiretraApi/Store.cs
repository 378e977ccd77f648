// Stand-in for the Miretra backend: the data it keeps in memory. Seeded from data.json (areas, vendors with
// products, keywords, accounts of customers and drivers, remote config, payment methods, promo codes, special
// offers, orders, known places); while it runs it also keeps new accounts, sessions, uploaded images, the positions
// users report (PositionChanged tells of each), support requests, the SMS codes it sends and the access tokens of the
// order status hub.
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
        private readonly List<SentCode> _codes = new List<SentCode>();
        private readonly Dictionary<string, string> _hubTokens = new Dictionary<string, string>();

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

        /// <summary>
        /// Raised with the account id, latitude and longitude each time a user reports a position.
        /// </summary>
        public event Action<string, double, double> PositionChanged;

        public List<JObject> SupportRequests { get; } = new List<JObject>();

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

        public JObject AddAccount(JObject account)
        {
            lock (_lock)
            {
                Accounts.Add(account);
            }

            return account;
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

            PositionChanged?.Invoke(accountId, lat, lng);
        }

        public JObject Position(string accountId)
        {
            lock (_lock)
            {
                return _positions.TryGetValue(accountId, out var position) ? (JObject)position.DeepClone() : null;
            }
        }

        public void AddSupportRequest(JObject request)
        {
            lock (_lock)
            {
                SupportRequests.Add(request);
            }
        }

        /// <summary>
        /// Sends a new code of the given digits to the phone by SMS: the stand-in's SMS gateway is its log (standard
        /// output); the code is also kept for LastCode and the back office.
        /// </summary>
        public string SendCode(string phone, string purpose, int digits)
        {
            var code = System.Security.Cryptography.RandomNumberGenerator.GetInt32((int)Math.Pow(10, digits - 1), (int)Math.Pow(10, digits)).ToString();
            lock (_lock)
            {
                _codes.Add(new SentCode(phone, purpose, code, DateTimeOffset.UtcNow));
            }

            Console.WriteLine("SMS to " + phone + ": your Miretra " + purpose + " is " + code);
            return code;
        }

        /// <summary>
        /// The last code sent to the phone (for the purpose, when given), or null.
        /// </summary>
        public SentCode LastCode(string phone, string purpose = null)
        {
            lock (_lock)
            {
                return _codes.LastOrDefault(c => c.Phone == phone && (purpose == null || c.Purpose == purpose));
            }
        }

        public string IssueHubToken(string hubName)
        {
            var token = Guid.NewGuid().ToString("N");
            lock (_lock)
            {
                _hubTokens[token] = hubName;
            }

            return token;
        }

        public string HubOf(string token)
        {
            lock (_lock)
            {
                return token != null && _hubTokens.TryGetValue(token, out var hubName) ? hubName : null;
            }
        }
    }

    public class SentCode
    {
        public SentCode(string phone, string purpose, string code, DateTimeOffset at)
        {
            Phone = phone;
            Purpose = purpose;
            Code = code;
            At = at;
        }

        public string Phone { get; }

        public string Purpose { get; }

        public string Code { get; }

        public DateTimeOffset At { get; }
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
