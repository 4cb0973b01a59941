// Stand-in for Appodeal (Unity plug-in): the client interface and the listener interfaces the game implements.
namespace AppodealAds.Unity.Common
{
    public interface IAppodealAdsClient
    {
        void initialize(string appKey, int adTypes);
        void disableNetwork(string network);
        bool isLoaded(int adTypes);
        void cache(int adTypes);
        bool show(int adTypes);
        bool show(int adTypes, string placement);
        void setInterstitialCallbacks(IInterstitialAdListener listener);
        void setRewardedVideoCallbacks(IRewardedVideoAdListener listener);
    }

    /// <summary>
    /// Only shown and closed are declared here, while Appodeal's listener also declares load,
    /// failure and click callbacks.
    /// </summary>
    public interface IInterstitialAdListener
    {
        void onInterstitialShown();
        void onInterstitialClosed();
    }

    public interface IRewardedVideoAdListener
    {
        void onRewardedVideoShown();
        void onRewardedVideoFinished(int amount, string name);
        void onRewardedVideoClosed(bool finished);
    }
}
