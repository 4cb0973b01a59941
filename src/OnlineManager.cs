/*
 * Checks for a newer game version when the menu starts. It downloads a version document, parses it
 * as JSON and, if there is no "error" key, compares latestVersion with photonMenu.version. If the
 * remote version is newer and 12 hours have passed since the last prompt, it swaps the menu for
 * the updater panel showing the version and changelog. UpdateGP opens the store link and
 * CloseUpdateMenu just dismisses; both restore the menu and log an analytics event.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using SimpleJSON;
using System;
using System.Collections;
using UnityEngine;

public class OnlineManager : MonoBehaviour
{
    public PhotonMenu photonMenu;
    public Menu mn;

    public GameObject updater, menu;
    public UILabel updaterText;

    public string latestVersionURL = "http://game.example/online/version.txt", updateURL = "http://game.example/online/updateGP.php", updateURLiOS = "http://game.example/online/updateIOS.php";

    void Start()
    {
        StartCoroutine(GetVersion());
    }

    public void UpdateGP()
    {
        GoogleAnalyticsV3.instance.LogEvent(new EventHitBuilder().
        SetEventCategory("MainMenu").
        SetEventAction("GameUpdate").
        SetEventLabel("GP"));

        Application.OpenURL(updateURL);

        menu.SetActive(true);
        updater.SetActive(false);
    }
    public void CloseUpdateMenu()
    {
        GoogleAnalyticsV3.instance.LogEvent(new EventHitBuilder().
        SetEventCategory("MainMenu").
        SetEventAction("GameUpdate").
        SetEventLabel("Close"));

        menu.SetActive(true);
        updater.SetActive(false);
    }

    IEnumerator GetVersion()
    {
        WWW www = new WWW(latestVersionURL);
        yield return www;
        // A network error or an "error" key in the reply shows nothing.
        if(www.error==null)
        {
            JSONNode parse = JSON.Parse(www.text);
            if(parse["error"]==null)
            {
                // Seconds since 1970, computed from local time rather than UTC.
                ObscuredInt timestamp = (int)(DateTime.Now.Subtract(new DateTime(1970, 1, 1))).TotalSeconds;
                // 43200 seconds is 12 hours. The stored time changes only when the prompt is
                // shown, so dismissing it suppresses it for the next 12 hours.
                if (parse["latestVersion"].AsFloat > photonMenu.version && timestamp - ObscuredPrefs.GetInt("latestVersionNotification", 0) > 43200)
                {
                    ObscuredPrefs.SetInt("latestVersionNotification", timestamp);

                    menu.SetActive(false);
                    updater.SetActive(true);

                    updaterText.text = Localization.Get("UpdateHeader") + (string)parse["latestVersion"] + "\n" + Localization.Get("UpdateHelp") + "\n" + (string)parse["changelog"];

                    GoogleAnalyticsV3.instance.LogEvent(new EventHitBuilder().
                    SetEventCategory("MainMenu").
                    SetEventAction("GameUpdate").
                    SetEventLabel("Enter"));
                }
            }
        }
    }
}
