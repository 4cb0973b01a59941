// Stand-in for Appodeal (Unity plug-in): the iOS client namespace, empty here (the build is Android).
namespace AppodealAds.Unity.iOS
{
}
