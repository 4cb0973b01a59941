// Stand-in for PlayFab: the in-memory title (accounts, title data, catalogs, stores, receipts) and its host/test hooks.
using System;
using System.Collections.Generic;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace PlayFab
{
    using PlayFab.ClientModels;

    /// <summary>One player account of the title. Tests may read and change its fields directly.</summary>
    internal sealed class TitleAccount // stand-in only
    {
        public string PlayFabId;
        public string AndroidDeviceId, IOSDeviceId, GoogleId, GameCenterId;
        public string DisplayName;
        public bool Banned;
        public DateTime Created, LastLogin;
        public Dictionary<string, int> Statistics = new Dictionary<string, int>();
        public Dictionary<string, string> UserData = new Dictionary<string, string>();
        public Dictionary<string, int> VirtualCurrency = new Dictionary<string, int> { { "RU", 0 }, { "GM", 0 }, { "RM", 0 }, { "FR", 0 } };
        public List<ItemInstance> Inventory = new List<ItemInstance>();
        public List<string> Friends = new List<string>();
        // State of the cloud functions.
        public string OfferName = "";
        public long OfferTime;
        public int CheckInDays;
        public DateTime LastCheckIn = DateTime.MinValue;
        public Dictionary<string, int> Upgrades = new Dictionary<string, int>();
        public Dictionary<string, string> Plates = new Dictionary<string, string>();
    }

    internal sealed class PlayerEventRecord // stand-in only
    {
        public string PlayFabId, EventName;
        public Dictionary<string, object> Body;
    }

    internal sealed class CloudCallRecord // stand-in only
    {
        public string PlayFabId, FunctionName, ParameterJson;
    }

    /// <summary>An error answer, thrown inside a call's work and handed to the error callback.</summary>
    internal sealed class PlayFabFailure : Exception
    {
        public readonly PlayFabErrorCode Code;
        public PlayFabFailure(PlayFabErrorCode code, string message) : base(message) { Code = code; }
    }

    internal static class PlayFabTitle
    {
        internal static readonly List<TitleAccount> Accounts = new List<TitleAccount>(); // stand-in only
        internal static TitleAccount Session; // the logged-in account of this client, null before a login
        internal static readonly Dictionary<string, string> TitleData = new Dictionary<string, string>(); // stand-in only
        // catalog version -> item id -> currency -> price
        internal static readonly Dictionary<string, Dictionary<string, Dictionary<string, int>>> Catalogs = new Dictionary<string, Dictionary<string, Dictionary<string, int>>>();
        // catalog version + "/" + store id -> item id -> currency -> price
        internal static readonly Dictionary<string, Dictionary<string, Dictionary<string, int>>> Stores = new Dictionary<string, Dictionary<string, Dictionary<string, int>>>();
        internal static string PrimaryCatalogVersion; // stand-in only: catalog of requests without CatalogVersion; the first catalog added unless set
        internal static readonly List<PlayerEventRecord> PlayerEvents = new List<PlayerEventRecord>(); // stand-in only
        internal static readonly List<CloudCallRecord> CloudCalls = new List<CloudCallRecord>(); // stand-in only
        static readonly Dictionary<string, string> receipts = new Dictionary<string, string>(); // receipt json -> signature, until validated
        static int nextAccount, nextItem, nextReceipt;

        internal static readonly JsonSerializerOptions Json = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        internal static PlayFabErrorCode? Outage; // stand-in only: while set, every call answers with this error

        internal static void ResetStandIn()
        {
            Outage = null;
            Accounts.Clear();
            Session = null;
            TitleData.Clear();
            Catalogs.Clear();
            Stores.Clear();
            PrimaryCatalogVersion = null;
            PlayerEvents.Clear();
            CloudCalls.Clear();
            receipts.Clear();
            nextAccount = nextItem = nextReceipt = 0;
            PlayFabSettings.TitleId = null;
            CloudClans.Clear();
        }

        // ---------------- stand-in only: seeding and inspection ----------------

        /// <summary>Creates an account reachable by the given Android device id (may be null) and returns its PlayFabId.</summary>
        internal static string AddAccount(string androidDeviceId, string displayName = null) // stand-in only
        {
            TitleAccount a = NewAccount();
            a.AndroidDeviceId = androidDeviceId;
            a.DisplayName = displayName;
            return a.PlayFabId;
        }

        internal static TitleAccount Find(string playFabId) // stand-in only
        {
            return Accounts.Find(a => a.PlayFabId == playFabId);
        }

        internal static TitleAccount FindByDeviceId(string androidDeviceId) // stand-in only
        {
            return Accounts.Find(a => a.AndroidDeviceId == androidDeviceId);
        }

        /// <summary>Gives the account an item of the catalog (primary when null), priced from the catalog when it is there.</summary>
        internal static ItemInstance GrantItem(string playFabId, string itemId, string catalogVersion = null) // stand-in only
        {
            return Grant(Find(playFabId), itemId, catalogVersion ?? PrimaryCatalogVersion, null, 0);
        }

        internal static void Ban(string playFabId, bool banned = true) // stand-in only
        {
            Find(playFabId).Banned = banned;
        }

        /// <summary>Makes this client's session the given account's, as if it had logged in.</summary>
        internal static void LoginAs(string playFabId) // stand-in only
        {
            Session = Find(playFabId);
            Session.LastLogin = DateTime.UtcNow;
        }

        internal static void AddCatalogItem(string catalogVersion, string itemId, string currency, int price) // stand-in only
        {
            if (PrimaryCatalogVersion == null) PrimaryCatalogVersion = catalogVersion;
            Prices(Catalogs, catalogVersion, itemId)[currency] = price;
        }

        /// <summary>Puts the item in the store with that price (and in the catalog, at that price, when missing there).</summary>
        internal static void AddStoreItem(string catalogVersion, string storeId, string itemId, string currency, int price) // stand-in only
        {
            Dictionary<string, int> catalogPrices;
            if (!Catalogs.TryGetValue(catalogVersion, out var items) || !items.TryGetValue(itemId, out catalogPrices) || !catalogPrices.ContainsKey(currency))
                AddCatalogItem(catalogVersion, itemId, currency, price);
            Prices(Stores, catalogVersion + "/" + storeId, itemId)[currency] = price;
        }

        /// <summary>Called by the billing stand-in for an approved Google Play payment: records and returns the Google purchase
        /// json (orderId, packageName, productId, purchaseTime, purchaseState, purchaseToken) that goes into the receipt's
        /// Payload. Only a recorded json with its signature (SignGooglePlayReceipt) passes ValidateGooglePlayPurchase, once.</summary>
        internal static string IssueGooglePlayReceipt(string productId) // stand-in only
        {
            int n = ++nextReceipt;
            long time = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds;
            string json = "{\"orderId\":\"GPA.0000-0000-" + n.ToString("D4") + "\",\"packageName\":\"com.standin.game\",\"productId\":\""
                + productId + "\",\"purchaseTime\":" + time + ",\"purchaseState\":0,\"purchaseToken\":\"token" + n + "\"}";
            receipts[json] = "signature" + n;
            return json;
        }

        /// <summary>The signature recorded with a json issued by IssueGooglePlayReceipt (null for any other text).</summary>
        internal static string SignGooglePlayReceipt(string receiptJson) // stand-in only
        {
            return receiptJson != null && receipts.TryGetValue(receiptJson, out string signature) ? signature : null;
        }

        // ---------------- used by the client API and the cloud functions ----------------

        internal static TitleAccount NewAccount()
        {
            var a = new TitleAccount();
            a.PlayFabId = (0x5E1A7C0000000000L + ++nextAccount).ToString("X16");
            a.Created = a.LastLogin = DateTime.UtcNow;
            Accounts.Add(a);
            return a;
        }

        // The Social stand-in's server auth code is "authcode-" + the Google id; any other code stands for itself.
        internal static string GoogleIdOf(string authCode)
        {
            return authCode.StartsWith("authcode-") ? authCode.Substring("authcode-".Length) : authCode;
        }

        internal static ItemInstance Grant(TitleAccount a, string itemId, string catalogVersion, string currency, int price)
        {
            if (currency == null && catalogVersion != null && Catalogs.TryGetValue(catalogVersion, out var items)
                && items.TryGetValue(itemId, out var prices))
            {
                foreach (var p in prices) { currency = p.Key; price = p.Value; break; }
            }
            var item = new ItemInstance
            {
                ItemId = itemId,
                ItemInstanceId = (0x1E000000L + ++nextItem).ToString("X16"),
                CatalogVersion = catalogVersion,
                UnitPrice = price,
                UnitCurrency = currency,
                PurchaseDate = DateTime.UtcNow
            };
            a.Inventory.Add(item);
            return item;
        }

        internal static ItemInstance Purchase(TitleAccount a, PurchaseItemRequest r)
        {
            string catalog = r.CatalogVersion ?? PrimaryCatalogVersion;
            if (catalog == null || !Catalogs.TryGetValue(catalog, out var items) || !items.TryGetValue(r.ItemId ?? "", out var prices))
                throw new PlayFabFailure(PlayFabErrorCode.ItemNotFound, "Item " + r.ItemId + " is not in catalog " + catalog);
            if (r.StoreId != null)
            {
                if (!Stores.TryGetValue(catalog + "/" + r.StoreId, out var store))
                    throw new PlayFabFailure(PlayFabErrorCode.StoreNotFound, "Store " + r.StoreId + " not found");
                if (!store.TryGetValue(r.ItemId, out prices))
                    throw new PlayFabFailure(PlayFabErrorCode.ItemNotFound, "Item " + r.ItemId + " is not in store " + r.StoreId);
            }
            if (r.VirtualCurrency == null || !prices.TryGetValue(r.VirtualCurrency, out int price))
                throw new PlayFabFailure(PlayFabErrorCode.WrongVirtualCurrency, "Item " + r.ItemId + " has no price in " + r.VirtualCurrency);
            if (price != r.Price)
                throw new PlayFabFailure(PlayFabErrorCode.WrongPrice, "Price is " + price + ", not " + r.Price);
            if (!a.VirtualCurrency.TryGetValue(r.VirtualCurrency, out int balance) || balance < price)
                throw new PlayFabFailure(PlayFabErrorCode.InsufficientFunds, "Insufficient funds");
            a.VirtualCurrency[r.VirtualCurrency] = balance - price;
            return Grant(a, r.ItemId, catalog, r.VirtualCurrency, price);
        }

        /// <summary>Accepts a receipt json and signature recorded by IssueGooglePlayReceipt once; returns its product id.</summary>
        internal static string RedeemReceipt(string receiptJson, string signature)
        {
            if (receiptJson == null || !receipts.TryGetValue(receiptJson, out var recorded) || recorded != signature)
                throw new PlayFabFailure(PlayFabErrorCode.InvalidReceipt, "Receipt is not valid");
            receipts.Remove(receiptJson);
            using (var doc = JsonDocument.Parse(receiptJson))
                return doc.RootElement.GetProperty("productId").GetString();
        }

        static Dictionary<string, int> Prices(Dictionary<string, Dictionary<string, Dictionary<string, int>>> table, string key, string itemId)
        {
            if (!table.TryGetValue(key, out var items)) table[key] = items = new Dictionary<string, Dictionary<string, int>>();
            if (!items.TryGetValue(itemId, out var prices)) items[itemId] = prices = new Dictionary<string, int>();
            return prices;
        }
    }
}
