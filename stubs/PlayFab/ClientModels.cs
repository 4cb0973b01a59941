// Stand-in for PlayFab: the client requests, results and models the game reads and writes.
using System;
using System.Collections.Generic;

namespace PlayFab
{
    public class PlayFabRequestCommon
    {
    }

    public class PlayFabResultCommon
    {
        public PlayFabRequestCommon Request;
        public object CustomData;
    }
}

namespace PlayFab.ClientModels
{
    // ---- Login, links ----

    public class LoginWithAndroidDeviceIDRequest : PlayFabRequestCommon
    {
        public string TitleId;
        public string AndroidDeviceId;
        public string AndroidDevice;
        public string OS;
        public bool? CreateAccount;
    }

    public class LoginWithIOSDeviceIDRequest : PlayFabRequestCommon
    {
        public string TitleId;
        public string DeviceId;
        public string DeviceModel;
        public string OS;
        public bool? CreateAccount;
    }

    public class LoginWithGoogleAccountRequest : PlayFabRequestCommon
    {
        public string TitleId;
        public string ServerAuthCode;
        public bool? CreateAccount;
    }

    public class LoginWithGameCenterRequest : PlayFabRequestCommon
    {
        public string TitleId;
        public string PlayerId;
        public bool? CreateAccount;
    }

    public class LoginResult : PlayFabResultCommon
    {
        /// <summary>
        /// The SDK's LoginResult also carries the SessionTicket that later client calls
        /// authenticate with; this stub has no such field.
        /// </summary>
        public string PlayFabId;
        public bool NewlyCreated;
    }

    public class LinkAndroidDeviceIDRequest : PlayFabRequestCommon
    {
        public string AndroidDeviceId;
        public string AndroidDevice;
        public string OS;
        public bool? ForceLink;
    }

    public class LinkAndroidDeviceIDResult : PlayFabResultCommon
    {
    }

    public class UnlinkAndroidDeviceIDRequest : PlayFabRequestCommon
    {
        public string AndroidDeviceId;
    }

    public class UnlinkAndroidDeviceIDResult : PlayFabResultCommon
    {
    }

    public class UnlinkIOSDeviceIDRequest : PlayFabRequestCommon
    {
        public string DeviceId;
    }

    public class UnlinkIOSDeviceIDResult : PlayFabResultCommon
    {
    }

    public class LinkGoogleAccountRequest : PlayFabRequestCommon
    {
        public string ServerAuthCode;
        public bool? ForceLink;
    }

    public class LinkGoogleAccountResult : PlayFabResultCommon
    {
    }

    public class UnlinkGoogleAccountRequest : PlayFabRequestCommon
    {
    }

    public class UnlinkGoogleAccountResult : PlayFabResultCommon
    {
    }

    public class LinkGameCenterAccountRequest : PlayFabRequestCommon
    {
        public string GameCenterId;
        public bool? ForceLink;
    }

    public class LinkGameCenterAccountResult : PlayFabResultCommon
    {
    }

    // ---- Account, name ----

    public class GetAccountInfoRequest : PlayFabRequestCommon
    {
    }

    public class GetAccountInfoResult : PlayFabResultCommon
    {
        public UserAccountInfo AccountInfo;
    }

    public class UserAccountInfo
    {
        public string PlayFabId;
        public UserTitleInfo TitleInfo;
    }

    public class UserTitleInfo
    {
        public string DisplayName;
    }

    public class UpdateUserTitleDisplayNameRequest : PlayFabRequestCommon
    {
        public string DisplayName;
    }

    public class UpdateUserTitleDisplayNameResult : PlayFabResultCommon
    {
        public string DisplayName;
    }

    // Only named by Intro.OnGetInfo; no call answers it.
    public class GetPlayerCombinedInfoResult : PlayFabResultCommon
    {
        public GetPlayerCombinedInfoResultPayload InfoResultPayload;
    }

    public class GetPlayerCombinedInfoResultPayload
    {
        public PlayerProfileModel PlayerProfile;
    }

    public class PlayerProfileModel
    {
        public uint? TotalValueToDateInUSD;
    }

    // ---- Statistics, leaderboards ----

    public class GetPlayerStatisticsRequest : PlayFabRequestCommon
    {
        public List<string> StatisticNames;
    }

    public class GetPlayerStatisticsResult : PlayFabResultCommon
    {
        public List<StatisticValue> Statistics;
    }

    public class StatisticValue
    {
        public string StatisticName;
        /// <summary>
        /// The SDK's StatisticValue also has a Version of the statistic; this stub keeps only the
        /// name and the value.
        /// </summary>
        public int Value;
    }

    public class UpdatePlayerStatisticsRequest : PlayFabRequestCommon
    {
        public List<StatisticUpdate> Statistics;
    }

    public class StatisticUpdate
    {
        public string StatisticName;
        public int Value;
    }

    public class UpdatePlayerStatisticsResult : PlayFabResultCommon
    {
    }

    public class GetLeaderboardRequest : PlayFabRequestCommon
    {
        public string StatisticName;
        public int StartPosition;
        public int? MaxResultsCount;
    }

    public class GetLeaderboardResult : PlayFabResultCommon
    {
        public List<PlayerLeaderboardEntry> Leaderboard;
    }

    public class PlayerLeaderboardEntry
    {
        public string PlayFabId;
        public string DisplayName;
        public int StatValue;
        public int Position;
    }

    // ---- User data, title data ----

    public class GetUserDataRequest : PlayFabRequestCommon
    {
        public List<string> Keys;
    }

    public class GetUserDataResult : PlayFabResultCommon
    {
        public Dictionary<string, UserDataRecord> Data;
    }

    public class UserDataRecord
    {
        /// <summary>
        /// The SDK's UserDataRecord also holds LastUpdated and Permission; this stub keeps only the
        /// stored string.
        /// </summary>
        public string Value;
    }

    public class GetTitleDataRequest : PlayFabRequestCommon
    {
        public List<string> Keys;
    }

    public class GetTitleDataResult : PlayFabResultCommon
    {
        public Dictionary<string, string> Data;
    }

    // ---- Currency, inventory, store ----

    public class AddUserVirtualCurrencyRequest : PlayFabRequestCommon
    {
        public string VirtualCurrency;
        public int Amount;
    }

    public class ModifyUserVirtualCurrencyResult : PlayFabResultCommon
    {
        public string VirtualCurrency;
        /// <summary>
        /// The SDK's result also reports BalanceChange and PlayFabId; this stub gives only the
        /// currency code and the new balance.
        /// </summary>
        public int Balance;
    }

    public class GetUserInventoryRequest : PlayFabRequestCommon
    {
    }

    public class GetUserInventoryResult : PlayFabResultCommon
    {
        public List<ItemInstance> Inventory;
        public Dictionary<string, int> VirtualCurrency;
    }

    public class ItemInstance
    {
        public string ItemId;
        public string ItemInstanceId;
        public string CatalogVersion;
        public decimal? UnitPrice;
        public string UnitCurrency;
        public DateTime? PurchaseDate;
    }

    public class GetStoreItemsRequest : PlayFabRequestCommon
    {
        public string CatalogVersion;
        public string StoreId;
    }

    public class GetStoreItemsResult : PlayFabResultCommon
    {
        public List<StoreItem> Store;
    }

    public class StoreItem
    {
        public string ItemId;
        public Dictionary<string, uint> VirtualCurrencyPrices;
    }

    public class PurchaseItemRequest : PlayFabRequestCommon
    {
        public string CatalogVersion;
        public string StoreId;
        public string ItemId;
        public string VirtualCurrency;
        public int Price;
    }

    public class PurchaseItemResult : PlayFabResultCommon
    {
        public List<ItemInstance> Items;
    }

    public class ValidateGooglePlayPurchaseRequest : PlayFabRequestCommon
    {
        public string ReceiptJson;
        public string Signature;
    }

    public class ValidateGooglePlayPurchaseResult : PlayFabResultCommon
    {
    }

    // ---- Friends ----

    public class AddFriendRequest : PlayFabRequestCommon
    {
        public string FriendPlayFabId;
    }

    public class AddFriendResult : PlayFabResultCommon
    {
        public bool Created;
    }

    public class RemoveFriendRequest : PlayFabRequestCommon
    {
        public string FriendPlayFabId;
    }

    public class RemoveFriendResult : PlayFabResultCommon
    {
    }

    public class GetFriendsListRequest : PlayFabRequestCommon
    {
    }

    public class GetFriendsListResult : PlayFabResultCommon
    {
        public List<FriendInfo> Friends;
    }

    public class FriendInfo
    {
        public string FriendPlayFabId;
        public string TitleDisplayName;
    }

    // ---- Events, cloud script ----

    public class WriteClientPlayerEventRequest : PlayFabRequestCommon
    {
        public string EventName;
        public Dictionary<string, object> Body;
    }

    /// <summary>
    /// Empty in this stub; the SDK's WriteEventResponse returns the EventId that the server
    /// assigned to the written event.
    /// </summary>
    public class WriteEventResponse : PlayFabResultCommon
    {
    }

    public class ExecuteCloudScriptRequest : PlayFabRequestCommon
    {
        public string FunctionName;
        public object FunctionParameter;
    }

    public class ExecuteCloudScriptResult : PlayFabResultCommon
    {
        public object FunctionResult;
        public List<LogStatement> Logs;
        public ScriptExecutionError Error;
    }

    public class LogStatement
    {
        /// <summary>
        /// The SDK's LogStatement also has Level and Data; this stub keeps only the message text.
        /// </summary>
        public string Message;
    }

    public class ScriptExecutionError
    {
        public string Error;
        public string Message;
        public string StackTrace;
    }
}
