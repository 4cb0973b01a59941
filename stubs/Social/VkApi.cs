// Stand-in for the VK plug-in: nobody is logged in unless a test logs a user in; API calls answer on the next step.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace com.playGenesis.VkUnityPlugin
{
    public class VkApi
    {
        private static readonly VkApi instance = new VkApi();
        private static bool loggedIn;
        private static int photoCount;
        private static int postCount;

        // Every request, in order: "login", the method string of each Call, "upload <url>" for each upload.
        internal static readonly List<string> RequestsForTest = new List<string>(); // stand-in only

        public static VkApi VkApiInstance
        {
            get { return instance; }
        }

        public static VkToken currentToken = new VkToken();

        public bool isUserLoggedIn
        {
            get { return loggedIn; }
        }

        // Nobody can log in here: a login that is not already done fails silently.
        public void Login()
        {
            RequestsForTest.Add("login");
        }

        public void Call(string method, Action<VkResponseRaw, object> handler, object state = null)
        {
            RequestsForTest.Add(method);
            string name = method.Split('?')[0];
            string uid = currentToken.user_id;
            string text = null;
            if (loggedIn)
            {
                switch (name)
                {
                    case "groups.join":
                        text = "{\"response\":1}";
                        break;
                    case "photos.getWallUploadServer":
                        text = "{\"response\":{\"upload_url\":\"https://upload.vk.example/wall/" + uid + "\"}}";
                        break;
                    case "photos.saveWallPhoto":
                        photoCount++;
                        text = "{\"response\":[{\"id\":" + photoCount + "}]}";
                        break;
                    case "wall.post":
                        postCount++;
                        text = "{\"response\":{\"post_id\":" + postCount + "}}";
                        break;
                }
            }
            Answer(text, handler, state);
        }

        public void UploadToserverCall(string url, Action<VkResponseRaw, object> handler, object[] data)
        {
            RequestsForTest.Add("upload " + url);
            string text = loggedIn ? "{\"server\":1,\"photo\":\"photo-" + currentToken.user_id + "\",\"hash\":\"hash-" + currentToken.user_id + "\"}" : null;
            Answer(text, handler, null);
        }

        // A null text answers with an error: not logged in, or a method the stand-in does not serve.
        private static void Answer(string text, Action<VkResponseRaw, object> handler, object state)
        {
            var response = new VkResponseRaw();
            if (text == null)
            {
                response.ei = new VkError { error_msg = loggedIn ? "Unknown method passed." : "User authorization failed: no access_token passed." };
                response.text = "{\"error\":{\"error_msg\":\"" + response.ei.error_msg + "\"}}";
            }
            else
            {
                response.text = text;
            }
            EngineHost.Post(() => handler(response, state));
        }

        // Logs a VK user with this id in at once.
        internal static void LogInForTest(string userId) // stand-in only
        {
            loggedIn = true;
            currentToken = new VkToken { user_id = userId };
        }

        internal static void ResetStandIn() // stand-in only
        {
            loggedIn = false;
            currentToken = new VkToken();
            photoCount = 0;
            postCount = 0;
            RequestsForTest.Clear();
        }
    }

    public class VkToken
    {
        public string user_id;
    }

    public class VkResponseRaw
    {
        public string text;
        public VkError ei;
    }

    public class VkError
    {
        public string error_msg;
    }
}
