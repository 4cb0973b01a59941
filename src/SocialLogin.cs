/*
 * Signs the local user in through Google Play Games at startup and keeps the result on a singleton
 * that persists across scenes. Start configures the platform to request a server auth code and an
 * ID token, activates it, then authenticates. On success the server auth code is stored in
 * AuthCode; on failure AuthFalse is set. GameCenterSignIn runs the same authentication without
 * fetching a code. Progress is also appended to a private debug string.
 */
using UnityEngine;

using GooglePlayGames;
using GooglePlayGames.BasicApi;
using System;

public class SocialLogin : MonoBehaviour
{
	public static SocialLogin instance;

	public string AuthCode;

	public bool AuthFalse;

    string debug = string.Empty;

    void Awake()
	{
        // The last instance to wake wins; DontDestroyOnLoad keeps it alive across scene loads so
        // AuthCode stays reachable.
        instance = this;
		DontDestroyOnLoad(this);
	}

	void Start()
	{
        PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder()
            .RequestServerAuthCode(/* forceRefresh = */ false)
            .RequestIdToken()
            .Build();
        // The configuration must be initialised before Activate, and Activate must run before
        // Social.localUser is used in GoogleSignIn.
        PlayGamesPlatform.InitializeInstance(config);
        PlayGamesPlatform.DebugLogEnabled = false;
        // Activate the Google Play Games platform
        PlayGamesPlatform.Activate();

        GoogleSignIn();
    }

	public void GoogleSignIn()
	{
		Social.localUser.Authenticate((bool success) => {


			if (success) 
			{
                Debug.Log("Auth was a success! " + Social.localUser.id);
                debug = "Auth was a success! "+ Social.localUser.id;

                // The fetch is guarded, so a failure is logged and AuthCode keeps its previous
                // value.
                try
                {
                    AuthCode = PlayGamesPlatform.Instance.GetServerAuthCode();
                    Debug.Log("AuthCode received");
                    debug = debug + "\nAuthCode: " + AuthCode;
                }
                catch (Exception error)
                {
                    Debug.Log("Error Getting Id Token: " + error.Message);
                    debug = debug + "\nError Getting Id Token: " + error.Message;
                }
            } 
			else
            {
				AuthFalse = true;
				print("Auth False");
                debug = debug + "Auth False";
            }


		});
	}

    public void GameCenterSignIn()
	{
		// Uses the same Social API call as GoogleSignIn; which backend answers depends on the
		// platform that is active.
		Social.localUser.Authenticate((bool success) => {

			if (success) 
			{
                Debug.Log("Auth was a success! "+Social.localUser.id);
                debug = debug + "Auth was a success! " + Social.localUser.id;
            }
			else
            {
				print("Auth False");
                debug = debug + "Auth False";
            }


		});
	}
}
