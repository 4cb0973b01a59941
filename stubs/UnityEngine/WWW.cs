// Stand-in for Unity engine: WWW answers from a table of URL to text that the host or a test fills; any other URL answers with an error.
using System.Collections.Generic;
using System.Web;

namespace UnityEngine
{
    /// <summary>
    /// The answer comes at the start of the next EngineHost.Step after creation: then isDone is true
    /// and either text holds the table's text (error null) or error says the host was not found
    /// (text empty). A coroutine waits for it with `yield return www`.
    /// </summary>
    public class WWW : IEngineWait
    {
        /// <summary>URL to response text; EngineHost.Reset empties it.</summary>
        public static readonly Dictionary<string, string> Responses = new Dictionary<string, string>(); // stand-in only

        public string url { get; private set; }
        public bool isDone { get; private set; }
        public string text { get; private set; } = string.Empty;
        public string error { get; private set; }

        public WWW(string url)
        {
            this.url = url;
            EngineHost.Post(Answer);
        }

        bool IEngineWait.keepWaiting
        {
            get { return !isDone; }
        }

        void Answer()
        {
            string found;
            if (url != null && Responses.TryGetValue(url, out found))
                text = found ?? string.Empty;
            else
                error = "Cannot resolve destination host";
            isDone = true;
        }

        /// <summary>URL-encodes as a form value: UTF-8, a space becomes '+', other reserved bytes %xx.</summary>
        public static string EscapeURL(string s)
        {
            return HttpUtility.UrlEncode(s);
        }

        internal static void ResetStandIn()
        {
            Responses.Clear();
        }
    }
}
