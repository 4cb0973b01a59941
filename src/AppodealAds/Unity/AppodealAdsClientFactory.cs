/*
 * Always returns a new Android Appodeal client, whichever platform the game is running on.
 */
namespace AppodealAds.Unity
{
    using UnityEngine;
    using System.Security;

    using AppodealAds.Unity.Common;
    using AppodealAds.Unity.Android;
    using AppodealAds.Unity.iOS;

    class AppodealAdsClientFactory
    {
        internal static IAppodealAdsClient GetAppodealAdsClient()
        {
            return new AndroidAppodealClient();
        }
    }
}
