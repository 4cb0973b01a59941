using System;
using System.Collections;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using CodeStage.AntiCheat.Storage;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Purchasing;
using UnityEngine.SocialPlatforms;
using PlayFab;
using PlayFab.ClientModels;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using UnityEngine.Advertisements;
using AppodealAds.Unity.Api;
using AppodealAds.Unity.Common;
using UnityEngine.Audio;
using GoogleMobileAds.Api;
using System.Text.RegularExpressions;

public class Intro : MonoBehaviour 
{
	public GoogleAnalyticsV3 googleAnalytics;
	public GameObject cheat;
	public GameObject skipButton, question, accountNotFound, accountAlreadyClaimed;
	public UILabel progressLabel, skipButtonText;
	public UISlider progressBar;
	public bool loginStarted;
	public float googleTimeout = 5f;
	public float progressLoading, progressGoogle, progressPlayer;
	private bool allowSceneActivation;
	string debug = string.Empty;
	private ObscuredBool hackDetected = false;

	void Start()
	{	
		if(IsAppInstalled("org.sbtools.gamehack")){hackDetected = true;}
		if(IsAppInstalled("catch_.me_.if_.you_.can_")){hackDetected = true;}
		if(IsAppInstalled("cn.mc1.sq")){hackDetected = true;}
		if(IsAppInstalled("cn.lm.sq")){hackDetected = true;}
		if(IsAppInstalled("cn.mm.gk")){hackDetected = true;}
		if(IsAppInstalled("org.cheatengine.cegui")){hackDetected = true;}
		if(hackDetected)
		{
			cheat.SetActive(true);
		}
		if(!ObscuredPrefs.HasKey("udid")){ObscuredPrefs.SetString("udid", SystemInfo.deviceUniqueIdentifier);}
		ObscuredBool isFirstPlay = ObscuredPrefs.GetBool("fp");
		if(!isFirstPlay)
		{
			ObscuredPrefs.SetInt("rcount", 0);
			ObscuredPrefs.SetBool("fp", true);
			ObscuredPrefs.SetBool("vaz2106skin0", true);
			ObscuredPrefs.SetInt("selectedCar", 0);
			ObscuredPrefs.SetInt("upravlenie", 1);
			ObscuredPrefs.SetInt("quality", 1);
			ObscuredPrefs.SetBool("turbo", false);
		}
		var lang = ObscuredPrefs.GetString("lang", string.Empty);
		if(lang == string.Empty)
		{
			if(Application.systemLanguage == SystemLanguage.Russian){ObscuredPrefs.SetString("lang", "Russian");}else{ObscuredPrefs.SetString("lang", "English");}
		}
		if(ObscuredPrefs.GetInt("exitmode3") > 0)
		{
			long date = ObscuredPrefs.GetLong("resetmode3");
			if (DateTime.Now > (DateTime.FromBinary(date)))
			{
				ObscuredPrefs.SetInt("exitmode3", ObscuredPrefs.GetInt("exitmode3") - 1);
				ObscuredPrefs.SetLong("resetmode3", DateTime.Now.AddDays (1).ToBinary ());
			}
		}
		int quality = ObscuredPrefs.GetInt("quality", 1);
		QualitySettings.SetQualityLevel(quality, true);
		string id = "YOUR_APPODEAL_APP_KEY";
		Appodeal.disableNetwork("startapp");
		Appodeal.disableNetwork("inmobi");
		Appodeal.disableNetwork("facebook");
		Appodeal.disableNetwork("mmedia");
		Appodeal.disableNetwork("ogury");
		Appodeal.disableNetwork("mobvista");
		if(ObscuredPrefs.GetBool("donateadsoff"))
		{
			Appodeal.initialize(id, Appodeal.NON_SKIPPABLE_VIDEO);
		}
		else
		{
			Appodeal.initialize(id, Appodeal.NON_SKIPPABLE_VIDEO | Appodeal.INTERSTITIAL);
		}
		if(ObscuredPrefs.GetBool("tazskin0", false))
		{
			ObscuredPrefs.SetBool("tazskin0", false);
			ObscuredPrefs.SetBool("tazskin1", false);
			ObscuredPrefs.SetBool("tazskin2", false);
			ObscuredPrefs.SetInt("selectedCar", 0);
		}
		if(ObscuredPrefs.GetString("googleId") != string.Empty || ObscuredPrefs.GetString("gamecenterId") != string.Empty)
		{
			googleTimeout = 8f;
		}
		Invoke("IntroQuit", 1f);
	}

	void Update()
	{
		float percent = (progressGoogle + progressLoading + progressPlayer) / 3;
		progressBar.value = percent;
		if(percent == 1)
		{
			allowSceneActivation = true;
		}
		#if UNITY_ANDROID
			GoogleUpdate();
		#endif
		
		#if UNITY_IOS
				GameCenterUpdate();
		#endif
	}
	
	void GoogleUpdate()
	{
		
		if (!loginStarted && Mathf.Approximately(progressLoading, 1))
		{
			progressLabel.text = Localization.Get("LoadingGoogle");
			if(Social.localUser.authenticated)
			{
				debug = "Loading Google";
				progressGoogle = 0.5f;
				if(!string.IsNullOrEmpty(SocialLogin.instance.AuthCode))
				{
					debug += "\nGoogle Loaded";
					progressGoogle = 1;
				}
			}
			else
			{
				debug = "Not Loading Google";
				if(SocialLogin.instance.AuthFalse && ObscuredPrefs.GetString("googleId") == string.Empty)
				{
					progressLabel.text = Localization.Get("LoadingGoogleFalse");
					progressGoogle = 1;
					googleTimeout = 0;
				}
			}
			googleTimeout = googleTimeout - Time.deltaTime;
			if(googleTimeout <= 0)
			{
				if(progressGoogle == 0)
				{
					skipButtonText.text = Localization.Get("LoadingGoogleFail");
					skipButton.SetActive(true);
				}
				if(progressGoogle == 0.5f)
				{
					accountNotFound.SetActive(true);
					accountNotFound.GetComponent<UILabel>().text = Localization.Get("LoadingGoogleAuthFail");
				}
			}
			if(progressGoogle == 1)
			{
				skipButton.SetActive(false);
				loginStarted = true;
				PlayfabLogin();
			}
		}
	}
	
	void GameCenterUpdate()
	{
		
		if (!loginStarted && Mathf.Approximately(progressLoading, 1))
		{
			progressLabel.text = Localization.Get("LoadingGameCenter");
			if(Social.localUser.authenticated)
			{
				progressGoogle = 1;
			}
			else
			{
				if(SocialLogin.instance.AuthFalse && ObscuredPrefs.GetString("gamecenterId") == string.Empty)
				{
					progressGoogle = 1;
					googleTimeout = 0;
				}
			}
			googleTimeout = googleTimeout - Time.deltaTime;
			if(googleTimeout <= 0 && progressGoogle == 0)
			{
				skipButtonText.text = Localization.Get("LoadingGameCenterFail");
				skipButton.SetActive(true);
			}
			if(progressGoogle == 1)
			{
				skipButton.SetActive(false);
				loginStarted = true;
				PlayfabLogin();
			}
		}
	}

	public void SkipGoogle()
	{
		progressGoogle = 1;
		skipButton.SetActive(false);
	}
	public void SkipLink()
	{
		progressGoogle = 1;
		accountAlreadyClaimed.SetActive(false);
		ObscuredPrefs.DeleteKey("googleId");
		PlayGamesPlatform.Instance.SignOut();
		LoginWithAndroidId();
	}
	void AskQuestion()
	{
		question.SetActive(true);
		question.GetComponent<UILabel>().text = Localization.Get("LoginLinkQuastionGoogle");
	}
	public void GoogleYes()
	{
		progressLabel.gameObject.SetActive(true);
		question.SetActive(false);
		LoginWithGoogle();
	}
	public void GoogleNo()
	{
		progressLabel.gameObject.SetActive(true);
		question.SetActive(false);
		LoginWithAndroidId();
	}
	public void Exit()
	{
		Application.Quit();
	}

	void IntroQuit()
	{
		if(hackDetected)
		{
			googleAnalytics.LogEvent(new EventHitBuilder().SetEventCategory("Application").SetEventAction("Cheat"));
			Application.Quit();
			return;
		}
		googleAnalytics.LogEvent(new EventHitBuilder().SetEventCategory("Application").SetEventAction("Start"));
		StartCoroutine(LevelCoroutine(a => allowSceneActivation = a));
	}
	
	private IEnumerator LevelCoroutine(Action<bool> callback)
	{
		yield return null;
		var ao = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync("Garage");
		while (!ao.isDone)
		{
			ao.allowSceneActivation = allowSceneActivation;
			progressLoading = Mathf.Clamp01(ao.progress / 0.9f);
			yield return progressLoading;
		}
	}

	public bool IsAppInstalled (string bundleID){
		AndroidJavaClass up = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject ca = up.GetStatic<AndroidJavaObject>("currentActivity");  
		AndroidJavaObject packageManager = ca.Call<AndroidJavaObject>("getPackageManager"); 
		Debug.Log("********LaunchOtherApp "); 
		AndroidJavaObject launchIntent = null;
		try{
			launchIntent = packageManager.Call<AndroidJavaObject> ("getLaunchIntentForPackage", bundleID);
		}catch (Exception ex) { 
	   	   Debug.Log("exception"+ex.Message);
		}
		if (launchIntent == null)
			return false;
		else
			return true;
	}

	public void PlayfabLogin()
	{
		PlayFabSettings.TitleId = "YOUR_PLAYFAB_TITLE_ID";
		#if UNITY_IOS
			LoginWithGameCenter();
		#else
		if(Social.localUser.authenticated)
		{
			if(string.IsNullOrEmpty(SocialLogin.instance.AuthCode))
			{
				accountNotFound.SetActive(true);
				accountNotFound.GetComponent<UILabel>().text = Localization.Get("LoadingGoogleAuthFail");
				SocialLogin.instance.GoogleSignIn();
				Invoke("PlayfabLogin", 3);
			}
			else
			{
				if(ObscuredPrefs.GetString("googleId") != string.Empty)
				{
					LoginWithGoogle();
				}
				else
				{
					AskQuestion();
				}
			}
		}
		else
		{
			LoginWithAndroidId();
		}
		#endif
	}

	void LoginWithGoogle()
	{
		#if UNITY_ANDROID
		LoginWithGoogleAccountRequest requestGoogle = new LoginWithGoogleAccountRequest
		{
			TitleId = PlayFabSettings.TitleId,
			CreateAccount = false,
			ServerAuthCode = SocialLogin.instance.AuthCode
		};
		PlayFabClientAPI.LoginWithGoogleAccount(requestGoogle, result =>
		{
			ObscuredPrefs.SetString("googleId", Social.localUser.id);
			GetDataFromPlayfab(result);
		}, (error =>
		{
			if(error.Error == PlayFabErrorCode.AccountNotFound)
			{
				ObscuredPrefs.DeleteKey("googleId");
				progressLabel.text = Localization.Get("LoadingGoogleAccountNotFound");
				accountNotFound.SetActive(true);
			}
			else if(error.Error == PlayFabErrorCode.InvalidGoogleToken || error.Error == PlayFabErrorCode.InvalidParams)
			{
				progressLabel.text = Localization.Get("LoadingInvalidGoogleToken");
			}
			else
			{
				OnPlayfabError(error);
			}
		}));
		#endif
	}

	void LoginWithAndroidId()
	{
		#if UNITY_ANDROID
		PlayFabClientAPI.LoginWithAndroidDeviceID(new LoginWithAndroidDeviceIDRequest
		{
			AndroidDevice = SystemInfo.deviceModel,
			AndroidDeviceId = ObscuredPrefs.GetString("udid", SystemInfo.deviceUniqueIdentifier),
			OS = SystemInfo.operatingSystem,
			CreateAccount = true,
			TitleId = PlayFabSettings.TitleId
		}, result =>
		{
			if(ObscuredPrefs.GetString("googleId") == string.Empty && Social.localUser.authenticated && !string.IsNullOrEmpty(SocialLogin.instance.AuthCode))
			{
				Debug.Log ("Start linking google.");
				progressLabel.text = Localization.Get("LoadingGoogleLinking");
				LinkGoogleAccountRequest googleRequest = new LinkGoogleAccountRequest
				{
					ServerAuthCode = SocialLogin.instance.AuthCode
				};
				PlayFabClientAPI.LinkGoogleAccount(googleRequest, linkResult =>
				{
					progressLabel.text = Localization.Get("LoadingGoogleUnlinking");
					ObscuredPrefs.SetString("googleId", Social.localUser.id);
					UnlinkAndroidDeviceIDRequest requestIDUnlink = new UnlinkAndroidDeviceIDRequest
					{
						AndroidDeviceId = ObscuredPrefs.GetString("udid", SystemInfo.deviceUniqueIdentifier)
					};
					PlayFabClientAPI.UnlinkAndroidDeviceID(requestIDUnlink, unlinkResult =>
					{
						ObscuredPrefs.DeleteKey("udid");
						GetDataFromPlayfab(result);
					}, OnPlayfabError);
				}, (error =>
				{
					if(error.Error == PlayFabErrorCode.LinkedAccountAlreadyClaimed)
					{
						accountAlreadyClaimed.SetActive(true);
					}
					else if(error.Error == PlayFabErrorCode.AccountAlreadyLinked)
					{
						progressLabel.text = Localization.Get("LoadingAccountAlreadyLinked");
						ObscuredPrefs.SetBool("AccountAlreadyLinked", true);
						GetDataFromPlayfab(result);
					}
					else
					{
						OnPlayfabError(error);
					}
				}));
			}
			else
			{
				GetDataFromPlayfab(result);
			}
		}, OnPlayfabError);
		#endif
	}
	void LoginWithGameCenter()
	{
		if(Social.localUser.authenticated)
		{
			LoginWithGameCenterRequest requestGameCenter = new LoginWithGameCenterRequest
			{
				TitleId = PlayFabSettings.TitleId,
				CreateAccount = false,
				PlayerId = Social.localUser.id
			};
			PlayFabClientAPI.LoginWithGameCenter(requestGameCenter, result =>
			{
				ObscuredPrefs.SetString("gamecenterId", Social.localUser.id);
				GetDataFromPlayfab(result);
			}, (error =>
			{
				if(error.Error == PlayFabErrorCode.AccountNotFound)
				{
					ObscuredPrefs.DeleteKey("gamecenterId");
					LoginWithIOSId();
				}
				else if(error.Error == PlayFabErrorCode.InvalidParams)
				{
					progressLabel.text = Localization.Get("LoadingInvalidGameCenter");
				}
				else
				{
					OnPlayfabError(error);
				}
			}));
		}
		else
		{
			LoginWithIOSId();
		}
	}

	void LoginWithIOSId()
	{
		PlayFabClientAPI.LoginWithIOSDeviceID(new LoginWithIOSDeviceIDRequest()
		{
			DeviceId = ObscuredPrefs.GetString("udid", SystemInfo.deviceUniqueIdentifier),
			DeviceModel = SystemInfo.deviceModel,
			OS = SystemInfo.operatingSystem,
			CreateAccount = true,
			TitleId = PlayFabSettings.TitleId
		}, result =>
		{
			if(ObscuredPrefs.GetString("gamecenterId") == string.Empty && Social.localUser.authenticated)
			{
				Debug.Log ("Start linking gamecenter.");
				progressLabel.text = Localization.Get("LoadingGameCenterLinking");
				LinkGameCenterAccountRequest gameCentertRequest = new LinkGameCenterAccountRequest
				{
					GameCenterId = Social.localUser.id
				};
				PlayFabClientAPI.LinkGameCenterAccount(gameCentertRequest, linkResult =>
				{
					ObscuredPrefs.SetString("gamecenterId", Social.localUser.id);
					UnlinkIOSDeviceIDRequest requestIDUnlink = new UnlinkIOSDeviceIDRequest
					{
						DeviceId = ObscuredPrefs.GetString("udid", SystemInfo.deviceUniqueIdentifier)
					};
					PlayFabClientAPI.UnlinkIOSDeviceID(requestIDUnlink, unlinkResult =>
					{
						ObscuredPrefs.DeleteKey("udid");
					}, OnPlayfabError);
				}, OnPlayfabError);
			}
			GetDataFromPlayfab(result);
		}, OnPlayfabError);
	}
	void OnGetInfo(GetPlayerCombinedInfoResult result)
	{
		print(result.InfoResultPayload.PlayerProfile.TotalValueToDateInUSD);
	}

	void GetDataFromPlayfab(LoginResult result)
	{
		ObscuredPrefs.SetString("PlayFabId", result.PlayFabId);
		if (result.NewlyCreated)
		{
			ObscuredPrefs.DeleteKey("playerName");
			ObscuredPrefs.SetBool("NewlyCreated", true);
			GetPlayerData ();
		}
		else
		{
			GetPlayerData ();
			#if UNITY_ANDROID
				if (SystemInfo.deviceUniqueIdentifier != ObscuredPrefs.GetString("udid") && ObscuredPrefs.GetString("googleId") == string.Empty)
				{
					LinkAndroidDeviceIDRequest requestID = new LinkAndroidDeviceIDRequest
					{
						AndroidDeviceId = SystemInfo.deviceUniqueIdentifier,
						AndroidDevice = SystemInfo.deviceModel,
						OS = SystemInfo.operatingSystem
					};
					PlayFabClientAPI.LinkAndroidDeviceID(requestID, linkresult =>
					{
						ObscuredPrefs.SetString("udid", SystemInfo.deviceUniqueIdentifier);
					}, OnPlayfabError);
				}
			#endif
		}
	}

	void GetPlayerData()
	{
		progressPlayer = 0;
		List<string> stats = new List<string>{
			"totalbombtime",
			"totalcoins",
			"totaldistance",
			"totalraces",
			"totaltime",
			"totalturbo",
			"totalwins",
			"totalcop",
			"totalbandit",
			"totalGoals",
			"totalx2",
			"totalturbo",
			"totaldrift",
			"totalundefined",
				
			"monthbombtime",
			"monthcoins",
			"monthdistance",
			"monthraces",
			"monthtime",
			"monthwins",
			"monthcop",
			"monthbandit",
			"monthGoals",
			"monthdrift",
			"monthundefined"
		};
		GetPlayerStatisticsRequest pstatRequest = new GetPlayerStatisticsRequest
		{
			StatisticNames = stats
		};
		PlayFabClientAPI.GetPlayerStatistics (pstatRequest, pstatResult => 
		{
			progressPlayer += 0.2f;
			ObscuredPrefs.SetInt("monthbombtime", 0);
			ObscuredPrefs.SetInt("monthcoins", 0);
			ObscuredPrefs.SetInt("monthdistance", 0);
			ObscuredPrefs.SetInt("monthraces", 0);
			ObscuredPrefs.SetInt("monthtime", 0);
			ObscuredPrefs.SetInt("monthwins", 0);
			ObscuredPrefs.SetInt("monthcop", 0);
			ObscuredPrefs.SetInt("monthbandit", 0);
			ObscuredPrefs.SetInt("monthGoals", 0);
			ObscuredPrefs.SetInt("monthdrift", 0);
			ObscuredPrefs.SetInt("monthundefined", 0);
			ObscuredPrefs.SetInt("totalbombtime", 0);
			ObscuredPrefs.SetInt("totalcoins", 0);
			ObscuredPrefs.SetInt("totaldistance", 0);
			ObscuredPrefs.SetInt("totalraces", 0);
			ObscuredPrefs.SetInt("totaltime", 0);
			ObscuredPrefs.SetInt("totalwins", 0);
			ObscuredPrefs.SetInt("totalcop", 0);
			ObscuredPrefs.SetInt("totalbandit", 0);
			ObscuredPrefs.SetInt("totalGoals", 0);
			ObscuredPrefs.SetInt("totaldrift", 0);
			ObscuredPrefs.SetInt("totalundefined", 0);
			ObscuredPrefs.SetInt("totalturbo", 0);
			ObscuredPrefs.SetInt("totalx2", 0);
			foreach (var eachStat in pstatResult.Statistics)
			{
				ObscuredPrefs.SetInt(eachStat.StatisticName, eachStat.Value);
			}
		}, OnPlayfabError);
		
		GetAccountInfoRequest getaccreq = new GetAccountInfoRequest
		{
		};
		PlayFabClientAPI.GetAccountInfo (getaccreq, getaccres =>
		{
			GetOffer();
			GetPlayerItems();
			progressPlayer += 0.2f;
			progressLabel.text = Localization.Get("LoadingName") + getaccres.AccountInfo.TitleInfo.DisplayName;
			string name = getaccres.AccountInfo.TitleInfo.DisplayName;
			if(string.IsNullOrEmpty(name))
			{
				name = ObscuredPrefs.GetString("PlayFabId");
			}
			else
			{
				string nameFix = Regex.Replace(name, @"([^a-zA-ZА-Яа-яёЁ0-9 {}|\[\]\-_()@#$\.]*)", string.Empty);
				if(ObscuredPrefs.GetBool("nickcolor"))
				{
					while(nameFix != Regex.Replace(nameFix, @"(\[\w{1,5}\])|(\[\/\w{1}\])|(\[\w{7,}\])", string.Empty))
					{
						nameFix = Regex.Replace(nameFix, @"(\[\w{1,5}\])|(\[\/\w{1}\])|(\[\w{7,}\])", string.Empty);
					}
				}
				if(nameFix != name)
				{
					print("New name " + nameFix);
					name = getaccres.AccountInfo.PlayFabId;
					UpdateUserTitleDisplayNameRequest updateRequest = new UpdateUserTitleDisplayNameRequest();
					updateRequest.DisplayName = name;
					PlayFabClientAPI.UpdateUserTitleDisplayName(updateRequest, updateResult => 
					{
						
					}, OnPlayfabError);
				}
			}
			if(string.IsNullOrEmpty(name))
			{
				name = ObscuredPrefs.GetString("PlayFabId");
			}
			if(ObscuredPrefs.GetBool("nickbold"))
			{
				name = "[b]" + name + "[/b]";
			}
			if(ObscuredPrefs.GetBool("nickunderline"))
			{
				name = "[u]" + name + "[/u]";
			}
			if(ObscuredPrefs.GetBool("nickitalic"))
			{
				name = "[i]" + name + "[/i]";
			}
			ObscuredPrefs.SetString("playerName", name);
		}, OnPlayfabError);
		GetUserDataRequest request = new GetUserDataRequest();
		PlayFabClientAPI.GetUserData(request, result =>
		{
			progressPlayer += 0.2f;
			if(result.Data.ContainsKey ("podpiskaNew"))
			{
				ObscuredPrefs.SetBool("podpiskaNew", Convert.ToBoolean(result.Data ["podpiskaNew"].Value));
			}
			else
			{
				ObscuredPrefs.SetBool("podpiskaNew", false);
			}
			if(result.Data.ContainsKey ("EasterCarGot"))
			{
				ObscuredPrefs.SetBool("EasterCarGot", Convert.ToBoolean(result.Data ["EasterCarGot"].Value));
			}
			else
			{
				ObscuredPrefs.SetBool("EasterCarGot", false);
			}
			if(result.Data.ContainsKey ("clan"))
			{
				ObscuredPrefs.SetBool("inClan", true);
				ObscuredPrefs.SetString("clanId", result.Data["clan"].Value);
			}
			else
			{
				ObscuredPrefs.SetBool("inClan", false);
				ObscuredPrefs.DeleteKey("clanId");
			}
			if(result.Data.ContainsKey ("isModerator"))
			{
				ObscuredPrefs.SetBool("isModerator", Convert.ToBoolean(result.Data["isModerator"].Value));
			}
			else
			{
				ObscuredPrefs.SetBool("isModerator", false);
			}
		}, OnPlayfabError);
	}

	void GetPlayerItems ()
	{
		GetUserInventoryRequest request = new GetUserInventoryRequest();
		PlayFabClientAPI.GetUserInventory(request, result => 
		{
			int i;
			progressPlayer += 0.2f;
			ObscuredPrefs.SetBool("donateadsoff", false);
			ObscuredPrefs.SetBool("donateteturbo", false);
			ObscuredPrefs.SetBool("donateadsbundle", false);
			ObscuredPrefs.SetBool("donatemoney100", false);
			ObscuredPrefs.SetBool("donatemoney250", false);
			ObscuredPrefs.SetBool("donatemoney500", false);
			ObscuredPrefs.SetBool("donatepistons100", false);
			ObscuredPrefs.SetBool("donatepistons250", false);
			ObscuredPrefs.SetBool("nickbold", false);
			ObscuredPrefs.SetBool("nickunderline", false);
			ObscuredPrefs.SetBool("nickitalic", false);
			ObscuredPrefs.SetBool("nickcolor", false);
			ObscuredPrefs.SetBool("allplates", false);
			for(i = 0; i <= 12; i++)
			{
				ObscuredPrefs.DeleteKey("vaz2106skin" + (i + 1));
				ObscuredPrefs.DeleteKey("ladaprioraskin" + (i));
				ObscuredPrefs.DeleteKey("gaz21skin" + (i));
				ObscuredPrefs.DeleteKey("moskvichskin" + (i));
				ObscuredPrefs.DeleteKey("vaz2114skin" + (i));
				ObscuredPrefs.DeleteKey("niva2121skin" + (i));
				ObscuredPrefs.DeleteKey("ladavestaskin" + (i));
				ObscuredPrefs.DeleteKey("gaz24skin" + (i));
				ObscuredPrefs.DeleteKey("vaz2107skin" + (i));
				ObscuredPrefs.DeleteKey("vaz2104skin" + (i));
				ObscuredPrefs.DeleteKey("vaz21099skin" + (i));
				ObscuredPrefs.DeleteKey("vaz2101skin" + (i));
				ObscuredPrefs.DeleteKey("vaz1111skin" + (i));
				ObscuredPrefs.DeleteKey("vaz2110skin" + (i));
				ObscuredPrefs.DeleteKey("vaz2112skin" + (i));
				ObscuredPrefs.DeleteKey("marussiaskin" + (i));
				ObscuredPrefs.DeleteKey("gaz3102skin" + (i));
			}
			foreach (var item in result.Inventory)
			{
				ObscuredPrefs.SetBool(item.ItemId, true);
			}
			ObscuredPrefs.SetInt("rcount", result.VirtualCurrency["RU"]);
			ObscuredPrefs.SetInt("gemcount", result.VirtualCurrency["GM"]);
		}, OnPlayfabError);
	}
	void GetOffer()
	{
		var request = new ExecuteCloudScriptRequest()
		{
			FunctionName = "GetOffer"
		};
		PlayFabClientAPI.ExecuteCloudScript(request, result => 
		{
			progressPlayer += 0.2f;
			ObscuredPrefs.SetString("Offer", result.FunctionResult.ToString());
			print(result.FunctionResult.ToString());
		}, OnPlayfabError);
	}

	void OnPlayfabError(PlayFabError error)
	{
		Debug.Log(error.Error + " : " + error.ErrorMessage);
		if (error.Error == PlayFabErrorCode.AccountBanned)
		{
			progressLabel.text = string.Format(Localization.Get("LoadingBanned"), ObscuredPrefs.GetString("playerName") != string.Empty ? ObscuredPrefs.GetString("playerName") : ObscuredPrefs.GetString("PlayFabId"));
		}
		if (error.Error == PlayFabErrorCode.ServiceUnavailable || error.Error == PlayFabErrorCode.InternalServerError)
		{
			progressLabel.text = Localization.Get("LoadingInternalServerError");
			Invoke("PlayfabLogin", 3);
		}
	}

}
