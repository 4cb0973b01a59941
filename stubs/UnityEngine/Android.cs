// Stand-in for Unity engine: Java calls answer null or default; the activity's package manager finds only the packages a test lists.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Only one path answers: UnityPlayer's static "currentActivity" is an activity object, its
    /// "getPackageManager" a package manager, and that one's "getLaunchIntentForPackage"(name) an
    /// intent object when name is in InstalledPackages. Every other call answers null or default.
    /// </summary>
    public class AndroidJavaObject
    {
        const string ActivityClass = "android.app.Activity";
        const string PackageManagerClass = "android.content.pm.PackageManager";

        static readonly List<string> installed = new List<string>();

        /// <summary>Package names a test declares installed on the device.</summary>
        public static List<string> InstalledPackages { get { return installed; } } // stand-in only

        internal readonly string className;

        public AndroidJavaObject(string className, params object[] args)
        {
            this.className = className;
        }

        public T Call<T>(string methodName, params object[] args)
        {
            object answer = null;
            if (className == ActivityClass && methodName == "getPackageManager")
                answer = new AndroidJavaObject(PackageManagerClass);
            else if (className == PackageManagerClass && methodName == "getLaunchIntentForPackage"
                     && args.Length == 1 && args[0] is string && installed.Contains((string)args[0]))
                answer = new AndroidJavaObject("android.content.Intent");
            return answer is T ? (T)answer : default(T);
        }

        public void CallStatic(string methodName, params object[] args)
        {
        }

        public T GetStatic<T>(string fieldName)
        {
            object answer = null;
            if (className == "com.unity3d.player.UnityPlayer" && fieldName == "currentActivity")
                answer = new AndroidJavaObject(ActivityClass);
            return answer is T ? (T)answer : default(T);
        }

        internal static void ResetStandIn()
        {
            installed.Clear();
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className)
        {
        }
    }
}
