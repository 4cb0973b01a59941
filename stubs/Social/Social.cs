// Stand-in for Unity's Social API: the local user is the Google Play Games user (the build is Android).
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
    public static class Social
    {
        public static ILocalUser localUser
        {
            get { return GooglePlayGames.PlayGamesPlatform.Instance.localUser; }
        }
    }
}
