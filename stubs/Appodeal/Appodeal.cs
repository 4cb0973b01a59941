// Stand-in for Appodeal (Unity plug-in): the static API; every call goes to the client from the project's factory.
using System.Collections.Generic;
using AppodealAds.Unity.Common;

namespace AppodealAds.Unity.Api
{
    public class Appodeal
    {
        public const int INTERSTITIAL = 3;
        public const int REWARDED_VIDEO = 128;
        public const int NON_SKIPPABLE_VIDEO = 128;

        private static IAppodealAdsClient client;

        // Every ad shown, in order: ad type and placement ("default" when none was given).
        internal static readonly List<(int AdType, string Placement)> Shown = new List<(int AdType, string Placement)>(); // stand-in only

        private static IAppodealAdsClient getInstance()
        {
            if (client == null)
            {
                client = AppodealAdsClientFactory.GetAppodealAdsClient();
            }
            return client;
        }

        public static void initialize(string appKey, int adTypes)
        {
            getInstance().initialize(appKey, adTypes);
        }

        public static void disableNetwork(string network)
        {
            getInstance().disableNetwork(network);
        }

        public static bool isLoaded(int adTypes)
        {
            return getInstance().isLoaded(adTypes);
        }

        public static void cache(int adTypes)
        {
            getInstance().cache(adTypes);
        }

        public static bool show(int adTypes)
        {
            return getInstance().show(adTypes);
        }

        public static bool show(int adTypes, string placement)
        {
            return getInstance().show(adTypes, placement);
        }

        public static void setInterstitialCallbacks(IInterstitialAdListener listener)
        {
            getInstance().setInterstitialCallbacks(listener);
        }

        public static void setRewardedVideoCallbacks(IRewardedVideoAdListener listener)
        {
            getInstance().setRewardedVideoCallbacks(listener);
        }

        // Forgets the client (and with it the initialised types and listeners) and the list of shown ads.
        internal static void ResetStandIn() // stand-in only
        {
            client = null;
            Shown.Clear();
        }
    }
}
