/*
 * Rewards a player for joining a VK community group. Once buttonHit is set and the user is logged
 * in to VK, Update sends a groups.join call a single time. A response of 1 leads to end, which
 * runs a PlayFab cloud script. On success, that script's callback stores the reward flag, adds
 * 5000 to the saved currency and refreshes the menu display.
 */
using UnityEngine;
using com.playGenesis.VkUnityPlugin;
using CodeStage.AntiCheat;
using CodeStage.AntiCheat.ObscuredTypes;
using PlayFab;
using PlayFab.ClientModels;

public class podpis : MonoBehaviour
{
    public Menu mn;
    public VkApi vkapi;
    public GameObject VK;
    public bool buttonHit;
    /// <summary>
    /// Ensures the join request is sent only once per component lifetime, even while a reply is
    /// still pending.
    /// </summary>
    ObscuredBool inVk = false;
    ObscuredBool podpiska = false;

    void Start()
    {
        vkapi = VkApi.VkApiInstance;
        // Read from obscured prefs only at start, so a player who was already rewarded does not
        // trigger the join request.
        podpiska = ObscuredPrefs.GetBool("podpiskaNew");
    }

    public void Login()
    {
        vkapi.Login();
    }

    void Update()
    {
        if(buttonHit)
        {
            if (!podpiska && vkapi.isUserLoggedIn && !inVk)
            {
                PublicPodpis();
                inVk = true;
            }
        }
       
    }

    void PublicPodpis()
    {
        string m = "groups.join?group_id=155307748";
        vkapi.Call(m, RecpHandler);

    }

    void RecpHandler(VkResponseRaw e, object s)
    {
        // An API error is only printed. inVk stays true, so there is no retry in this session.
        if (e.ei != null)
        {
            print(e.ei.error_msg);
        }
        else
        {
            var N = SimpleJSON.JSON.Parse(e.text);
            // Any response value other than 1 gives no reward.
            int id = N["response"].AsInt;
            if (id == 1)
            {
                end();
            }
        }

    }

    void end()
    {
        // The flag is checked again, so a reward already stored or a missing PlayFab login stops
        // the cloud call. Local currency changes only in the success callback.
        if(!ObscuredPrefs.GetBool("podpiskaNew") && PlayFabClientAPI.IsClientLoggedIn())
        {
            var request = new ExecuteCloudScriptRequest { FunctionName = "PodpiskaNewGet" };
            PlayFabClientAPI.ExecuteCloudScript(request, (result) =>
            {
                ObscuredPrefs.SetBool("podpiskaNew", true);
                ObscuredPrefs.SetInt("rcount", ObscuredPrefs.GetInt("rcount") + 5000);
                VK.SetActive(false);
                mn.moneyUpdate();
                mn.moneyAddAnimation.GetComponent<UILabel>().text = "+5000";
                mn.moneyAddAnimation.Play("MoneyAdd");
                GoogleAnalyticsV3.instance.LogEvent(new EventHitBuilder().SetEventCategory("MainMenu").SetEventAction("VK").SetEventLabel("Success"));
            }, (error) => Debug.Log(error.ErrorMessage));
        }
    }
}
