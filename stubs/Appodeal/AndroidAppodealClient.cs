// Stand-in for Appodeal (Unity plug-in): the Android client; initialised ad types are loaded and show plays at once.
using AppodealAds.Unity.Api;
using AppodealAds.Unity.Common;

namespace AppodealAds.Unity.Android
{
    public class AndroidAppodealClient : IAppodealAdsClient
    {
        private int loadedTypes;
        private IInterstitialAdListener interstitialListener;
        private IRewardedVideoAdListener rewardedVideoListener;

        public void initialize(string appKey, int adTypes)
        {
            // Initialised types count as loaded at once, while the Appodeal SDK loads ads over the
            // network and may never load one.
            loadedTypes |= adTypes;
        }

        public void disableNetwork(string network)
        {
        }

        public bool isLoaded(int adTypes)
        {
            return adTypes != 0 && (loadedTypes & adTypes) == adTypes;
        }

        // Initialised types are always loaded, and other types cannot load: nothing to do.
        public void cache(int adTypes)
        {
        }

        public bool show(int adTypes)
        {
            return show(adTypes, "default");
        }

        public bool show(int adTypes, string placement)
        {
            if (!isLoaded(adTypes))
            {
                return false;
            }
            // The listeners are called inside show here, while in the SDK they follow the ad as it
            // displays and closes.
            if (adTypes == Appodeal.INTERSTITIAL)
            {
                Appodeal.Shown.Add((adTypes, placement));
                interstitialListener?.onInterstitialShown();
                interstitialListener?.onInterstitialClosed();
                return true;
            }
            if (adTypes == Appodeal.REWARDED_VIDEO)
            {
                Appodeal.Shown.Add((adTypes, placement));
                rewardedVideoListener?.onRewardedVideoShown();
                rewardedVideoListener?.onRewardedVideoFinished(1, placement);
                rewardedVideoListener?.onRewardedVideoClosed(true);
                return true;
            }
            return false;
        }

        public void setInterstitialCallbacks(IInterstitialAdListener listener)
        {
            interstitialListener = listener;
        }

        public void setRewardedVideoCallbacks(IRewardedVideoAdListener listener)
        {
            rewardedVideoListener = listener;
        }
    }
}
