// Stand-in for PlayFab: error codes, the error object handed to error callbacks, and the settings.
using System.Collections.Generic;

namespace PlayFab
{
    public enum PlayFabErrorCode
    {
        Unknown,
        // Named by the game.
        AccountAlreadyLinked,
        AccountBanned,
        AccountDeleted,
        AccountNotFound,
        DeviceAlreadyLinked,
        DevicesLimitReached,
        InternalServerError,
        InvalidEmailOrPassword,
        InvalidGoogleToken,
        InvalidParams,
        LinkedAccountAlreadyClaimed,
        NameNotAvailable,
        ServiceUnavailable,
        UsersAlreadyFriends,
        // Answered by the stand-in title.
        NotAuthenticated,
        AccountNotLinked,
        InsufficientFunds,
        ItemNotFound,
        StoreNotFound,
        WrongPrice,
        WrongVirtualCurrency,
        InvalidVirtualCurrency,
        InvalidReceipt
    }

    public class PlayFabError
    {
        public PlayFabErrorCode Error;
        public string ErrorMessage;
        public Dictionary<string, List<string>> ErrorDetails;
        public object CustomData;

        public override string ToString()
        {
            return Error + ": " + ErrorMessage;
        }
    }

    public static class PlayFabSettings
    {
        public static string TitleId;
    }
}
