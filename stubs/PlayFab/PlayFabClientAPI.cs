// Stand-in for PlayFab: the client API; each call is answered from the in-memory title on the next EngineHost.Step.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PlayFab
{
    using PlayFab.ClientModels;

    public static class PlayFabClientAPI
    {
        public static bool IsClientLoggedIn()
        {
            return PlayFabTitle.Session != null;
        }

        // The account of the session is taken when the call is made; the title answers when the next Step runs.
        static void Call<TRes>(PlayFabRequestCommon request, Action<TRes> resultCallback, Action<PlayFabError> errorCallback,
            object customData, bool needsSession, Func<TitleAccount, TRes> work) where TRes : PlayFabResultCommon
        {
            TitleAccount session = PlayFabTitle.Session;
            EngineHost.Post(() =>
            {
                TRes result = null;
                PlayFabError error = null;
                try
                {
                    if (PlayFabTitle.Outage != null) throw new PlayFabFailure(PlayFabTitle.Outage.Value, "The service is unavailable");
                    if (needsSession)
                    {
                        // A call made with no session fails here through errorCallback when the
                        // next Step runs, unlike the PlayFab SDK, which throws a PlayFabException
                        // (NotLoggedIn) at once from the calling method.
                        if (session == null) throw new PlayFabFailure(PlayFabErrorCode.NotAuthenticated, "Must be logged in to call this method");
                        if (session.Banned) throw new PlayFabFailure(PlayFabErrorCode.AccountBanned, "The account making this request is currently banned");
                    }
                    result = work(session);
                    result.Request = request;
                    result.CustomData = customData;
                }
                catch (PlayFabFailure f)
                {
                    error = new PlayFabError { Error = f.Code, ErrorMessage = f.Message, CustomData = customData };
                }
                if (error != null) { if (errorCallback != null) errorCallback(error); }
                else if (resultCallback != null) resultCallback(result);
            });
        }

        static void Fail(PlayFabErrorCode code, string message)
        {
            throw new PlayFabFailure(code, message);
        }

        // ---------------- login ----------------

        static LoginResult Login(Func<TitleAccount, bool> match, bool? createAccount, string id, Action<TitleAccount> setId)
        {
            if (string.IsNullOrEmpty(id)) Fail(PlayFabErrorCode.InvalidParams, "Invalid input parameters");
            TitleAccount a = PlayFabTitle.Accounts.Find(x => match(x));
            bool created = false;
            if (a == null)
            {
                if (createAccount != true) Fail(PlayFabErrorCode.AccountNotFound, "User not found");
                a = PlayFabTitle.NewAccount();
                setId(a);
                created = true;
            }
            if (a.Banned) Fail(PlayFabErrorCode.AccountBanned, "The account making this request is currently banned");
            a.LastLogin = DateTime.UtcNow;
            PlayFabTitle.Session = a;
            // Only PlayFabId and NewlyCreated are set in this stub, while PlayFab's LoginResult
            // also carries SessionTicket, EntityToken, LastLoginTime and the payload asked for by
            // InfoRequestParameters, which is ignored here.
            return new LoginResult { PlayFabId = a.PlayFabId, NewlyCreated = created };
        }

        /// <summary>
        /// extraHeaders is ignored by every method of this stub, whereas the PlayFab SDK adds those
        /// headers to the HTTP request.
        /// </summary>
        public static void LoginWithAndroidDeviceID(LoginWithAndroidDeviceIDRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            string id = request.AndroidDeviceId;
            Call(request, resultCallback, errorCallback, customData, false,
                s => Login(a => a.AndroidDeviceId == id, request.CreateAccount, id, a => a.AndroidDeviceId = id));
        }

        public static void LoginWithIOSDeviceID(LoginWithIOSDeviceIDRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            string id = request.DeviceId;
            Call(request, resultCallback, errorCallback, customData, false,
                s => Login(a => a.IOSDeviceId == id, request.CreateAccount, id, a => a.IOSDeviceId = id));
        }

        public static void LoginWithGoogleAccount(LoginWithGoogleAccountRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            string id = string.IsNullOrEmpty(request.ServerAuthCode) ? null : PlayFabTitle.GoogleIdOf(request.ServerAuthCode);
            Call(request, resultCallback, errorCallback, customData, false,
                s => Login(a => a.GoogleId == id, request.CreateAccount, id, a => a.GoogleId = id));
        }

        public static void LoginWithGameCenter(LoginWithGameCenterRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            string id = request.PlayerId;
            Call(request, resultCallback, errorCallback, customData, false,
                s => Login(a => a.GameCenterId == id, request.CreateAccount, id, a => a.GameCenterId = id));
        }

        // ---------------- links ----------------

        // Another account holding the id: LinkedAccountAlreadyClaimed (ForceLink takes it over);
        // this account holding another id of that kind: AccountAlreadyLinked (ForceLink replaces it).
        static void Link(TitleAccount self, string id, bool? forceLink, Func<TitleAccount, string> get, Action<TitleAccount, string> set)
        {
            if (string.IsNullOrEmpty(id)) Fail(PlayFabErrorCode.InvalidParams, "Invalid input parameters");
            if (get(self) == id) return;
            TitleAccount owner = PlayFabTitle.Accounts.Find(a => get(a) == id);
            bool force = forceLink == true;
            if (owner != null && !force) Fail(PlayFabErrorCode.LinkedAccountAlreadyClaimed, "Another user is already linked to this account");
            if (get(self) != null && !force) Fail(PlayFabErrorCode.AccountAlreadyLinked, "This account is already linked to another id of this kind");
            if (owner != null) set(owner, null);
            set(self, id);
        }

        static void Unlink(TitleAccount self, string id, Func<TitleAccount, string> get, Action<TitleAccount, string> set)
        {
            if (get(self) == null || (id != null && get(self) != id)) Fail(PlayFabErrorCode.AccountNotLinked, "The account is not linked to this id");
            set(self, null);
        }

        public static void LinkAndroidDeviceID(LinkAndroidDeviceIDRequest request, Action<LinkAndroidDeviceIDResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Call(request, resultCallback, errorCallback, customData, true, s =>
            {
                Link(s, request.AndroidDeviceId, request.ForceLink, a => a.AndroidDeviceId, (a, v) => a.AndroidDeviceId = v);
                return new LinkAndroidDeviceIDResult();
            });
        }

        public static void UnlinkAndroidDeviceID(UnlinkAndroidDeviceIDRequest request, Action<UnlinkAndroidDeviceIDResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Call(request, resultCallback, errorCallback, customData, true, s =>
            {
                Unlink(s, request.AndroidDeviceId, a => a.AndroidDeviceId, (a, v) => a.AndroidDeviceId = v);
                return new UnlinkAndroidDeviceIDResult();
            });
        }

        public static void UnlinkIOSDeviceID(UnlinkIOSDeviceIDRequest request, Action<UnlinkIOSDeviceIDResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Call(request, resultCallback, errorCallback, customData, true, s =>
            {
                Unlink(s, request.DeviceId, a => a.IOSDeviceId, (a, v) => a.IOSDeviceId = v);
                return new UnlinkIOSDeviceIDResult();
            });
        }

        public static void LinkGoogleAccount(LinkGoogleAccountRequest request, Action<LinkGoogleAccountResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            string id = string.IsNullOrEmpty(request.ServerAuthCode) ? null : PlayFabTitle.GoogleIdOf(request.ServerAuthCode);
            Call(request, resultCallback, errorCallback, customData, true, s =>
            {
                Link(s, id, request.ForceLink, a => a.GoogleId, (a, v) => a.GoogleId = v);
                return new LinkGoogleAccountResult();
            });
        }

        public static void UnlinkGoogleAccount(UnlinkGoogleAccountRequest request, Action<UnlinkGoogleAccountResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Call(request, resultCallback, errorCallback, customData, true, s =>
            {
                Unlink(s, null, a => a.GoogleId, (a, v) => a.GoogleId = v);
                return new UnlinkGoogleAccountResult();
            });
        }

        public static void LinkGameCenterAccount(LinkGameCenterAccountRequest request, Action<LinkGameCenterAccountResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Call(request, resultCallback, errorCallback, customData, true, s =>
            {
                Link(s, request.GameCenterId, request.ForceLink, a => a.GameCenterId, (a, v) => a.GameCenterId = v);
                return new LinkGameCenterAccountResult();
            });
        }

        // ---------------- account, name ----------------

        public static void GetAccountInfo(GetAccountInfoRequest request, Action<GetAccountInfoResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            // The request's PlayFabId, Username, Email and TitleDisplayName are ignored, and the
            // session's own account is returned with only its PlayFabId and display name, unlike
            // PlayFab, which looks up the named account and fills in more of its account info.
            Call(request, resultCallback, errorCallback, customData, true, s => new GetAccountInfoResult
            {
                AccountInfo = new UserAccountInfo { PlayFabId = s.PlayFabId, TitleInfo = new UserTitleInfo { DisplayName = s.DisplayName } }
            });
        }

        public static void UpdateUserTitleDisplayName(UpdateUserTitleDisplayNameRequest request, Action<UpdateUserTitleDisplayNameResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Call(request, resultCallback, errorCallback, customData, true, s =>
            {
                // Only uniqueness is checked here, while PlayFab also rejects a display name
                // shorter than 3 or longer than 25 characters.
                if (PlayFabTitle.Accounts.Exists(a => a != s && a.DisplayName == request.DisplayName))
                    Fail(PlayFabErrorCode.NameNotAvailable, "Name not available");
                s.DisplayName = request.DisplayName;
                return new UpdateUserTitleDisplayNameResult { DisplayName = s.DisplayName };
            });
        }

        // ---------------- statistics, leaderboards ----------------

        public static void GetPlayerStatistics(GetPlayerStatisticsRequest request, Action<GetPlayerStatisticsResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Call(request, resultCallback, errorCallback, customData, true, s =>
            {
                var list = new List<StatisticValue>();
                foreach (var st in s.Statistics)
                    if (request.StatisticNames == null || request.StatisticNames.Count == 0 || request.StatisticNames.Contains(st.Key))
                        list.Add(new StatisticValue { StatisticName = st.Key, Value = st.Value });
                return new GetPlayerStatisticsResult { Statistics = list };
            });
        }

        public static void UpdatePlayerStatistics(UpdatePlayerStatisticsRequest request, Action<UpdatePlayerStatisticsResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Call(request, resultCallback, errorCallback, customData, true, s =>
            {
                if (request.Statistics != null)
                    foreach (var u in request.Statistics) s.Statistics[u.StatisticName] = u.Value;
                return new UpdatePlayerStatisticsResult();
            });
        }

        // Every account holding the statistic, by value descending (ties in account order); Position is 0-based.
        public static void GetLeaderboard(GetLeaderboardRequest request, Action<GetLeaderboardResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Call(request, resultCallback, errorCallback, customData, true, s =>
            {
                var holders = PlayFabTitle.Accounts.FindAll(a => a.Statistics.ContainsKey(request.StatisticName ?? ""));
                var sorted = new List<TitleAccount>();
                foreach (var a in holders)
                {
                    int i = 0;
                    while (i < sorted.Count && sorted[i].Statistics[request.StatisticName] >= a.Statistics[request.StatisticName]) i++;
                    sorted.Insert(i, a);
                }
                // MaxResultsCount has no upper bound here, while PlayFab allows at most 100
                // entries per call.
                int max = request.MaxResultsCount ?? 10;
                var board = new List<PlayerLeaderboardEntry>();
                for (int p = Math.Max(0, request.StartPosition); p < sorted.Count && board.Count < max; p++)
                    board.Add(new PlayerLeaderboardEntry
                    {
                        PlayFabId = sorted[p].PlayFabId,
                        DisplayName = sorted[p].DisplayName,
                        StatValue = sorted[p].Statistics[request.StatisticName],
                        Position = p
                    });
                return new GetLeaderboardResult { Leaderboard = board };
            });
        }

        // ---------------- user data, title data ----------------

        public static void GetUserData(GetUserDataRequest request, Action<GetUserDataResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Call(request, resultCallback, errorCallback, customData, true, s =>
            {
                // The request's PlayFabId is ignored, so this stub always reads the session's own
                // data, unlike PlayFab, which returns the named player's data. Records here carry
                // only Value, without LastUpdated or Permission.
                var data = new Dictionary<string, UserDataRecord>();
                foreach (var kv in s.UserData)
                    if (request.Keys == null || request.Keys.Count == 0 || request.Keys.Contains(kv.Key))
                        data[kv.Key] = new UserDataRecord { Value = kv.Value };
                return new GetUserDataResult { Data = data };
            });
        }

        public static void GetTitleData(GetTitleDataRequest request, Action<GetTitleDataResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Call(request, resultCallback, errorCallback, customData, true, s =>
            {
                var data = new Dictionary<string, string>();
                foreach (var kv in PlayFabTitle.TitleData)
                    if (request.Keys == null || request.Keys.Count == 0 || request.Keys.Contains(kv.Key))
                        data[kv.Key] = kv.Value;
                return new GetTitleDataResult { Data = data };
            });
        }

        // ---------------- currency, inventory, store ----------------

        public static void AddUserVirtualCurrency(AddUserVirtualCurrencyRequest request, Action<ModifyUserVirtualCurrencyResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Call(request, resultCallback, errorCallback, customData, true, s =>
            {
                if (request.VirtualCurrency == null || !s.VirtualCurrency.ContainsKey(request.VirtualCurrency))
                    Fail(PlayFabErrorCode.InvalidVirtualCurrency, "Unknown virtual currency " + request.VirtualCurrency);
                s.VirtualCurrency[request.VirtualCurrency] += request.Amount;
                return new ModifyUserVirtualCurrencyResult { VirtualCurrency = request.VirtualCurrency, Balance = s.VirtualCurrency[request.VirtualCurrency] };
            });
        }

        public static void GetUserInventory(GetUserInventoryRequest request, Action<GetUserInventoryResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Call(request, resultCallback, errorCallback, customData, true, s => new GetUserInventoryResult
            {
                Inventory = new List<ItemInstance>(s.Inventory),
                VirtualCurrency = new Dictionary<string, int>(s.VirtualCurrency)
            });
        }

        public static void GetStoreItems(GetStoreItemsRequest request, Action<GetStoreItemsResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Call(request, resultCallback, errorCallback, customData, true, s =>
            {
                string catalog = request.CatalogVersion ?? PlayFabTitle.PrimaryCatalogVersion;
                if (!PlayFabTitle.Stores.TryGetValue(catalog + "/" + request.StoreId, out var store))
                    Fail(PlayFabErrorCode.StoreNotFound, "Store " + request.StoreId + " not found");
                var list = new List<StoreItem>();
                foreach (var item in store)
                {
                    var prices = new Dictionary<string, uint>();
                    foreach (var p in item.Value) prices[p.Key] = (uint)p.Value;
                    list.Add(new StoreItem { ItemId = item.Key, VirtualCurrencyPrices = prices });
                }
                // Only Store is set in this stub, while PlayFab's GetStoreItemsResult also gives
                // CatalogVersion, StoreId, Source and MarketingData.
                return new GetStoreItemsResult { Store = list };
            });
        }

        public static void PurchaseItem(PurchaseItemRequest request, Action<PurchaseItemResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Call(request, resultCallback, errorCallback, customData, true,
                s => new PurchaseItemResult { Items = new List<ItemInstance> { PlayFabTitle.Purchase(s, request) } });
        }

        public static void ValidateGooglePlayPurchase(ValidateGooglePlayPurchaseRequest request, Action<ValidateGooglePlayPurchaseResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Call(request, resultCallback, errorCallback, customData, true, s =>
            {
                string productId = PlayFabTitle.RedeemReceipt(request.ReceiptJson, request.Signature);
                PlayFabTitle.Grant(s, productId, PlayFabTitle.PrimaryCatalogVersion, null, 0);
                return new ValidateGooglePlayPurchaseResult();
            });
        }

        // ---------------- friends ----------------

        public static void AddFriend(AddFriendRequest request, Action<AddFriendResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Call(request, resultCallback, errorCallback, customData, true, s =>
            {
                // Only FriendPlayFabId is used. PlayFab's request may instead name the friend by
                // FriendUsername, FriendEmail or FriendTitleDisplayName, which this stub ignores.
                TitleAccount friend = PlayFabTitle.Find(request.FriendPlayFabId);
                if (friend == null) Fail(PlayFabErrorCode.AccountNotFound, "User not found");
                if (s.Friends.Contains(friend.PlayFabId)) Fail(PlayFabErrorCode.UsersAlreadyFriends, "Users are already friends");
                s.Friends.Add(friend.PlayFabId);
                return new AddFriendResult { Created = true };
            });
        }

        public static void RemoveFriend(RemoveFriendRequest request, Action<RemoveFriendResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Call(request, resultCallback, errorCallback, customData, true, s =>
            {
                s.Friends.Remove(request.FriendPlayFabId);
                return new RemoveFriendResult();
            });
        }

        public static void GetFriendsList(GetFriendsListRequest request, Action<GetFriendsListResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Call(request, resultCallback, errorCallback, customData, true, s =>
            {
                var list = new List<FriendInfo>();
                foreach (string id in s.Friends)
                {
                    TitleAccount f = PlayFabTitle.Find(id);
                    list.Add(new FriendInfo { FriendPlayFabId = id, TitleDisplayName = f == null ? null : f.DisplayName });
                }
                return new GetFriendsListResult { Friends = list };
            });
        }

        // ---------------- events, cloud script ----------------

        public static void WritePlayerEvent(WriteClientPlayerEventRequest request, Action<WriteEventResponse> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Call(request, resultCallback, errorCallback, customData, true, s =>
            {
                PlayFabTitle.PlayerEvents.Add(new PlayerEventRecord { PlayFabId = s.PlayFabId, EventName = request.EventName, Body = request.Body });
                // This stub returns no EventId, unlike PlayFab, whose WriteEventResponse carries
                // the id of the written event.
                return new WriteEventResponse();
            });
        }

        public static void ExecuteCloudScript(ExecuteCloudScriptRequest request, Action<ExecuteCloudScriptResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Call(request, resultCallback, errorCallback, customData, true, s => CloudScript.Execute(s, request));
        }
    }
}
