// Stand-in for Google Play Games: nobody is signed in unless a test signs a Google account in; sign-in answers on the next step.
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using GooglePlayGames.BasicApi;

namespace GooglePlayGames
{
    public class PlayGamesPlatform
    {
        private static readonly PlayGamesPlatform instance = new PlayGamesPlatform();

        // The Google account on the device (null: none) and whether it is signed in.
        private static string accountId;
        private static bool signedIn;

        private readonly LocalUser user = new LocalUser();

        public static bool DebugLogEnabled { get; set; }

        public static PlayGamesPlatform Instance
        {
            get { return instance; }
        }

        public ILocalUser localUser
        {
            get { return user; }
        }

        public static void InitializeInstance(PlayGamesClientConfiguration configuration)
        {
        }

        public static PlayGamesPlatform Activate()
        {
            return instance;
        }

        // The PlayFab stand-in knows a Google account by this code.
        public string GetServerAuthCode()
        {
            return signedIn ? "authcode-" + accountId : null;
        }

        public void SignOut()
        {
            signedIn = false;
        }

        // Puts a Google account with this id on the device and signs it in at once; Authenticate then succeeds.
        internal static void SignInForTest(string id) // stand-in only
        {
            accountId = id;
            signedIn = true;
        }

        internal static void ResetStandIn() // stand-in only
        {
            accountId = null;
            signedIn = false;
            DebugLogEnabled = false;
        }

        private class LocalUser : ILocalUser
        {
            public bool authenticated
            {
                get { return signedIn; }
            }

            public string id
            {
                get { return signedIn ? accountId : string.Empty; }
            }

            public void Authenticate(Action<bool> callback)
            {
                EngineHost.Post(() =>
                {
                    signedIn = accountId != null;
                    callback(signedIn);
                });
            }
        }
    }
}
