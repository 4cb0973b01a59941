/*
 * Manages a timed turbo bonus that is earned by watching a rewarded video, and shows its state on
 * turboIcon. ActivateTurbo shows an Appodeal video when one is loaded and turbo is idle, or else
 * asks for one to be cached. The finished callback sets videoShown, and UpdateInvoke, which runs
 * once a second, then starts a 30-minute turbo stored in ObscuredPrefs and reports it to a PlayFab
 * cloud script. The same loop ends turbo once the stored start is older than the stored duration,
 * while the donateteturbo flag keeps turbo on.
 */
using UnityEngine;
using PlayFab.ClientModels;
using PlayFab;
using CodeStage.AntiCheat.ObscuredTypes;

public class TimerPetrol : MonoBehaviour, AppodealAds.Unity.Common.IRewardedVideoAdListener
{ 
    public UISprite turboIcon;
    ObscuredInt nowTime;
    ObscuredInt lastTime;
    ObscuredInt lastTurboTime;
    ObscuredBool turboState;
    ObscuredBool videoShown;

    public Menu mn;

    private void Start()
    {
        InvokeRepeating("UpdateInvoke", 0.5f, 1f);
    }

    void UpdateInvoke()
    {
        if (videoShown && !turboState)
        {
            // The start time is realtimeSinceStartup, which restarts at each app launch. The
            // nowTime < lastTurboTime case below clears such a start.
            ObscuredPrefs.SetInt("turboLocalTime", (int)Time.realtimeSinceStartup);
            ObscuredPrefs.SetInt("turboDuration", 30);
            ObscuredPrefs.SetBool("turbo", true);
            TurboUpdate(true);
            // Cleared straight away so that the reward is granted once per video.
            videoShown = false;

            ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest() { FunctionName = "StatUpdate", FunctionParameter = new { statistic = "turbo", sum = 1 }
            };
            PlayFabClientAPI.ExecuteCloudScript(request, distresult =>
            {
                // The local total is raised only after the cloud call succeeds.
                ObscuredPrefs.SetInt("totalturbo", ObscuredPrefs.GetInt("totalturbo") + 1);
            }, error => Debug.Log(error.ErrorMessage));
        }

        if (ObscuredPrefs.GetBool("donateteturbo"))
        {
            ObscuredPrefs.SetBool("turbo", true);
            TurboUpdate(true);
        } 
        else if (turboIcon.gameObject.activeSelf)
        {
            // This branch runs only while the icon is active. Times are whole seconds since
            // launch.
            nowTime = (int)Time.realtimeSinceStartup;
            lastTurboTime = ObscuredPrefs.GetInt("turboLocalTime");
            // A start of 0 means no turbo is running, or that the start was cleared as stale.
            if (lastTurboTime == 0)
            {
                ObscuredPrefs.SetBool("turbo", false);
                TurboUpdate(false);
            } else if (nowTime < lastTurboTime)
            {
                ObscuredPrefs.SetInt("turboLocalTime", 0);
            } else
            {
                int dif = nowTime - lastTurboTime;
                // The duration is stored in minutes: 30 gives 1800 s, so a start 1801 s ago turns
                // turbo off.
                if (dif > ObscuredPrefs.GetInt("turboDuration")*60)
                {
                    ObscuredPrefs.SetBool("turbo", false);
                    TurboUpdate(false);
                }
                else
                {
                    ObscuredPrefs.SetBool("turbo", true);
                    TurboUpdate(true);
                }
            }
        }
    }

    public void TurboUpdate(bool t)
    {
        // While turboState is on, ActivateTurbo shows no new video and UpdateInvoke grants nothing
        // new.
        turboState = t;
        if (t)
        {
            turboIcon.spriteName = "TurboOnICO";
        }
        else
        {
            turboIcon.spriteName = "TurboOffICO";
        }
    }

    public void ActivateTurbo()
    {
        if (ObscuredPrefs.GetBool("donateteturbo"))
        {
            return;
        }
        // Callbacks are registered before every attempt, so ad results reach this component.
        AppodealAds.Unity.Api.Appodeal.setRewardedVideoCallbacks(this);
        if (AppodealAds.Unity.Api.Appodeal.isLoaded(AppodealAds.Unity.Api.Appodeal.REWARDED_VIDEO))
        {
            // If a reward is still pending or turbo is running, the help animation plays instead
            // of another video.
            if (!videoShown && !turboState)
            {
                GoogleAnalyticsV3.instance.LogEvent(new EventHitBuilder().SetEventCategory("MainMenu").SetEventAction("Turbo").SetEventLabel("ShowVideo"));
                AppodealAds.Unity.Api.Appodeal.show(AppodealAds.Unity.Api.Appodeal.REWARDED_VIDEO, "turbo");
            }
            else
            {
                mn.turboHelp.GetComponent<UILabel>().text = Localization.Get("TurboHelp");
                mn.turboHelp.Play("TurboHelp");
                GoogleAnalyticsV3.instance.LogEvent(new EventHitBuilder().SetEventCategory("MainMenu").SetEventAction("Turbo").SetEventLabel("ButtonDisabled"));
            }
        }
        else
        {
            // When nothing is loaded, the tap only requests caching; a later tap can then show the
            // video.
            AppodealAds.Unity.Api.Appodeal.cache(AppodealAds.Unity.Api.Appodeal.REWARDED_VIDEO);
        }
    }

    public void onRewardedVideoLoaded()
    {
    }

    public void onRewardedVideoFailedToLoad()
    {
        print("onRewardedVideoFailedToLoad");
    }

    public void onRewardedVideoShown()
    {
        print("onRewardedVideoShown");
    }

    public void onRewardedVideoClosed(bool finished)
    {
    }

    public void onRewardedVideoFinished(int amount, string name)
    {
        // Only a completed "turbo" placement reward of amount 1 counts, and the grant itself waits
        // for the next UpdateInvoke tick.
        if (name == "turbo" && amount==1)
        {
            videoShown = true;
            GoogleAnalyticsV3.instance.LogEvent(new EventHitBuilder().SetEventCategory("MainMenu").SetEventAction("Turbo").SetEventLabel("VideoShown"));
        }
    }
}
