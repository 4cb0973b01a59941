/*
 * Runs the main menu scene. It logs the player into PlayFab, trying Google first, then the Android
 * device id, with Game Center and iOS device id variants also present. After login it copies the
 * server's statistics, inventory, currency balances and user data into ObscuredPrefs, and it
 * connects to Photon so friend presence can be looked up. The friends list, name chooser, clan
 * screens, daily check-in rewards, store and timed offers all read and update those prefs. Nearly
 * every step is an asynchronous PlayFab call with a success callback and an error callback, and
 * most errors end up in OnPlayfabError. Real-money purchases go through Unity IAP, and their
 * Google Play receipts are validated by PlayFab.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using SimpleJSON;
using UnityEngine.Purchasing;
using Assets.Scripts;
using Clans = Assets.Scripts.Clans;

/// <summary>
/// Expects a Menu component on the same GameObject, because Start fetches it and many screens
/// toggle its panels. Implementing IStoreListener lets Unity IAP report back into this object
/// through OnInitialized, OnInitializeFailed, ProcessPurchase and OnPurchaseFailed.
/// </summary>
public class PhotonMenu : MonoBehaviour, IStoreListener
{
    /// <summary>
    /// Both IAP handles are static, so they outlive this component when the scene reloads.
    /// IsInitialized needs both to be set before any purchase is attempted.
    /// </summary>
    private static IStoreController m_StoreController;          // The Unity Purchasing system.
    private static IExtensionProvider m_StoreExtensionProvider; // The store-specific Purchasing subsystems.

    /// <summary>
    /// Static, so it counts every Start of this menu during the process, not per instance. The
    /// popup offer in Start only appears when the count is exactly 2. That is the second time the
    /// menu is entered, and never again in that run.
    /// </summary>
    private static int timesEnter = 0;

    /// <summary>
    /// Appears as "v" plus this value on the version label. Connect adds 1.5 to it and uses the
    /// result as the Photon game version string. For example, 1.0 becomes "2.5", and only clients
    /// with the same string are grouped together by Photon.
    /// </summary>
    public float version;
    /// <summary>
    /// Copied into PlayFabSettings.TitleId at the start of PlayfabLogin, before any login request
    /// is built.
    /// </summary>
    public string titleId;

    public GameObject mainMenu, loadingMenu, topMenu, rewardsMenu, storeMenu, purchaseMenu, banMenu, friendsMenu, chooseName, moneyMenu,
                      turboMenu, helpMenu, help1, help2, restoreButton, offerMenu;
    public UIInput chooseNameInput;
    public UILabel chooseNameLabel, versionLabel, loadingLabel, banReasonLabel, banInfoLabel, purchaseTitle, purchaseDesc, purchaseBuy;
    public UISprite rewardIcon;

    private Menu mn;

    [Serializable]
    public class Store
    {
        public string name;
        /// <summary>
        /// Reference price. When it is greater than storePrice, the price label shows it struck
        /// through and the sale badge shows storePrice.
        /// </summary>
        public int price;
        public int iosprice;
        /// <summary>
        /// Starts with the inspector value and is overwritten by OnGetStoreItems from the PlayFab
        /// "Main" store. It is the price sent in PurchaseItem and compared with gemcount in
        /// PrepareToBuy.
        /// </summary>
        public int storePrice;
        /// <summary>
        /// A value of "RM" routes the item through Unity IAP and adds the localized PurchaseRub
        /// suffix to its labels. Any other value is sent to PlayFab as the VirtualCurrency code and
        /// used as the key into the store's VirtualCurrencyPrices.
        /// </summary>
        public string vc;
        public UILabel priceLbl;
        public GameObject sale;
        public UILabel saleLbl;
        /// <summary>
        /// Only read for "RM" items, where it chooses between registering a Consumable or a
        /// NonConsumable IAP product.
        /// </summary>
        public bool consumable;
    }
    public Store[] store;
    public GameObject storeOffer;

    [Serializable]
    public class Reward
    {
        public GameObject award, awardLine;
        public Animation awardAnim;
    }
    public Reward[] rewards;

    public GameObject nameNA;

    /// <summary>
    /// Set by PrepareToBuy. It is read by BuyProductID and by the analytics label in
    /// ProcessPurchase, so a purchase button only works after PrepareToBuy has chosen an item.
    /// </summary>
    private string itemToBuy;
    /// <summary>
    /// PlayFab ids taken from the friend list in GetFriends. FindFriends passes them to Photon once
    /// a connection exists.
    /// </summary>
    private string[] friendsToFind;
    [HideInInspector]
    public List<PlayFab.ClientModels.FriendInfo> friendsResult;
    public UIScrollView scrollFriends;
    public GameObject gridFriends, originalFriendCell, noFriends, friendRemove;
    public UILabel friendRemoveName;
    public UIButton friendRemoveButton;

    [Space(5)]
    [Header("Clans")]
    public GameObject clanMenu, clanLoading, clanMain, clanMember, gridMembers, originalMemberCell, originalMemberCellAdmin, clanCreate, clanJoin, clanWithdraw, clanLeave, 
                      clanDonate, clanKick, clanChangeCL, clanAdd, clanLevelUp, clanMemberLeave, clanMemberLevelUp, clanMemberArrowLeft, clanMemberArrowRight;
    public ClanError clanError;
    public UILabel clanJoinLabel, clanCreateTag, clanCreateName, clanJoinTag, clanMemberTitle, clanMemberMoney, clanDonateAmount, clanLevelUpInfo;
    public UISprite clanJoinSprite;
    public UIButton clanKickButton, clanChangeCLButton, clanAddButton, clanDiscardButton;
    /// <summary>
    /// Becomes true after the first GetUserClanInfo reply. From then on, OpenClansMenu rebuilds its
    /// screens from the clan prefs without asking the server again.
    /// </summary>
    private bool clanDataGot = false;
    /// <summary>
    /// Only matters for the clan leader. False lists pending applications and true lists members.
    /// AdminWatchMembers flips it, and OpenMemberMenu forces it to true when there are no pending
    /// applications.
    /// </summary>
    private bool adminWatchMembers = false;
    /// <summary>
    /// Polled every frame by Update. When it is true, Update clears it and closes the friends menu
    /// once.
    /// </summary>
    private bool thisInterstitialShown = false;

    /// <summary>
    /// Startup sequence: log in or refresh the inventory, show the name chooser for new accounts,
    /// refresh the top-bar widgets, then possibly show the timed offer. The login calls only start
    /// requests here, so their results arrive later through callbacks.
    /// </summary>
    void Start()
    {
        timesEnter++;

        mn = GetComponent<Menu>();

        versionLabel.text = "v" + version;
        // Stops PUN from joining the lobby automatically when Connect later opens a Photon
        // connection.
        PhotonNetwork.autoJoinLobby = false;

        // When a PlayFab session already exists, for example after returning to this scene, the
        // login chain is skipped and only inventory and balances are re-read.
        if (!PlayFab.PlayFabClientAPI.IsClientLoggedIn())
        {
            PlayfabLogin();
        }
        else
        {
            GetPlayerItems();
        }

        // The NewlyCreated flag is cleared inside OpenChooseNameMenu, so the chooser opens at most
        // once per flag set.
        if (ObscuredPrefs.GetBool("NewlyCreated"))
        {
            OpenChooseNameMenu();
        }

        // mn.VK is shown unless the podpiskaNew pref is true. GetPlayerData refreshes both when
        // the user data arrives from the server.
        mn.VK.SetActive(!ObscuredPrefs.GetBool("podpiskaNew"));

        mn.moneyUpdate();
        UpdateRewardIcon();

        restoreButton.SetActive(false);

        //show offer
        JSONNode data = JSON.Parse(ObscuredPrefs.GetString("Offer"));
        if (data["OfferName"].Value != string.Empty && timesEnter == 2)
        {
            double last = ObscuredPrefs.GetDouble("OfferLastShow");
            // Current UTC time in milliseconds since 1970-01-01, the same unit as OfferTime and
            // OfferLastShow.
            double tsNow = (System.DateTime.UtcNow.Subtract(new System.DateTime(1970, 1, 1))).TotalMilliseconds;
            double t24h = 86400000.0;
            double t48h = 172800000.0;
            double tsOfferTime = double.Parse(data["OfferTime"].Value);
            // Requires at least 24 hours since the last popup and less than 48 hours since
            // OfferTime. Example: OfferTime T, last shown at T+10h, now T+40h. Then T+34h < T+40h
            // and T+48h > T+40h, so the popup shows with 8 hours (28800 s) left.
            if (last + t24h < tsNow && tsOfferTime + t48h > tsNow)
            {
                offerMenu.SetActive(true);
                mainMenu.SetActive(false);

                ShowOffer(offerMenu.GetComponent<Offer>());
                // Offer.timeLeft is in seconds, so the remaining milliseconds are divided by 1000.
                offerMenu.GetComponent<Offer>().timeLeft = (float)((tsOfferTime + t48h - tsNow) / 1000.0);

                // Recording the show time makes the next popup wait at least 24 hours, because of
                // the first half of the check above.
                ObscuredPrefs.SetDouble("OfferLastShow", tsNow);
            }
        }
    }

    /// <summary>
    /// Fills the Offer widget according to the stored OfferName, switching icon groups and writing
    /// fixed quantity and price texts. An unrecognised name leaves the widget unchanged. The buy
    /// button is still rebound to BuyOffer in every case, and IAP initialization is requested.
    /// </summary>
    private void ShowOffer(Offer offer)
    {
        JSONNode data = JSON.Parse(ObscuredPrefs.GetString("Offer"));
        if (data["OfferName"].Value == "offer0")
        {
            offer.smallIcons.SetActive(true);
            offer.bigIcons.SetActive(false);
            offer.pistonsSmallIcon.SetActive(true);
            offer.pistonsMediumIcon.SetActive(false);
            offer.coinsSmallIcon.SetActive(true);
            offer.adsOffIcon.SetActive(true);
            offer.turboIcon.SetActive(false);
            offer.adsText.SetActive(false);

            offer.pistonsSmallText.text = "25";
            offer.coinsSmallText.text = "250 000";
            // The NGUI [s] tag strikes through the old price. Both prices are fixed numbers
            // followed by the localized PurchaseRub text.
            offer.oldPrice.text = "[s]250 " + Localization.Get("PurchaseRub");
            offer.newPrice.text = "75 " + Localization.Get("PurchaseRub");
        }
        if (data["OfferName"].Value == "offer1")
        {
            offer.smallIcons.SetActive(true);
            offer.bigIcons.SetActive(false);
            offer.pistonsSmallIcon.SetActive(true);
            offer.pistonsMediumIcon.SetActive(false);
            offer.coinsSmallIcon.SetActive(true);
            offer.adsOffIcon.SetActive(true);
            offer.turboIcon.SetActive(false);
            offer.adsText.SetActive(false);

            offer.pistonsSmallText.text = "50";
            offer.coinsSmallText.text = "500 000";

            offer.oldPrice.text = "[s]500 " + Localization.Get("PurchaseRub");
            offer.newPrice.text = "149 " + Localization.Get("PurchaseRub");
        }
        if (data["OfferName"].Value == "offer2noturbo")
        {
            offer.smallIcons.SetActive(true);
            offer.bigIcons.SetActive(false);
            offer.pistonsSmallIcon.SetActive(false);
            offer.pistonsMediumIcon.SetActive(true);
            offer.coinsSmallIcon.SetActive(true);
            offer.adsOffIcon.SetActive(true);
            offer.turboIcon.SetActive(false);
            offer.adsText.SetActive(false);

            offer.pistonsMediumText.text = "100";
            offer.coinsSmallText.text = "500 000";

            offer.oldPrice.text = "[s]650 " + Localization.Get("PurchaseRub");
            offer.newPrice.text = "249 " + Localization.Get("PurchaseRub");
        }
        if (data["OfferName"].Value == "offer2turbo")
        {
            offer.smallIcons.SetActive(true);
            offer.bigIcons.SetActive(false);
            offer.pistonsSmallIcon.SetActive(false);
            offer.pistonsMediumIcon.SetActive(true);
            offer.coinsSmallIcon.SetActive(true);
            offer.adsOffIcon.SetActive(false);
            offer.turboIcon.SetActive(true);
            offer.adsText.SetActive(true);

            offer.pistonsMediumText.text = "70";
            offer.coinsSmallText.text = "500 000";

            offer.oldPrice.text = "[s]600 " + Localization.Get("PurchaseRub");
            offer.newPrice.text = "229 " + Localization.Get("PurchaseRub");
        }
        if (data["OfferName"].Value == "offer3")
        {
            // offer3 uses the big icon group, so it switches off the small group as a whole
            // instead of setting each small icon.
            offer.smallIcons.SetActive(false);
            offer.bigIcons.SetActive(true);
            offer.pistonsBigIcon.SetActive(true);
            offer.coinsBigIcon.SetActive(true);
            offer.adsText.SetActive(true);

            offer.pistonsBigText.text = "300";
            offer.consBigText.text = "1 000 000";

            offer.oldPrice.text = "[s]1400 " + Localization.Get("PurchaseRub");
            offer.newPrice.text = "599 " + Localization.Get("PurchaseRub");
        }
        // onClick is cleared before BuyOffer is added, so showing the offer again in the store or
        // the popup does not stack several purchase handlers.
        EventDelegate buyDelegate = new EventDelegate(this, "BuyOffer");
        offer.buy.onClick.Clear();
        offer.buy.onClick.Add(buyDelegate);

        // IAPInitialize registers the current OfferName as a consumable product, which lets
        // BuyOffer find it. Once the store controller exists, the call returns without doing
        // anything.
        IAPInitialize();
    }

    public void CloseOffer()
    {
        // Returns from the Start popup to the main menu.
        offerMenu.SetActive(false);
        mainMenu.SetActive(true);
    }

    /// <summary>
    /// Closes the friends menu one frame after the flag is raised, by checking it each frame.
    /// </summary>
    void Update()
    {
        if (thisInterstitialShown)
        {
            thisInterstitialShown = false;
            _closeFriendsMenu();
        }
    }
    #region PlayfabLogin
    /// <summary>
    /// The Photon player name is the stored playerName, or the PlayFabId when that is empty. The
    /// Photon user id is always the PlayFabId, and that id is what ShowFriends later compares
    /// against the PlayFab friend list.
    /// </summary>
    public void Connect()
    {
        PhotonNetwork.playerName = ObscuredPrefs.GetString("playerName") != string.Empty ? ObscuredPrefs.GetString("playerName") : ObscuredPrefs.GetString("PlayFabId");
        PhotonNetwork.AuthValues = new AuthenticationValues() { UserId = ObscuredPrefs.GetString("PlayFabId") };
        // Send rates and the unreliable command limit are only set when a new connection is about
        // to be opened. An already connected session is left unchanged.
        if (!PhotonNetwork.connected)
        {
            PhotonNetwork.unreliableCommandsLimit = 5;
            PhotonNetwork.sendRate = 8;
            PhotonNetwork.sendRateOnSerialize = 8;
            // The game version string is version plus 1.5 converted to text. For example, 1.2
            // becomes "2.7".
            PhotonNetwork.ConnectUsingSettings((version + 1.5f).ToString()); // версия будет такой же, как в билде
        }
    }

    /// <summary>
    /// Tries Google login when the platform social user is authenticated, and otherwise goes
    /// straight to the Android device id. CreateAccount is false for Google, so a Google account
    /// with no PlayFab account falls back to the device id path, which creates an account and can
    /// link Google afterwards.
    /// </summary>
    public void PlayfabLogin()
    {
        PlayFab.PlayFabSettings.TitleId = titleId;

        if (Social.localUser.authenticated)
        {
            string authcode = SocialLogin.instance.AuthCode;
            // Without a server auth code there is nothing to send yet. The method starts Google
            // sign-in and calls itself again after 3 seconds, repeating until SocialLogin reports
            // a code.
            if (string.IsNullOrEmpty(authcode))
            {
                SocialLogin.instance.GoogleSignIn();
                Invoke("PlayfabLogin", 3f);
                return;
            }

            PlayFab.ClientModels.LoginWithGoogleAccountRequest request = new PlayFab.ClientModels.LoginWithGoogleAccountRequest()
            {
                TitleId = PlayFab.PlayFabSettings.TitleId,
                CreateAccount = false,
                ServerAuthCode = authcode
            };

            PlayFab.PlayFabClientAPI.LoginWithGoogleAccount(request,
            (PlayFab.ClientModels.LoginResult result) =>
            {
                GetDataFromPlayfab(result);
            },
            (PlayFab.PlayFabError error) =>
            {
                // googleId is deleted so that the device id login sees no stored link and tries to
                // link this Google account to the account it logs into.
                if (error.Error == PlayFab.PlayFabErrorCode.AccountNotFound) // Сначала входим на google аккаунт
                {
                    ObscuredPrefs.DeleteKey("googleId");
                    LoginWithAndroidId();
                }
                else if (error.Error == PlayFab.PlayFabErrorCode.InvalidGoogleToken || (error.Error == PlayFab.PlayFabErrorCode.InvalidParams)) { }
                else OnPlayfabError(error);
            });

        }
        else
            LoginWithAndroidId();
    }

    /// <summary>
    /// Logs in with the stored "udid" pref, or with the hardware id when no pref exists, and
    /// creates the account if needed. On success it may link Google to this account, then unlink
    /// the device id and forget it. GetDataFromPlayfab runs at once and does not wait for that
    /// linking.
    /// </summary>
    private void LoginWithAndroidId()
    {
        PlayFab.PlayFabClientAPI.LoginWithAndroidDeviceID(new PlayFab.ClientModels.LoginWithAndroidDeviceIDRequest()
        {
            AndroidDevice = SystemInfo.deviceModel,
            AndroidDeviceId = ObscuredPrefs.GetString("udid", SystemInfo.deviceUniqueIdentifier),
            OS = SystemInfo.operatingSystem,
            CreateAccount = true,
            TitleId = PlayFab.PlayFabSettings.TitleId
        }, (PlayFab.ClientModels.LoginResult result) =>
        {
            // Linking is only tried when no Google id is stored and the social user is signed in,
            // so it happens once per device until googleId is deleted again.
            if (ObscuredPrefs.GetString("googleId", string.Empty) == string.Empty && Social.localUser.authenticated)
            {
                PlayFab.ClientModels.LinkGoogleAccountRequest request = new PlayFab.ClientModels.LinkGoogleAccountRequest() { ServerAuthCode = SocialLogin.instance.AuthCode };
                PlayFab.PlayFabClientAPI.LinkGoogleAccount(request, (PlayFab.ClientModels.LinkGoogleAccountResult linkResult) =>
                {
                    ObscuredPrefs.SetString("googleId", Social.localUser.id);
                    // After Google is linked, the device id login is removed, so later sessions
                    // must come in through Google. Deleting udid afterwards lets
                    // GetDataFromPlayfab's device-linking check run again on the next login.
                    PlayFab.ClientModels.UnlinkAndroidDeviceIDRequest unlinkrequest = new PlayFab.ClientModels.UnlinkAndroidDeviceIDRequest() { AndroidDeviceId = ObscuredPrefs.GetString("udid", SystemInfo.deviceUniqueIdentifier) };
                    PlayFab.PlayFabClientAPI.UnlinkAndroidDeviceID(unlinkrequest, (PlayFab.ClientModels.UnlinkAndroidDeviceIDResult unlinkResult) =>
                    {
                        ObscuredPrefs.DeleteKey("udid");
                    }, OnPlayfabError);
                }, OnPlayfabError);
            }
            GetDataFromPlayfab(result);
        }, OnPlayfabError);
    }

    /// <summary>
    /// Game Center version of PlayfabLogin. It logs in by the Game Center player id, stores it on
    /// success, and on AccountNotFound clears the stored id and falls back to the iOS device id.
    /// </summary>
    private void LoginWithGameCenter()
    {
        if (Social.localUser.authenticated)
        {
            PlayFab.ClientModels.LoginWithGameCenterRequest request = new PlayFab.ClientModels.LoginWithGameCenterRequest()
            {
                TitleId = PlayFab.PlayFabSettings.TitleId,
                CreateAccount = false,
                PlayerId = Social.localUser.id
            };

            PlayFab.PlayFabClientAPI.LoginWithGameCenter(request, (PlayFab.ClientModels.LoginResult result) =>
            {
                ObscuredPrefs.SetString("gamecenterId", Social.localUser.id);
                GetDataFromPlayfab(result);
            },
            (PlayFab.PlayFabError error) =>
            {
                if (error.Error == PlayFab.PlayFabErrorCode.AccountNotFound)
                {
                    ObscuredPrefs.DeleteKey("gamecenterId");
                    LoginWithIOSId();
                }
                else if (error.Error == PlayFab.PlayFabErrorCode.InvalidParams) { }
                else OnPlayfabError(error);
            });
        }
        else
            LoginWithIOSId();
    }

    /// <summary>
    /// iOS device id login with account creation. Like the Android path, it links Game Center once
    /// when none is stored, then unlinks the device id and deletes udid.
    /// </summary>
    private void LoginWithIOSId()
    {
        PlayFab.PlayFabClientAPI.LoginWithIOSDeviceID(new PlayFab.ClientModels.LoginWithIOSDeviceIDRequest()
        {
            DeviceId = ObscuredPrefs.GetString("udid", SystemInfo.deviceUniqueIdentifier),
            DeviceModel = SystemInfo.deviceModel,
            OS = SystemInfo.operatingSystem,
            CreateAccount = true,
            TitleId = PlayFab.PlayFabSettings.TitleId
        }, (PlayFab.ClientModels.LoginResult result) =>
        {
            if (ObscuredPrefs.GetString("gamecenterId", string.Empty) == string.Empty && Social.localUser.authenticated)
            {
                PlayFab.ClientModels.LinkGameCenterAccountRequest request = new PlayFab.ClientModels.LinkGameCenterAccountRequest() { GameCenterId = Social.localUser.id };
                PlayFab.PlayFabClientAPI.LinkGameCenterAccount(request, (PlayFab.ClientModels.LinkGameCenterAccountResult linkResult) =>
                {
                    ObscuredPrefs.SetString("gamecenterId", Social.localUser.id);
                    PlayFab.ClientModels.UnlinkIOSDeviceIDRequest unlinkrequest = new PlayFab.ClientModels.UnlinkIOSDeviceIDRequest() { DeviceId = ObscuredPrefs.GetString("udid", SystemInfo.deviceUniqueIdentifier) };

                    PlayFab.PlayFabClientAPI.UnlinkIOSDeviceID(unlinkrequest, (PlayFab.ClientModels.UnlinkIOSDeviceIDResult unlinkResult) =>
                    {
                        ObscuredPrefs.DeleteKey("udid");
                    }, OnPlayfabError);
                }, OnPlayfabError);
            }
            GetDataFromPlayfab(result);
        }, OnPlayfabError);
    }

    /// <summary>
    /// Common continuation after every successful login. A new account goes to the name chooser. An
    /// existing account gets statistics, user data and inventory re-read, and the current hardware
    /// id linked when needed.
    /// </summary>
    void GetDataFromPlayfab(PlayFab.ClientModels.LoginResult result)
    {
        // A ban screen left over from an earlier failed attempt, such as the device-limit retry,
        // is closed once a login succeeds.
        if (banMenu.activeSelf)
        {
            mn.mainMenu.SetActive(true);
            topMenu.SetActive(true);
            banMenu.SetActive(false);
        }

        // The PlayFab id is stored before anything else because later calls use it as a fallback
        // name, as the Photon user id and as the clan admin comparison.
        ObscuredPrefs.SetString("PlayFabId", result.PlayFabId);
        if (result.NewlyCreated)
        {
            // A new account has no name, so any name kept from a previous account on this device
            // is removed before the chooser reads it.
            ObscuredPrefs.DeleteKey("playerName");
            OpenChooseNameMenu();
        }
        else
        {
            GetPlayerData();
            GetPlayerItems();
            // Links the current hardware id when it differs from the stored udid and no Google
            // link is recorded. On a device with no udid pref, the empty stored value differs, so
            // linking runs once and then stores the id, which skips it on later logins.
            if (SystemInfo.deviceUniqueIdentifier != ObscuredPrefs.GetString("udid") && ObscuredPrefs.GetString("googleId", string.Empty) == string.Empty)
            {
                PlayFab.ClientModels.LinkAndroidDeviceIDRequest request = new PlayFab.ClientModels.LinkAndroidDeviceIDRequest()
                {
                    AndroidDeviceId = SystemInfo.deviceUniqueIdentifier,
                    AndroidDevice = SystemInfo.deviceModel,
                    OS = SystemInfo.operatingSystem
                };
                PlayFab.PlayFabClientAPI.LinkAndroidDeviceID(request, (PlayFab.ClientModels.LinkAndroidDeviceIDResult linkresult) =>
                {
                    ObscuredPrefs.SetString("udid", SystemInfo.deviceUniqueIdentifier);
                }, OnPlayfabError);
            }
        }
    }

    /// <summary>
    /// Shared error handler for most PlayFab calls. After logging, it reacts to four codes: a ban
    /// shows the ban screen, the device limit or an already linked device shows the same screen and
    /// retries, and an unavailable name restores the previous name in the input. Any other error is
    /// only logged.
    /// </summary>
    public void OnPlayfabError(PlayFab.PlayFabError error)
    {
        Debug.Log(error.Error + " : " + error.ErrorMessage);
        if (error.Error == PlayFab.PlayFabErrorCode.AccountBanned)
        {
            banReasonLabel.text = error.Error.ToString();
            // The explanation text comes from a key made of "BanInfo" and the enum name, for
            // example "BanInfoAccountBanned".
            banInfoLabel.text = Localization.Get("BanInfo" + error.Error.ToString());

            mn.mainMenu.SetActive(false);
            mn.worldMenu.SetActive(false);
            storeMenu.SetActive(false);
            rewardsMenu.SetActive(false);
            purchaseMenu.SetActive(false);
            topMenu.SetActive(false);
            banMenu.SetActive(true);

            // Dropping the Photon connection keeps a banned player out of multiplayer while the
            // ban screen is up.
            PhotonNetwork.Disconnect();
        }
        if (error.Error == PlayFab.PlayFabErrorCode.DevicesLimitReached || error.Error == PlayFab.PlayFabErrorCode.DeviceAlreadyLinked)
        {
            banReasonLabel.text = error.Error.ToString();
            banInfoLabel.text = Localization.Get("BanInfo" + error.Error.ToString());

            mn.mainMenu.SetActive(false);
            mn.worldMenu.SetActive(false);
            storeMenu.SetActive(false);
            rewardsMenu.SetActive(false);
            purchaseMenu.SetActive(false);
            topMenu.SetActive(false);
            banMenu.SetActive(true);

            PhotonNetwork.Disconnect();
            // Schedules one inventory refresh after 3 seconds. Its success callback updates
            // balances but does not close the ban screen.
            Invoke("GetPlayerItems", 3f);
        }
        if (error.Error == PlayFab.PlayFabErrorCode.NameNotAvailable)
        {
            nameNA.SetActive(true);
            nameNA.GetComponent<Animation>().Play();
            string pfName = ObscuredPrefs.GetString("playerName");
            if (string.IsNullOrEmpty(pfName))
            {
                pfName = ObscuredPrefs.GetString("PlayFabId");
            }
            // The pattern removes bracket tags of 1 to 5 word characters, single-letter closing
            // tags, and tags of 7 or more characters. Six-character colour codes are kept. For
            // example, "[b][ff0000]Ace[/b]" becomes "[ff0000]Ace".
            chooseNameInput.text = System.Text.RegularExpressions.Regex.Replace(pfName, @"(\[\w{1,5}\])|(\[\/\w{1}\])|(\[\w{7,}\])", string.Empty);
        }
    }
    #endregion
    #region Get PStat/Name/CL
    /// <summary>
    /// Sends three independent requests at once: statistics, account info and user data. Each
    /// callback writes its own prefs, so they can finish in any order.
    /// </summary>
    void GetPlayerData()
    {
        // Statistic names requested from PlayFab. The server only returns those the player
        // actually has.
        List<string> displayStats = new List<string> { "totalbombtime", "totalcoins", "totaldistance", "totalraces", "totaltime", "totalturbo", "totalwins", "totalcop", "totalbandit", "totalGoals",
            "totalx2", "totalturbo", "totaldrift", "totalundefined", "monthbombtime", "monthcoins", "monthdistance", "monthraces", "monthtime", "monthwins", "monthcop", "monthbandit", 
            "monthGoals", "monthdrift", "monthundefined"};

        PlayFab.ClientModels.GetPlayerStatisticsRequest request = new PlayFab.ClientModels.GetPlayerStatisticsRequest()
        {
			StatisticNames = displayStats
        };
        PlayFab.PlayFabClientAPI.GetPlayerStatistics(request, (PlayFab.ClientModels.GetPlayerStatisticsResult pstatResult) =>
        {
            // Every month and total counter is zeroed first, so a statistic the server no longer
            // returns reads as 0 instead of keeping an old local value.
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

            foreach (PlayFab.ClientModels.StatisticValue eachStat in pstatResult.Statistics)
            {
                // Each returned statistic is stored under its own name, including names that were
                // not zeroed above.
                ObscuredPrefs.SetInt(eachStat.StatisticName, eachStat.Value);
            }
        }, OnPlayfabError);

        PlayFab.ClientModels.GetAccountInfoRequest getaccreq = new PlayFab.ClientModels.GetAccountInfoRequest();
        PlayFab.PlayFabClientAPI.GetAccountInfo(getaccreq, (PlayFab.ClientModels.GetAccountInfoResult getaccres) =>
        {
            // An empty display name falls back to the PlayFab id, and the character filter below
            // is then skipped.
            string pfName = getaccres.AccountInfo.TitleInfo.DisplayName;
            if (string.IsNullOrEmpty(pfName))
            {
                pfName = ObscuredPrefs.GetString("PlayFabId");
            }
            else
            {
                // Removes every character outside Latin and Cyrillic letters, digits, space and
                // {}|[]-_()@#$. For example, "Bob!" becomes "Bob". Because that differs from the
                // original, the server name is replaced.
                string printName = System.Text.RegularExpressions.Regex.Replace(pfName, @"([^a-zA-ZА-Яа-яёЁ0-9 {}|\[\]\-_()@#$\.]*)", string.Empty);
                if (printName != pfName)
                {
                    print("New name " + printName);
                    // A name containing disallowed characters is replaced on the server with the
                    // PlayFab id itself, not with the filtered text. The update runs in the
                    // background and its success needs no action.
                    pfName = getaccres.AccountInfo.PlayFabId;
                    PlayFab.ClientModels.UpdateUserTitleDisplayNameRequest updatenameRequest = new PlayFab.ClientModels.UpdateUserTitleDisplayNameRequest();
                    updatenameRequest.DisplayName = pfName;
                    PlayFab.PlayFabClientAPI.UpdateUserTitleDisplayName(updatenameRequest,
                        (PlayFab.ClientModels.UpdateUserTitleDisplayNameResult updateResult) =>
                        {
                        }, OnPlayfabError);
                }
            }
            if (string.IsNullOrEmpty(pfName))
            {
                pfName = ObscuredPrefs.GetString("PlayFabId");
            }
            // The decoration flags come from inventory items handled in GetPlayerItems, which may
            // finish before or after this callback. The tags nest with bold innermost:
            // "[i][u][b]Bob[/b][/u][/i]".
            if (ObscuredPrefs.GetBool("nickbold")) pfName = "[b]" + pfName + "[/b]";
            if (ObscuredPrefs.GetBool("nickunderline")) pfName = "[u]" + pfName + "[/u]";
            if (ObscuredPrefs.GetBool("nickitalic")) pfName = "[i]" + pfName + "[/i]";
            ObscuredPrefs.SetString("playerName", pfName);
        }, OnPlayfabError);

        PlayFab.ClientModels.GetUserDataRequest userDataRequest = new PlayFab.ClientModels.GetUserDataRequest();
        PlayFab.PlayFabClientAPI.GetUserData(userDataRequest, (PlayFab.ClientModels.GetUserDataResult result) =>
        {
            // User data values are strings, converted with Convert.ToBoolean. A missing key resets
            // the pref to false, so values from another account on this device do not persist.
            if (result.Data.ContainsKey("podpiskaNew"))
            {
                ObscuredPrefs.SetBool("podpiskaNew", System.Convert.ToBoolean(result.Data["podpiskaNew"].Value));
                mn.VK.SetActive(!ObscuredPrefs.GetBool("podpiskaNew"));
            }
            else ObscuredPrefs.SetBool("podpiskaNew", false);
            if (result.Data.ContainsKey("EasterCarGot"))
            {
                ObscuredPrefs.SetBool("EasterCarGot", System.Convert.ToBoolean(result.Data["EasterCarGot"].Value));
            }
            else ObscuredPrefs.SetBool("EasterCarGot", false);

            // Membership comes from the "clan" key, whose value is the clan id. Without it, inClan
            // is cleared and clanId removed.
            if (result.Data.ContainsKey("clan"))
            {
                ObscuredPrefs.SetBool("inClan", true);
                ObscuredPrefs.SetString("clanId", result.Data["clan"].Value);
            }
            else
            {
                ObscuredPrefs.SetBool("inClan", false);
                ObscuredPrefs.DeleteKey("clanId");
            }

            if (result.Data.ContainsKey("isModerator"))
                ObscuredPrefs.SetBool("isModerator", System.Convert.ToBoolean(result.Data["isModerator"].Value));
            else
                ObscuredPrefs.SetBool("isModerator", false);
        }, OnPlayfabError);
    }
    #endregion
    #region GetPlayerItems
    /// <summary>
    /// Rebuilds local ownership from the PlayFab inventory. Every known purchase flag and car skin
    /// key is cleared, each owned ItemId is set to true, and the RU and GM balances are stored.
    /// Because of the reset, items no longer held on the server stop counting as owned.
    /// </summary>
    void GetPlayerItems()
    {
        PlayFab.ClientModels.GetUserInventoryRequest request = new PlayFab.ClientModels.GetUserInventoryRequest();
        PlayFab.PlayFabClientAPI.GetUserInventory(request, (PlayFab.ClientModels.GetUserInventoryResult result) =>
        {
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
            // Runs 13 times, for i = 0 to 12. The vaz2106 keys use i + 1, numbers 1 to 13, while
            // every other model uses 0 to 12.
            for (int i = 0; i <= 12; i++)
            {
                ObscuredPrefs.DeleteKey("vaz2106skin" + (i + 1));
                ObscuredPrefs.DeleteKey("ladaprioraskin" + i);
                ObscuredPrefs.DeleteKey("gaz21skin" + i);
                ObscuredPrefs.DeleteKey("moskvichskin" + i);
                ObscuredPrefs.DeleteKey("vaz2114skin" + i);
                ObscuredPrefs.DeleteKey("niva2121skin" + i);
                ObscuredPrefs.DeleteKey("ladavestaskin" + i);
                ObscuredPrefs.DeleteKey("gaz24skin" + i);

                ObscuredPrefs.DeleteKey("vaz2107skin" + i);
                ObscuredPrefs.DeleteKey("vaz2104skin" + i);
                ObscuredPrefs.DeleteKey("vaz21099skin" + i);
                ObscuredPrefs.DeleteKey("vaz2101skin" + i);
                ObscuredPrefs.DeleteKey("vaz1111skin" + i);
                ObscuredPrefs.DeleteKey("vaz2110skin" + i);
                ObscuredPrefs.DeleteKey("vaz2112skin" + i);
                ObscuredPrefs.DeleteKey("marussiaskin" + i);
                ObscuredPrefs.DeleteKey("gaz3102skin" + i);
            }
            foreach (PlayFab.ClientModels.ItemInstance item in result.Inventory)
            {
                // The ItemId is used directly as the pref key, which is how PrepareToBuy and
                // BuyProductID later tell an item is owned.
                ObscuredPrefs.SetBool(item.ItemId, true);
            }
            // rcount and gemcount mirror the RU and GM balances that moneyUpdate displays and the
            // gem-price checks read.
            ObscuredPrefs.SetInt("rcount", result.VirtualCurrency["RU"]);
            ObscuredPrefs.SetInt("gemcount", result.VirtualCurrency["GM"]);

            mn.moneyUpdate();
        }, OnPlayfabError);
    }
    #endregion
    #region Disconnect
    public void Disconnect()
    {
        PhotonNetwork.Disconnect();
    }
    #endregion
    #region Name
    /// <summary>
    /// Clears NewlyCreated so Start will not reopen the chooser, and hides the main, money and
    /// turbo panels. If the stored name is empty after tag stripping, the PlayFab id is used and
    /// saved as playerName.
    /// </summary>
    public void OpenChooseNameMenu()
    {
        ObscuredPrefs.SetBool("NewlyCreated", false);
        chooseName.SetActive(true);
        mainMenu.SetActive(false);
        moneyMenu.SetActive(false);
        turboMenu.SetActive(false);
        string pfName = ObscuredPrefs.GetString("playerName");
        // Formatting tags are stripped before the emptiness test, so a name made only of tags also
        // falls back to the PlayFab id.
        pfName = System.Text.RegularExpressions.Regex.Replace(pfName, @"(\[\w{1,5}\])|(\[\/\w{1}\])|(\[\w{7,}\])", string.Empty);
        if (string.IsNullOrEmpty(pfName))
        {
            pfName = ObscuredPrefs.GetString("PlayFabId");
            if (!string.IsNullOrEmpty(pfName))
            {
                ObscuredPrefs.SetString("playerName", pfName);
            }
        }
        chooseNameLabel.text = System.Text.RegularExpressions.Regex.Replace(pfName, @"(\[\w{1,5}\])|(\[\/\w{1}\])|(\[\w{7,}\])", string.Empty);
    }

    /// <summary>
    /// Marks the name step as done and moves on to the first help page. The name itself is sent by
    /// UpdateName, not here.
    /// </summary>
    public void ChooseName()
    {
        ObscuredPrefs.SetBool("nameSet", true);
        chooseName.SetActive(false);
        helpMenu.SetActive(true);
        help1.SetActive(true);
    }

    /// <summary>
    /// The parameter must be numeric text because it is parsed with int.Parse and stored as the
    /// "upravlenie" setting. The same raw text is the analytics label.
    /// </summary>
    public void ShowMoreHelp(string type)
    {
        ObscuredPrefs.SetInt("upravlenie", int.Parse(type));

        GoogleAnalyticsV3.instance.LogEvent(new EventHitBuilder()
         .SetEventCategory("Settings")
         .SetEventAction("Control")
         .SetEventLabel(type));

        help1.SetActive(false);
        help2.SetActive(true);
        turboMenu.SetActive(true);
        turboMenu.GetComponent<Animation>().Play("AppearTurbo");
    }

    /// <summary>
    /// Ends the help flow by restoring the money bar and main menu, then lets Menu run its Init.
    /// </summary>
    public void HideHelp()
    {
        help2.SetActive(false);
        helpMenu.SetActive(false);
        moneyMenu.SetActive(true);
        mainMenu.SetActive(true);
        mn.Init();

        GoogleAnalyticsV3.instance.LogEvent(new EventHitBuilder()
         .SetEventCategory("MainMenu")
         .SetEventAction("Help")
         .SetEventLabel("Done"));
    }

    /// <summary>
    /// Reads UIInput.current, so it only works when called from an NGUI input event. Empty or swear
    /// names are dropped with no message. Otherwise the name is filtered, shaped by whether the
    /// player owns nickcolor, and sent to PlayFab. The stored name is only updated from the
    /// server's reply.
    /// </summary>
    public void UpdateName()
    {
        if (!string.IsNullOrEmpty(UIInput.current.value) && !Menu.IsSwear(UIInput.current.value))
        {
            string name = UIInput.current.value;
            // Uses the same allowed character set as GetPlayerData, so any name accepted here
            // passes that check later.
            name = System.Text.RegularExpressions.Regex.Replace(name, @"([^a-zA-ZА-Яа-яёЁ0-9 {}|\[\]\-_()@#$\.]*)", string.Empty);
            if (ObscuredPrefs.GetBool("nickcolor"))     //разрешены цвета
            {
                //максимум 15 символов (исключая [ffffff])
                if (name.Length > 15) name = name.Substring(0, 15);
                //отрезаем пробелы по краям
                name = name.Trim();
                //убираем повторяющиеся пробелы
                name = System.Text.RegularExpressions.Regex.Replace(name, @"\s+", " ");
                //убираем пустые цвета
                while (name != System.Text.RegularExpressions.Regex.Replace(name, @"(\[\w{1,5}\])|(\[\/\w{1}\])|(\[\w{7,}\])", string.Empty))
                    name = System.Text.RegularExpressions.Regex.Replace(name, @"(\[\w{1,5}\])|(\[\/\w{1}\])|(\[\w{7,}\])", string.Empty);

                // Any text before the first '[' is dropped, so a colour tag becomes the start of
                // the name. For example, "Hi[ff0000]Bob" becomes "[ff0000]Bob".
                int lastColor = name.IndexOf("[");
                if (lastColor > 0)
                    name = name.Substring(lastColor);

                //максимум 15 символов (исключая [ffffff])
                if (name.Length > 15) name = name.Substring(0, 15);
                //цвет не последний в строке
                lastColor = name.LastIndexOf("]");
                // Requires more than 3 characters from the last ']' to the end. "[ff0000]Bob" has
                // length 11 and ']' at 7, so 11 - 7 = 4 and it passes. "[ff0000]Bo" gives 3 and is
                // rejected. With no ']', names of 2 characters or fewer are rejected.
                if (name.Length - lastColor <= 3)
                    return;
            }
            else
            {
                // Without the colour option, brackets become spaces so no markup survives.
                // Trimming and collapsing the spaces then remove the gaps this leaves.
                name = name.Replace('[', ' ').Replace(']', ' ');
                //максимум 15 символов
                if (name.Length > 15) name = name.Substring(0, 15);
                //отрезаем пробелы по краям
                name = name.Trim();
                //убираем повторяющиеся пробелы
                name = System.Text.RegularExpressions.Regex.Replace(name, @"\s+", " ");
            }
            print(name);
            // When not logged in, the filtered name is dropped and nothing is stored.
            if (PlayFab.PlayFabClientAPI.IsClientLoggedIn())
            {
                PlayFab.PlayFabClientAPI.UpdateUserTitleDisplayName(new PlayFab.ClientModels.UpdateUserTitleDisplayNameRequest {
                    DisplayName = name
                }, (PlayFab.ClientModels.UpdateUserTitleDisplayNameResult updateResult) =>
                {
                    // The name stored locally is the one PlayFab confirms, decorated as in
                    // GetPlayerData. The label shows it with formatting tags stripped.
                    name = updateResult.DisplayName;
                    if (string.IsNullOrEmpty(name))
                    {
                        name = ObscuredPrefs.GetString("PlayFabId");
                    }
                    if (ObscuredPrefs.GetBool("nickbold")) name = "[b]" + name + "[/b]";
                    if (ObscuredPrefs.GetBool("nickunderline")) name = "[u]" + name + "[/u]";
                    if (ObscuredPrefs.GetBool("nickitalic")) name = "[i]" + name + "[/i]";
                    ObscuredPrefs.SetString("playerName", name);
                    chooseNameLabel.text = System.Text.RegularExpressions.Regex.Replace(name, @"(\[\w{1,5}\])|(\[\/\w{1}\])|(\[\w{7,}\])", string.Empty);
                }, OnPlayfabError);
            }
        }
    }
    #endregion
    #region Friends
    /// <summary>
    /// Only opens when logged in. Connect is called before GetFriends because the Photon friend
    /// lookup further down the chain needs a live connection.
    /// </summary>
    public void OpenFriendsMenu()
    {
        if (PlayFab.PlayFabClientAPI.IsClientLoggedIn())
        {
            GoogleAnalyticsV3.instance.LogEvent(new EventHitBuilder()
                .SetEventCategory("MainMenu")
                .SetEventAction("Friends")
                .SetEventLabel("Enter"));

            mainMenu.SetActive(false);
            friendsMenu.SetActive(true);
            Connect();
            GetFriends();
        }
    }
    /// <summary>
    /// Fetches the PlayFab friend list, keeps it in friendsResult for ShowFriends, and passes the
    /// ids to FindFriends.
    /// </summary>
    private void GetFriends()
    {
        if (PlayFab.PlayFabClientAPI.IsClientLoggedIn())
        {
            PlayFab.ClientModels.GetFriendsListRequest request = new PlayFab.ClientModels.GetFriendsListRequest();
            PlayFab.PlayFabClientAPI.GetFriendsList(request, (PlayFab.ClientModels.GetFriendsListResult result) =>
            {
                friendsResult = result.Friends;
                List<string> friendIds = new List<string>();
                foreach (PlayFab.ClientModels.FriendInfo friend in friendsResult)
                {
                    friendIds.Add(friend.FriendPlayFabId);
                }
                friendsToFind = friendIds.ToArray();
                FindFriends();
            }, OnPlayfabError);
        }
    }

    /// <summary>
    /// Checks every second, through Invoke, until Photon is connected. An empty id list shows the
    /// no-friends hint without asking Photon. Otherwise the lookup is sent and its answer arrives
    /// through Photon later.
    /// </summary>
    private void FindFriends()
    {
        if (!PhotonNetwork.connected)
        {
            Invoke("FindFriends", 1f);
        }
        else
        {
            if (friendsToFind.Length == 0)
            {
                noFriends.SetActive(true);
            }
            else
            {
                PhotonNetwork.FindFriends(friendsToFind);
                noFriends.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Rebuilds the friends grid from PhotonNetwork.Friends. Previous cells, tagged TempChat, are
    /// destroyed, and each Photon entry is matched to its PlayFab friend by id to get the display
    /// name. Online status, room and join and remove buttons are set per cell.
    /// </summary>
    public void ShowFriends()
    {
        GameObject[] temps = GameObject.FindGameObjectsWithTag("TempChat");
        for (int i = 0; i < temps.Length; i++)
        {
            NGUITools.Destroy(temps[i]);
        }
        if (PhotonNetwork.Friends.Count == 0)
        {
            noFriends.SetActive(true);
        }
        else
        {
            noFriends.SetActive(false);
        }
        foreach (FriendInfo item in PhotonNetwork.Friends)
        {
            foreach (PlayFab.ClientModels.FriendInfo info in friendsResult)
            {
                if (item.Name.Equals(info.FriendPlayFabId))
                {
                    GameObject cell = NGUITools.AddChild(gridFriends, originalFriendCell);
                    // The 0 prefix for online friends and 1 for offline ones lets a grid sorted by
                    // name list online friends first.
                    cell.name = "item" + (item.IsOnline ? 0 : 1) + info.TitleDisplayName;
                    cell.tag = "TempChat";
                    cell.GetComponent<FriendCell>().name.text = string.IsNullOrEmpty(info.TitleDisplayName) ? info.FriendPlayFabId : info.TitleDisplayName;
                    cell.GetComponent<FriendCell>().status.text = Localization.Get("Friend" + item.IsOnline.ToString());
                    cell.GetComponent<FriendCell>().status.color = item.IsOnline ? new Color(0f, 1f, 0.1f) : new Color(1f, 0f, 0.1f);
                    cell.GetComponent<FriendCell>().pfID = info.FriendPlayFabId;
                    bool joinenabled = false;
                    // The join button is only enabled when the friend's room is in the current
                    // Photon room list. Online friends who are not in a room show the lobby text.
                    if (item.IsOnline)
                    {
                        if (item.IsInRoom)
                        {
                            cell.GetComponent<FriendCell>().room.text = item.Room;
                            foreach (RoomInfo roomInfo in PhotonNetwork.GetRoomList())
                            {
                                if (roomInfo.name.Equals(item.Room))
                                {
                                    joinenabled = true;
                                    cell.GetComponent<FriendCell>().roomName.roomName = item.Room;
                                    // The password and mode from the room's custom properties are
                                    // copied onto the cell's room descriptor, which is passed to
                                    // Menu.JoinRoom. A missing property leaves that field unset.
                                    if (roomInfo.customProperties.ContainsKey("pass")) cell.GetComponent<FriendCell>().roomName.roomPass = roomInfo.customProperties["pass"].ToString();
                                    if (roomInfo.customProperties.ContainsKey("mode")) cell.GetComponent<FriendCell>().roomName.roomMode = (int)roomInfo.customProperties["mode"];
                                    EventDelegate joinDelegate = new EventDelegate(this.mn, "JoinRoom");
                                    EventDelegate.Parameter parParameter = new EventDelegate.Parameter(cell.GetComponent<FriendCell>().roomName, "room");
                                    joinDelegate.parameters.SetValue(parParameter, 0);
                                    cell.GetComponent<FriendCell>().join.onClick.Add(joinDelegate);
                                }
                            }
                        }
                        else cell.GetComponent<FriendCell>().room.text = Localization.Get("FriendLobby");
                    }
                    if (!joinenabled)
                    {
                        cell.GetComponent<FriendCell>().join.isEnabled = false;
                    }
                    // The remove button passes the friend's display name and id to ConfirmRemove,
                    // which asks for confirmation before anything is deleted.
                    PlayerName pname = new PlayerName(info.TitleDisplayName, info.FriendPlayFabId);
                    EventDelegate friendDelegate = new EventDelegate(this, "ConfirmRemove");
                    EventDelegate.Parameter parFriendParameter = new EventDelegate.Parameter(pname, "player");
                    friendDelegate.parameters.SetValue(parFriendParameter, 0);
                    cell.GetComponent<FriendCell>().remove.onClick.Add(friendDelegate);
                }
            }
        }
        // The grid and scroll view are repositioned once after all cells are added, so new and
        // removed rows lay out correctly.
        gridFriends.GetComponent<UIGrid>().Reposition();
        scrollFriends.ResetPosition();
    }

    /// <summary>
    /// Hides the list, shows the confirmation dialog, and binds its button to FriendRemove for this
    /// friend only. Clearing first means an earlier, cancelled confirmation cannot remove someone
    /// else.
    /// </summary>
    public void ConfirmRemove(PlayerName player)
    {
        scrollFriends.gameObject.SetActive(false);
        friendRemove.SetActive(true);
        friendRemoveName.text = Localization.Get("FriendRemoveName") + player.playerName + "?";
        EventDelegate removeDelegate = new EventDelegate(this, "FriendRemove");
        EventDelegate.Parameter parParameter = new EventDelegate.Parameter(player, "player");
        removeDelegate.parameters.SetValue(parParameter, 0);

        friendRemoveButton.onClick.Clear();
        friendRemoveButton.onClick.Add(removeDelegate);
    }

    /// <summary>
    /// On success, closes the dialog and reloads the list through GetFriends, which runs
    /// FindFriends again. On failure, only logs and restores the list.
    /// </summary>
    public void FriendRemove(PlayerName player)
    {
        PlayFab.ClientModels.RemoveFriendRequest request = new PlayFab.ClientModels.RemoveFriendRequest()
        {
            FriendPlayFabId = player.playerID
        };
        PlayFab.PlayFabClientAPI.RemoveFriend(request, (PlayFab.ClientModels.RemoveFriendResult result) =>
        {
            friendRemove.SetActive(false);
            scrollFriends.gameObject.SetActive(true);
            GetFriends();
        },
        error =>
        {
            Debug.Log(error.Error + " : " + error.ErrorMessage);
            friendRemove.SetActive(false);
            scrollFriends.gameObject.SetActive(true);
        });
    }

    public void CloseConfirmRemove()
    {
        friendRemove.SetActive(false);
        scrollFriends.gameObject.SetActive(true);
    }

    public void CloseFriendsMenu()
    {
        _closeFriendsMenu();
    }
    /// <summary>
    /// Shared by the UI button and by Update's one-shot close.
    /// </summary>
    private void _closeFriendsMenu()
    {
        mainMenu.SetActive(true);
        friendsMenu.SetActive(false);
    }
    #endregion
    #region Clans
    /// <summary>
    /// Requires a PlayFab login. Until the first server reply, it shows a loading state and asks
    /// ClanAPI for the player's clan state. After that reply, it rebuilds the screen from the
    /// inClan and joiningClan prefs without another request.
    /// </summary>
    public void OpenClansMenu()
    {
        if (!PlayFab.PlayFabClientAPI.IsClientLoggedIn()) return;

        GoogleAnalyticsV3.instance.LogEvent(new EventHitBuilder()
            .SetEventCategory("MainMenu")
            .SetEventAction("Clans")
            .SetEventLabel("Enter"));
        mn.scrolMenu[0].SetActive(false);
        clanMenu.SetActive(true);
        clanMain.SetActive(false);
        clanMember.SetActive(false);
        clanCreate.SetActive(false);
        clanJoin.SetActive(false);
        clanWithdraw.SetActive(false);
        clanLeave.SetActive(false);
        clanDonate.SetActive(false);
        clanLevelUp.SetActive(false);

        // Uses cached state: a member sees the roster, while a non-member sees the main clan
        // screen with a join button or a withdraw button, depending on whether an application is
        // pending.
        if (clanDataGot)
        {
            if (ObscuredPrefs.GetBool("inClan"))
            {
                OpenMemberMenu();
            }
            else
            {
                clanMain.SetActive(true);
                if (ObscuredPrefs.GetBool("joiningClan"))
                {
                    clanJoinLabel.text = Localization.Get("ClanWithdraw");
                    clanJoinSprite.spriteName = "LeaveClan";
                }
                else
                {
                    clanJoinLabel.text = Localization.Get("ClanJoin");
                    clanJoinSprite.spriteName = "JoinClan";
                }
            }

            return;
        }

        clanLoading.SetActive(true);
        // The reply decides membership. A member has the clan data serialised into prefs, where
        // every later clan screen reads it. A non-member has it removed. The joining flag is saved
        // in both cases.
        Clans.ClanAPI.GetUserClanInfo(ObscuredPrefs.GetString("PlayFabId"), (UserClanState result) =>
        {
            clanDataGot = true;
            if (!result.inClan)
            {
                ObscuredPrefs.SetBool("inClan", false);
                ObscuredPrefs.DeleteKey("clanData");
                clanLoading.SetActive(false);
                clanMain.SetActive(true);
                clanMember.SetActive(false);
                if (result.joining)
                {
                    clanJoinLabel.text = Localization.Get("ClanWithdraw");
                    clanJoinSprite.spriteName = "LeaveClan";
                }
                else
                {
                    clanJoinLabel.text = Localization.Get("ClanJoin");
                    clanJoinSprite.spriteName = "JoinClan";
                }
            }
            else
            {
                ObscuredPrefs.SetBool("inClan", true);
                // Later clan actions update this serialised copy, either by editing it locally or
                // by replacing it with the server's clanData, and OpenMemberMenu always renders
                // from it.
                ObscuredPrefs.SetString("clanData", PlayFab.Json.JsonWrapper.SerializeObject(result.clanData));
                ObscuredPrefs.SetString("clanId", result.clanData.clanId);
                OpenMemberMenu();
            }
            if (result.joining)
            {
                ObscuredPrefs.SetBool("joiningClan", true);
            }
            else
            {
                ObscuredPrefs.SetBool("joiningClan", false);
            }
        });
    }

    public void CloseClansMenu()
    {
        mn.scrolMenu[0].SetActive(true);

        clanMenu.SetActive(false);
        clanLoading.SetActive(false);
        clanMain.SetActive(false);
        clanMember.SetActive(false);
    }

    public void OpenCreateClan()
    {
        clanMain.SetActive(false);
        clanCreate.SetActive(true);
    }

    /// <summary>
    /// Sends the tag and name typed into the labels. On success, it stores the new clan as the
    /// player's, opens the roster, and subtracts 50 from the mirrored gemcount so the display
    /// changes without a fresh inventory read. Failures show the ClanAPI error.
    /// </summary>
    public void CreateClan()
    {
        string tag = clanCreateTag.text;
        string name = clanCreateName.text;
        print("Creating clan " + tag + ", " + name);
        Clans.ClanAPI.CreateClan(tag, name, (Clans.ClanRequest result) =>
        {
            if (result.success)
            {
                GoogleAnalyticsV3.instance.LogEvent(new EventHitBuilder()
                    .SetEventCategory("MainMenu")
                    .SetEventAction("Clans")
                    .SetEventLabel("Create"));
                print("Created " + result.clanData.clanId);
                ObscuredPrefs.SetBool("inClan", true);
                ObscuredPrefs.SetBool("joiningClan", false);
                ObscuredPrefs.SetString("clanData", PlayFab.Json.JsonWrapper.SerializeObject(result.clanData));
                ObscuredPrefs.SetString("clanId", result.clanData.clanId);
                OpenMemberMenu();
                ObscuredPrefs.SetInt("gemcount", ObscuredPrefs.GetInt("gemcount") - 50);
                mn.moneyUpdate();
            }
            else
            {
                clanError.ShowError(result.error);
            }
        });
    }

    /// <summary>
    /// The joiningClan flag decides whether the join form or the withdraw form is shown.
    /// </summary>
    public void OpenJoinOrWithdrawClan()
    {
        clanMain.SetActive(false);
        if (!ObscuredPrefs.GetBool("joiningClan"))
        {
            OpenJoinClan();
        }
        else
        {
            OpenWithdrawClan();
        }
    }

    void OpenJoinClan()
    {
        clanJoin.SetActive(true);
    }

    /// <summary>
    /// Applies to the clan with the typed tag. On success, marks an application as pending and
    /// reopens the clan menu, which now shows the withdraw button.
    /// </summary>
    public void JoinClan()
    {
        string tag = clanJoinTag.text;
        Clans.ClanAPI.JoinClan(tag, (Clans.ClanRequest result) =>
        {
            if (result.success)
            {
                ObscuredPrefs.SetBool("joiningClan", true);
                OpenClansMenu();
            }
            else
            {
                clanError.ShowError(result.error);
            }
        });
    }

    void OpenWithdrawClan()
    {
        clanWithdraw.SetActive(true);
    }

    public void OpenLeaveClan()
    {
        clanMember.SetActive(false);
        clanLeave.SetActive(true);
    }

    /// <summary>
    /// If the stored clan's cl equals this player's PlayFab id, the clan is deleted instead of
    /// left. Without stored clan data, the plain leave request is sent. Both success paths clear
    /// every clan pref and reopen the menu.
    /// </summary>
    public void LeaveClan()
    {
        if (!string.IsNullOrEmpty(ObscuredPrefs.GetString("clanData")))
        {
            ClanData clanData = PlayFab.Json.JsonWrapper.DeserializeObject<ClanData>(ObscuredPrefs.GetString("clanData"));
            if (clanData.cl == ObscuredPrefs.GetString("PlayFabId")) //Admin wants to exit
            {
                print("Deleting clan");
                Clans.ClanAPI.DeleteClan((Clans.ClanRequest result) =>
                {
                    if (result.success)
                    {
                        GoogleAnalyticsV3.instance.LogEvent(new EventHitBuilder()
                            .SetEventCategory("MainMenu")
                            .SetEventAction("Clans")
                            .SetEventLabel("Delete"));
                        ObscuredPrefs.SetBool("inClan", false);
                        ObscuredPrefs.SetBool("joiningClan", false);
                        ObscuredPrefs.DeleteKey("clanData");
                        ObscuredPrefs.DeleteKey("clanId");
                        OpenClansMenu();
                    }
                    else
                    {
                        clanError.ShowError(result.error);
                    }
                });
                return;
            }
        }
        Clans.ClanAPI.LeaveClan((Clans.ClanRequest result) =>
        {
            print("Leaving clan");
            if (result.success)
            {
                ObscuredPrefs.SetBool("inClan", false);
                ObscuredPrefs.SetBool("joiningClan", false);
                ObscuredPrefs.DeleteKey("clanData");
                ObscuredPrefs.DeleteKey("clanId");
                OpenClansMenu();
            }
            else
            {
                clanError.ShowError(result.error);
            }
        });
    }

    public void OpenDonateClan()
    {
        clanMember.SetActive(false);
        clanDonate.SetActive(true);
    }

    /// <summary>
    /// The amount is parsed from the label with int.Parse, so the label must hold plain digits. On
    /// success, gemcount is reduced locally by the same amount and the clan data is replaced with
    /// the server's copy.
    /// </summary>
    public void DonateClan()
    {
        int amount = int.Parse(clanDonateAmount.text);
        Clans.ClanAPI.Donate(amount, (Clans.ClanRequest result) =>
        {
            if (result.success)
            {
                GoogleAnalyticsV3.instance.LogEvent(new EventHitBuilder()
                    .SetEventCategory("MainMenu")
                    .SetEventAction("Clans")
                    .SetEventLabel("Donate")
                    .SetEventValue(amount));
                ObscuredPrefs.SetInt("gemcount", ObscuredPrefs.GetInt("gemcount") - amount);
                ObscuredPrefs.SetString("clanData", PlayFab.Json.JsonWrapper.SerializeObject(result.clanData));
                OpenClansMenu();
                mn.moneyUpdate();
            }
            else
            {
                clanError.ShowError(result.error);
            }
        });
    }

    /// <summary>
    /// Opens the accept or discard dialog for a pending applicant. Accept is bound to CLAddSubmit.
    /// Discard is bound to CLKickSubmit, which also removes ids from the pending list.
    /// </summary>
    public void CLAdd(MemberCell member)
    {
        clanMember.SetActive(false);
        clanAdd.SetActive(true);
        EventDelegate addDelegate = new EventDelegate(this, "CLAddSubmit");
        EventDelegate.Parameter addParameter = new EventDelegate.Parameter(member, "member");
        addDelegate.parameters.SetValue(addParameter, 0);
        clanAddButton.onClick.Clear();
        clanAddButton.onClick.Add(addDelegate);
        EventDelegate discardDelegate = new EventDelegate(this, "CLKickSubmit");
        EventDelegate.Parameter discardParameter = new EventDelegate.Parameter(member, "member");
        discardDelegate.parameters.SetValue(discardParameter, 0);
        clanDiscardButton.onClick.Clear();
        clanDiscardButton.onClick.Add(discardDelegate);
    }

    /// <summary>
    /// After the server accepts, the local copy moves the id from pending to members instead of
    /// downloading the clan again. The roster is then rebuilt. Without stored clan data, nothing is
    /// redrawn.
    /// </summary>
    public void CLAddSubmit(MemberCell member)
    {
        Clans.ClanAPI.AddToClan(member.pfID, (Clans.ClanRequest result) =>
        {
            if (result.success)
            {
                GoogleAnalyticsV3.instance.LogEvent(new EventHitBuilder()
                .SetEventCategory("MainMenu")
                .SetEventAction("Clans")
                .SetEventLabel("Add"));
                if (!string.IsNullOrEmpty(ObscuredPrefs.GetString("clanData")))
                {
                    ClanData clanData = PlayFab.Json.JsonWrapper.DeserializeObject<ClanData>(ObscuredPrefs.GetString("clanData"));
                    List<string> tempPendingArray = new List<string>(clanData.pending);
                    tempPendingArray.Remove(member.pfID);
                    clanData.pending = tempPendingArray.ToArray();
                    List<string> tempMembersArray = new List<string>(clanData.members);
                    tempMembersArray.Add(member.pfID);
                    clanData.members = tempMembersArray.ToArray();
                    ObscuredPrefs.SetString("clanData", PlayFab.Json.JsonWrapper.SerializeObject(clanData));

                    OpenMemberMenu();
                }
            }
            else
            {
                clanError.ShowError(result.error);
            }
        });
    }

    /// <summary>
    /// Binds the kick and change-cl buttons to the same member. The change-cl panel is reached
    /// later through CLChange, with its button already bound here.
    /// </summary>
    public void CLKick(MemberCell member)
    {
        clanMember.SetActive(false);
        clanKick.SetActive(true);
        EventDelegate submitDelegate = new EventDelegate(this, "CLKickSubmit");
        EventDelegate.Parameter parParameter = new EventDelegate.Parameter(member, "member");
        submitDelegate.parameters.SetValue(parParameter, 0);
        clanKickButton.onClick.Clear();
        clanKickButton.onClick.Add(submitDelegate);

        submitDelegate = new EventDelegate(this, "CLChangeSubmit");
        submitDelegate.parameters.SetValue(parParameter, 0);
        clanChangeCLButton.onClick.Clear();
        clanChangeCLButton.onClick.Add(submitDelegate);
    }

    /// <summary>
    /// Removes the id from both pending and members, because this call handles both discarding an
    /// applicant and kicking a member. List.Remove drops only the first match and does nothing when
    /// the id is absent.
    /// </summary>
    public void CLKickSubmit(MemberCell member)
    {
        Clans.ClanAPI.KickFromClan(member.pfID, (Clans.ClanRequest result) =>
        {
            if (result.success)
            {
                if (!string.IsNullOrEmpty(ObscuredPrefs.GetString("clanData")))
                {
                    ClanData clanData = PlayFab.Json.JsonWrapper.DeserializeObject<ClanData>(ObscuredPrefs.GetString("clanData"));
                    List<string> tempPendingArray = new List<string>(clanData.pending);
                    tempPendingArray.Remove(member.pfID);
                    clanData.pending = tempPendingArray.ToArray();
                    List<string> tempMembersArray = new List<string>(clanData.members);
                    tempMembersArray.Remove(member.pfID);
                    clanData.members = tempMembersArray.ToArray();
                    ObscuredPrefs.SetString("clanData", PlayFab.Json.JsonWrapper.SerializeObject(clanData));

                    OpenMemberMenu();
                }
            }
            else
            {
                clanError.ShowError(result.error);
            }
        });
    }

    public void CLChange()
    {
        clanKick.SetActive(false);
        clanChangeCL.SetActive(true);
    }

    /// <summary>
    /// Stores the server's clan data and hides both tab arrows. If this player is no longer cl
    /// afterwards, OpenMemberMenu takes the member branch, which never touches the arrows.
    /// </summary>
    public void CLChangeSubmit(MemberCell member)
    {
        Clans.ClanAPI.ChangeCL(member.pfID, (Clans.ClanRequest result) =>
        {
            if (result.success)
            {
                ObscuredPrefs.SetString("clanData", PlayFab.Json.JsonWrapper.SerializeObject(result.clanData));

                clanMemberArrowRight.SetActive(false);
                clanMemberArrowLeft.SetActive(false);
                OpenMemberMenu();
            }
            else
            {
                clanError.ShowError(result.error);
            }
        });
    }

    /// <summary>
    /// Closes every clan dialog and shows the roster again without reloading it.
    /// </summary>
    public void ReturnToMemebersMenu()
    {
        mn.scrolMenu[0].SetActive(false);
        clanMenu.SetActive(true);
        clanLoading.SetActive(false);
        clanMember.SetActive(true);
        clanCreate.SetActive(false);
        clanJoin.SetActive(false);
        clanWithdraw.SetActive(false);
        clanLeave.SetActive(false);
        clanDonate.SetActive(false);
        clanKick.SetActive(false);
        clanChangeCL.SetActive(false);
        clanAdd.SetActive(false);
        clanLevelUp.SetActive(false);
    }

    /// <summary>
    /// Like ReturnToMemebersMenu, but chooses the roster or the main clan screen from the inClan
    /// pref.
    /// </summary>
    public void ReturnToMainMenu()
    {
        mn.scrolMenu[0].SetActive(false);
        clanMenu.SetActive(true);
        clanLoading.SetActive(false);
        clanMember.SetActive(false);
        clanCreate.SetActive(false);
        clanJoin.SetActive(false);
        clanWithdraw.SetActive(false);
        clanLeave.SetActive(false);
        clanDonate.SetActive(false);
        clanKick.SetActive(false);
        clanChangeCL.SetActive(false);
        clanAdd.SetActive(false);
        clanLevelUp.SetActive(false);
        if (ObscuredPrefs.GetBool("inClan"))
        {
            OpenMemberMenu();
        }
        else
        {
            clanMain.SetActive(true);
        }
    }

    /// <summary>
    /// Renders the roster from the clanData pref. It sets the title and bank, destroys old cells
    /// tagged Temp, then starts GetMembersInfo cloud script calls whose callbacks add cells.
    /// Replies can arrive in any order, and the grid is repositioned after each one.
    /// </summary>
    public void OpenMemberMenu()
    {
        mn.scrolMenu[0].SetActive(false);
        clanMenu.SetActive(true);
        clanLoading.SetActive(false);
        clanMain.SetActive(false);
        clanMember.SetActive(true);
        clanCreate.SetActive(false);
        clanKick.SetActive(false);
        clanChangeCL.SetActive(false);
        clanAdd.SetActive(false);
        clanLevelUp.SetActive(false);
        clanMemberTitle.text = Localization.Get("ClanMemberTitle") + ObscuredPrefs.GetString("clanId");

        if (!string.IsNullOrEmpty(ObscuredPrefs.GetString("clanData")))
        {
            ClanData clanData = PlayFab.Json.JsonWrapper.DeserializeObject<ClanData>(ObscuredPrefs.GetString("clanData"));
            // The clan id is drawn in bold with a colour from Clan.LevelToColor for the clan
            // level, followed by a white reset.
            clanMemberTitle.text = clanData.title + " [b][[" + Clan.LevelToColor((byte)clanData.level) + "]" + clanData.clanId + "[ffffff]][/b]";
            clanMemberMoney.text = clanData.bank.ToString();

            GameObject[] temps = GameObject.FindGameObjectsWithTag("Temp");
            for (int i = 0; i < temps.Length; i++)
            {
                NGUITools.Destroy(temps[i]);
            }

            // Only the player whose PlayFab id equals cl gets the level-up button and the pending
            // and members tabs. Other members get the leave button instead.
            if (clanData.cl == ObscuredPrefs.GetString("PlayFabId")) //is admin
            {
                clanMemberLeave.SetActive(false);
                clanMemberLevelUp.SetActive(true);
                clanMemberArrowRight.SetActive(!adminWatchMembers);
                clanMemberArrowLeft.SetActive(adminWatchMembers);

                // With no pending applications there is nothing for that tab to show, so the
                // members view is forced and both arrows hidden.
                if (clanData.pending.Length == 0)
                {
                    adminWatchMembers = true;
                    clanMemberArrowRight.SetActive(false);
                    clanMemberArrowLeft.SetActive(false);
                }
                //через cloudscript запрос, чтобы вернул информацию о всех игроках
                //срабатывает автоматически при переключении вкладок "заявки\состав"
                if (!adminWatchMembers)
                {
                    // Ids are sent in batches of at most 25 per cloud script call. A longer list
                    // is split into the first 25 and one call with everything else. For example,
                    // 60 pending ids become calls of 25 and 35.
                    if (clanData.pending.Length <= 25)
                    {
                        PlayFab.ClientModels.ExecuteCloudScriptRequest request = new PlayFab.ClientModels.ExecuteCloudScriptRequest()
                        {
                            FunctionName = "GetMembersInfo",
                            FunctionParameter = new { clp = clanData.pending }
                        };
                        PlayFab.PlayFabClientAPI.ExecuteCloudScript(request, GetPendingInfoForAdmin, OnPlayfabError);
                    }
                    else
                    {
                        List<string> firstPending = new List<string>();
                        for (int i = 0; i < 25; i++)
                        {
                            firstPending.Add(clanData.pending[i]);
                        }
                        PlayFab.ClientModels.ExecuteCloudScriptRequest request = new PlayFab.ClientModels.ExecuteCloudScriptRequest()
                        {
                            FunctionName = "GetMembersInfo",
                            FunctionParameter = new { clp = firstPending.ToArray() }
                        };
                        PlayFab.PlayFabClientAPI.ExecuteCloudScript(request, GetPendingInfoForAdmin, OnPlayfabError);
                        if (clanData.pending.Length > 25)
                        {
                            List<string> otherPending = new List<string>();
                            for (int i = 25; i < clanData.pending.Length; i++)
                            {
                                otherPending.Add(clanData.pending[i]);
                            }

                            PlayFab.ClientModels.ExecuteCloudScriptRequest request2 = new PlayFab.ClientModels.ExecuteCloudScriptRequest()
                            {
                                FunctionName = "GetMembersInfo",
                                FunctionParameter = new { clp = otherPending.ToArray() }
                            };
                            PlayFab.PlayFabClientAPI.ExecuteCloudScript(request2, GetPendingInfoForAdmin, OnPlayfabError);
                        }
                    }
                }

                if (adminWatchMembers)
                {
                    if (clanData.members.Length <= 25)
                    {
                        PlayFab.ClientModels.ExecuteCloudScriptRequest request = new PlayFab.ClientModels.ExecuteCloudScriptRequest()
                        {
                            FunctionName = "GetMembersInfo",
                            FunctionParameter = new { clp = clanData.members }
                        };
                        // The callback captures clanData so each cell can tell whether its id is
                        // the clan leader.
                        PlayFab.PlayFabClientAPI.ExecuteCloudScript(request, (PlayFab.ClientModels.ExecuteCloudScriptResult result) =>
                        {
                            GetMembersInfoForAdmin(result, clanData.cl);
                        }, OnPlayfabError);
                    }
                    else
                    {
                        List<string> firstMembers = new List<string>();
                        for (int i = 0; i < 25; i++)
                        {
                            firstMembers.Add(clanData.members[i]);
                        }

                        PlayFab.ClientModels.ExecuteCloudScriptRequest request = new PlayFab.ClientModels.ExecuteCloudScriptRequest()
                        {
                            FunctionName = "GetMembersInfo",
                            FunctionParameter = new { clp = firstMembers.ToArray() }
                        };
                        PlayFab.PlayFabClientAPI.ExecuteCloudScript(request, (PlayFab.ClientModels.ExecuteCloudScriptResult result) =>
                        {
                            GetMembersInfoForAdmin(result, clanData.cl);
                        }, OnPlayfabError);
                        if (clanData.members.Length > 25)
                        {
                            List<string> otherMembers = new List<string>();
                            for (int i = 25; i < clanData.members.Length; i++)
                            {
                                otherMembers.Add(clanData.members[i]);
                            }

                            PlayFab.ClientModels.ExecuteCloudScriptRequest request2 = new PlayFab.ClientModels.ExecuteCloudScriptRequest()
                            {
                                FunctionName = "GetMembersInfo",
                                FunctionParameter = new { clp = otherMembers.ToArray() }
                            };
                            PlayFab.PlayFabClientAPI.ExecuteCloudScript(request2, (PlayFab.ClientModels.ExecuteCloudScriptResult result) =>
                            {
                                GetMembersInfoForAdmin(result, clanData.cl);
                            }, OnPlayfabError);
                        }
                    }
                }
            }
            else
            {
                clanMemberLeave.SetActive(true);
                clanMemberLevelUp.SetActive(false);

                // Regular members use the same batching, but their cells have no action buttons.
                if (clanData.members.Length <= 25)
                {
                    PlayFab.ClientModels.ExecuteCloudScriptRequest request = new PlayFab.ClientModels.ExecuteCloudScriptRequest()
                    {
                        FunctionName = "GetMembersInfo",
                        FunctionParameter = new { clp = clanData.members }
                    };
                    PlayFab.PlayFabClientAPI.ExecuteCloudScript(request, (PlayFab.ClientModels.ExecuteCloudScriptResult result) =>
                    {
                        GetMembersInfoForMember(result, clanData.cl);
                    }, OnPlayfabError);
                }
                else
                {
                    List<string> firstMembers = new List<string>();
                    for (int i = 0; i < 25; i++)
                    {
                        firstMembers.Add(clanData.members[i]);
                    }

                    PlayFab.ClientModels.ExecuteCloudScriptRequest request = new PlayFab.ClientModels.ExecuteCloudScriptRequest()
                    {
                        FunctionName = "GetMembersInfo",
                        FunctionParameter = new { clp = firstMembers.ToArray() }
                    };
                    PlayFab.PlayFabClientAPI.ExecuteCloudScript(request, (PlayFab.ClientModels.ExecuteCloudScriptResult result) =>
                    {
                        GetMembersInfoForMember(result, clanData.cl);
                    }, OnPlayfabError);
                    if (clanData.members.Length > 25)
                    {
                        List<string> otherMembers = new List<string>();
                        for (int i = 25; i < clanData.members.Length; i++)
                        {
                            otherMembers.Add(clanData.members[i]);
                        }

                        PlayFab.ClientModels.ExecuteCloudScriptRequest request2 = new PlayFab.ClientModels.ExecuteCloudScriptRequest()
                        {
                            FunctionName = "GetMembersInfo",
                            FunctionParameter = new { clp = otherMembers.ToArray() }
                        };
                        PlayFab.PlayFabClientAPI.ExecuteCloudScript(request2, (PlayFab.ClientModels.ExecuteCloudScriptResult result) =>
                        {
                            GetMembersInfoForMember(result, clanData.cl);
                        }, OnPlayfabError);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Parses the "members" array from the cloud script result and adds one admin cell per
    /// applicant. Each cell is prefixed "item2" so it sorts after members and the leader, given an
    /// orange background, and its action opens CLAdd. A LastLogin that fails to parse leaves that
    /// label unchanged.
    /// </summary>
    void GetPendingInfoForAdmin(PlayFab.ClientModels.ExecuteCloudScriptResult result)
    {
        JSONNode response = JSON.Parse(result.FunctionResult.ToString());
        foreach (JSONNode item in response["members"].Childs)
        {
            GameObject cell = NGUITools.AddChild(gridMembers, originalMemberCellAdmin);
            cell.name = "item2" + item["TitleInfo"]["DisplayName"].Value;
            cell.tag = "Temp";
            cell.GetComponent<MemberCell>().pfID = item["PlayFabId"].Value;
            cell.GetComponent<MemberCell>().name.text = string.IsNullOrEmpty(item["TitleInfo"]["DisplayName"].Value) ? item["PlayFabId"].Value : item["TitleInfo"]["DisplayName"].Value;
            try
            {
                cell.GetComponent<MemberCell>().lastlogin.text = DateTime.Parse(item["TitleInfo"]["LastLogin"].Value).ToLocalTime().ToString("dd.MM HH:mm");
            }
            catch { }
            cell.GetComponent<MemberCell>().backColor.spriteName = "orangeButton";
            cell.GetComponent<MemberCell>().action.text = Localization.Get("AcceptDiscard");
            EventDelegate addDelegate = new EventDelegate(this, "CLAdd");
            EventDelegate.Parameter parParameter = new EventDelegate.Parameter(cell.GetComponent<MemberCell>(), "member");
            addDelegate.parameters.SetValue(parParameter, 0);
            cell.GetComponent<MemberCell>().remove.onClick.Add(addDelegate);
        }
        gridMembers.GetComponent<UIGrid>().Reposition();
        gridMembers.transform.parent.GetComponent<UIScrollView>().ResetPosition();
    }

    /// <summary>
    /// Adds admin cells for members. The leader's cell is named "item0" so it comes first, and its
    /// action opens OpenLeaveClan, which deletes the clan for the leader. Every other member's
    /// action opens CLKick.
    /// </summary>
    void GetMembersInfoForAdmin(PlayFab.ClientModels.ExecuteCloudScriptResult result, string cl)
    {
        JSONNode response = JSON.Parse(result.FunctionResult.ToString());
        foreach (JSONNode item in response["members"].Childs)
        {
            GameObject cell = NGUITools.AddChild(gridMembers, originalMemberCellAdmin);
            cell.name = "item1" + item["TitleInfo"]["DisplayName"].Value;
            cell.tag = "Temp";
            cell.GetComponent<MemberCell>().pfID = item["PlayFabId"].Value;
            cell.GetComponent<MemberCell>().name.text = string.IsNullOrEmpty(item["TitleInfo"]["DisplayName"].Value) ? item["PlayFabId"].Value : item["TitleInfo"]["DisplayName"].Value;
            try
            {
                cell.GetComponent<MemberCell>().lastlogin.text = DateTime.Parse(item["TitleInfo"]["LastLogin"].Value).ToLocalTime().ToString("dd.MM HH:mm");
            }
            catch { }
            if (item["PlayFabId"].Value == cl)
            {
                cell.name = "item0";
                cell.GetComponent<MemberCell>().backColor2.spriteName = "ClanAdminLine";
                cell.GetComponent<MemberCell>().action.text = Localization.Get("DeleteClan");
                EventDelegate removeDelegate = new EventDelegate(this, "OpenLeaveClan");
                cell.GetComponent<MemberCell>().remove.onClick.Add(removeDelegate);
            }
            else
            {
                cell.GetComponent<MemberCell>().action.text = Localization.Get("Action");
                EventDelegate removeDelegate = new EventDelegate(this, "CLKick");
                EventDelegate.Parameter parParameter = new EventDelegate.Parameter(cell.GetComponent<MemberCell>(), "member");
                removeDelegate.parameters.SetValue(parParameter, 0);
                cell.GetComponent<MemberCell>().remove.onClick.Add(removeDelegate);
            }
        }
        gridMembers.GetComponent<UIGrid>().Reposition();
        gridMembers.transform.parent.GetComponent<UIScrollView>().ResetPosition();
    }

    /// <summary>
    /// Read-only roster for regular members. It uses the same naming and last-login text, and only
    /// the leader's row is highlighted.
    /// </summary>
    void GetMembersInfoForMember(PlayFab.ClientModels.ExecuteCloudScriptResult result, string cl)
    {
        JSONNode response = JSON.Parse(result.FunctionResult.ToString());
        foreach (JSONNode item in response["members"].Childs)
        {
            GameObject cell = NGUITools.AddChild(gridMembers, originalMemberCell);
            cell.name = "item1" + item["TitleInfo"]["DisplayName"].Value;
            cell.tag = "Temp";
            cell.GetComponent<MemberCell>().pfID = item["PlayFabId"].Value;
            cell.GetComponent<MemberCell>().name.text = string.IsNullOrEmpty(item["TitleInfo"]["DisplayName"].Value) ? item["PlayFabId"].Value : item["TitleInfo"]["DisplayName"].Value;
            if (item["PlayFabId"].Value == cl)
            {
                cell.name = "item0";
                cell.GetComponent<MemberCell>().backColor2.spriteName = "ClanAdminLine";
            }
            try
            {
                cell.GetComponent<MemberCell>().lastlogin.text = DateTime.Parse(item["TitleInfo"]["LastLogin"].Value).ToLocalTime().ToString("dd.MM HH:mm");
            }
            catch { }
        }
        gridMembers.GetComponent<UIGrid>().Reposition();
        gridMembers.transform.parent.GetComponent<UIScrollView>().ResetPosition();
    }

    /// <summary>
    /// Switches the leader's view between applications and members, then rebuilds the whole roster
    /// with new requests.
    /// </summary>
    public void AdminWatchMembers()
    {
        adminWatchMembers = !adminWatchMembers;
        OpenMemberMenu();
    }

    /// <summary>
    /// Shows the cost of the next level from the stored level: 1 needs 100, 2 needs 250, 3 needs
    /// 500 and 4 needs 1000. The number is inserted into the localized ClanLevelUpInfo format. Any
    /// other level shows the maximum-level text.
    /// </summary>
    public void OpenLevelUpClan()
    {
        clanMember.SetActive(false);
        clanLevelUp.SetActive(true);
        ClanData clanData = PlayFab.Json.JsonWrapper.DeserializeObject<ClanData>(ObscuredPrefs.GetString("clanData"));
        switch (clanData.level)
        {
            case 1:
                clanLevelUpInfo.text = string.Format(Localization.Get("ClanLevelUpInfo"), 100.ToString());
                break;
            case 2:
                clanLevelUpInfo.text = string.Format(Localization.Get("ClanLevelUpInfo"), 250.ToString());
                break;
            case 3:
                clanLevelUpInfo.text = string.Format(Localization.Get("ClanLevelUpInfo"), 500.ToString());
                break;
            case 4:
                clanLevelUpInfo.text = string.Format(Localization.Get("ClanLevelUpInfo"), 1000.ToString());
                break;
            default:
                clanLevelUpInfo.text = Localization.Get("ClanLevelUpMax");
                break;
        }
    }

    /// <summary>
    /// On success, stores the upgraded clan data and reopens the clan menu. The analytics label
    /// includes the new level, for example "LevelUp3".
    /// </summary>
    public void LevelUpClan()
    {
        Clans.ClanAPI.LevelUp((Clans.ClanRequest result) =>
        {
            if (result.success)
            {
                GoogleAnalyticsV3.instance.LogEvent(new EventHitBuilder()
                    .SetEventCategory("MainMenu")
                    .SetEventAction("Clans")
                    .SetEventLabel("LevelUp" + result.clanData.level));
                ObscuredPrefs.SetString("clanData", PlayFab.Json.JsonWrapper.SerializeObject(result.clanData));
                OpenClansMenu();
            }
            else
            {
                clanError.ShowError(result.error);
            }
        });
    }
    #endregion
    #region Rewards
    /// <summary>
    /// Only opens outside a Photon room. When logged in, it asks the CheckIn cloud script for the
    /// streak, and the reward is granted by the server side of that call.
    /// </summary>
    public void OpenRewardsMenu()
    {
        if (!PhotonNetwork.inRoom)
        {
            mn.mainMenu.SetActive(false);
            mn.worldMenu.SetActive(false);
            rewardsMenu.SetActive(true);
            storeMenu.SetActive(false);
            purchaseMenu.SetActive(false);

            if (PlayFab.PlayFabClientAPI.IsClientLoggedIn())
            {
                PlayFab.ClientModels.ExecuteCloudScriptRequest request = new PlayFab.ClientModels.ExecuteCloudScriptRequest()
                {
                    FunctionName = "CheckIn"
                };
                PlayFab.PlayFabClientAPI.ExecuteCloudScript(request, OnCheckInCallback, OnPlayfabError);
            }
        }
    }

    /// <summary>
    /// Shows the first "days" award slots. For example, days = 3 lights slots 0 to 2, and after a
    /// grant slot 2 gets its animation and line.
    /// </summary>
    void OnCheckInCallback(PlayFab.ClientModels.ExecuteCloudScriptResult result)
    {
        JSONNode response = JSON.Parse(result.FunctionResult.ToString());
        int rewarddays = response["days"].AsInt;
        ObscuredPrefs.SetInt("rewarddays", rewarddays);

        for (int i = 0; i < rewarddays; i++)
        {
            rewards[i].award.SetActive(true);
        }

        // The grant branch runs only when the result contains a reward field. It sets the next
        // eligible time to now plus 24 hours in Unix seconds, schedules a reminder 86400 seconds
        // away, and re-reads inventory and balances.
        if (response["reward"] != null)
        {
            ObscuredPrefs.SetInt("NextEligibleGrant", (int)(System.DateTime.UtcNow.Subtract(new System.DateTime(1970, 1, 1))).Add(new System.TimeSpan(24, 0, 0)).TotalSeconds);
            LocalNotifications.SendNotification(3, 86400, Localization.Get("NotificationTitle"), Localization.Get("NotificationMessage"),
                new Color32(255, 68, 68, 255), true, true, true, "app_icon");

            GetPlayerItems();
            UpdateRewardIcon();
            if (rewarddays > 0 && rewarddays <= rewards.Length)
            {
                rewards[rewarddays - 1].awardAnim.enabled = true;
                rewards[rewarddays - 1].awardLine.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Shows the active gift icon once the current Unix time in seconds passes NextEligibleGrant.
    /// With no stored value it reads as 0, so the icon starts active.
    /// </summary>
    void UpdateRewardIcon() // иконка с подарком в топ-меню
    {
        if ((int)(System.DateTime.UtcNow.Subtract(new System.DateTime(1970, 1, 1))).TotalSeconds > ObscuredPrefs.GetInt("NextEligibleGrant"))
        {
            rewardIcon.spriteName = "AwardOnICO";
        }
        else
        {
            rewardIcon.spriteName = "AwardOffICO";
        }
    }

    public void CloseRewardsMenu()
    {
        mn.mainMenu.SetActive(true);
        rewardsMenu.SetActive(false);
        storeMenu.SetActive(false);
        purchaseMenu.SetActive(false);
    }
    #endregion
    #region Store
    /// <summary>
    /// Only opens outside a Photon room. Labels are first filled from each entry's current
    /// storePrice, which is the inspector value or the last fetched price, and then updated when
    /// PlayFab returns the "Main" store. A live offer banner is also shown, limited only by the
    /// 48-hour window.
    /// </summary>
    public void OpenStore()
    {
        if (!PhotonNetwork.inRoom)
        {
            IAPInitialize();
            mn.mainMenu.SetActive(false);
            mn.worldMenu.SetActive(false);
            storeMenu.SetActive(true);
            rewardsMenu.SetActive(false);
            purchaseMenu.SetActive(false);

            foreach (Store item in store)
            {
                if (item.price > item.storePrice)
                {
                    // Example: price 500, storePrice 300, vc "GM" gives a struck "500" and a sale
                    // label of "300". An "RM" item gets the localized PurchaseRub suffix on both.
                    item.priceLbl.text = "[s]" + item.price + (item.vc == "RM" ? " " + Localization.Get("PurchaseRub") : string.Empty) + "[s]";
                    item.saleLbl.text = item.storePrice + (item.vc == "RM" ? " " + Localization.Get("PurchaseRub") : string.Empty);
                    item.sale.SetActive(true);
                }
                else
                {
                    item.priceLbl.text = item.storePrice + (item.vc == "RM" ? " " + Localization.Get("PurchaseRub") : string.Empty);
                    item.sale.SetActive(false);
                }
            }

            if (PlayFab.PlayFabClientAPI.IsClientLoggedIn())
            {
                PlayFab.ClientModels.GetStoreItemsRequest request = new PlayFab.ClientModels.GetStoreItemsRequest()
                {
                    CatalogVersion = "Store",
                    StoreId = "Main"
                };

                PlayFab.PlayFabClientAPI.GetStoreItems(request, OnGetStoreItems, OnPlayfabError);
            }

            //offers
            JSONNode data = JSON.Parse(ObscuredPrefs.GetString("Offer"));
            if (data["OfferName"].Value != string.Empty)
            {
                double tsNow = (System.DateTime.UtcNow.Subtract(new System.DateTime(1970, 1, 1))).TotalMilliseconds;
                double t48h = 172800000.0;
                double tsOfferTime = double.Parse(data["OfferTime"].Value);
                // Unlike the popup in Start, there is no 24-hour limit here. The banner shows for
                // the whole 48 hours after OfferTime.
                if (tsOfferTime + t48h > tsNow)
                {
                    storeOffer.SetActive(true);
                    ShowOffer(storeOffer.GetComponent<Offer>());
                    storeOffer.GetComponent<Offer>().timeLeft = (float)((tsOfferTime + t48h - tsNow) / 1000.0);
                }
            }
        }
    }
    /// <summary>
    /// Matches each store item to a local entry by ItemId and takes the price for that entry's
    /// currency code, then redraws its labels with the same sale rule as OpenStore. Entries the
    /// store does not list keep their earlier price.
    /// </summary>
    void OnGetStoreItems(PlayFab.ClientModels.GetStoreItemsResult result)
    {
        foreach (PlayFab.ClientModels.StoreItem item in result.Store)
        {
            foreach (Store item2 in store)
            {
                if (item2.name == item.ItemId)
                {
                    item2.storePrice = (int)item.VirtualCurrencyPrices[item2.vc];
                    if (item2.price > item2.storePrice)
                    {
                        item2.priceLbl.text = "[s]" + item2.price + (item2.vc == "RM" ? " " + Localization.Get("PurchaseRub") : string.Empty) + "[s]";
                        item2.saleLbl.text = item2.storePrice + (item2.vc == "RM" ? " " + Localization.Get("PurchaseRub") : string.Empty);
                        item2.sale.SetActive(true);
                    }
                    else
                    {
                        item2.priceLbl.text = item2.storePrice + (item2.vc == "RM" ? " " + Localization.Get("PurchaseRub") : string.Empty);
                        item2.sale.SetActive(false);
                    }
                }
            }
        }
    }
    /// <summary>
    /// Remembers the item and opens the purchase panel. The button reads as already bought when the
    /// ownership pref is set, or as not enough money when a gem-priced item costs more than the
    /// mirrored gemcount. The button is re-enabled here after BuyProductID disables it.
    /// </summary>
    public void PrepareToBuy(string itemName)
    {
        itemToBuy = itemName;
        purchaseMenu.SetActive(true);
        storeMenu.SetActive(false);
        purchaseBuy.GetComponent<UIButton>().isEnabled = true;
        if (ObscuredPrefs.GetBool(itemToBuy))
        {
            purchaseBuy.text = Localization.Get("Baught");
        }
        else
        {
            purchaseBuy.text = Localization.Get("Buy");
        }
        purchaseTitle.text = Localization.Get("PurchaseTitle") + "\"" + Localization.Get("Title" + itemToBuy) + "\"";
        purchaseDesc.text = Localization.Get("Desc" + itemToBuy);

        foreach (Store item in store)
        {
            if (item.name == (itemToBuy) && item.vc == "GM" && item.storePrice > ObscuredPrefs.GetInt("gemcount") && !ObscuredPrefs.GetBool(itemToBuy))
            {
                purchaseBuy.text = Localization.Get("NotEnoughMoney");
            }
        }
    }
    #endregion
    #region InAppPurchasing
    /// <summary>
    /// Builds the Unity IAP catalogue from every "RM" entry, using the consumable flag to choose
    /// the type, plus the current offer as a consumable. Initialization is asynchronous and ends in
    /// OnInitialized or OnInitializeFailed. Non-"RM" entries are never registered with IAP.
    /// </summary>
    void IAPInitialize()
    {
        if (IsInitialized()) return; //already initialized

        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

        foreach (Store item in store)
        {
            if (item.vc == "RM" && item.consumable)
            {
                builder.AddProduct(item.name, ProductType.Consumable);
            }
            else if (item.vc == "RM")
            {
                builder.AddProduct(item.name, ProductType.NonConsumable);
            }
        }

        JSONNode data = JSON.Parse(ObscuredPrefs.GetString("Offer"));
        if (!string.IsNullOrEmpty(data["OfferName"].Value))
        {
            builder.AddProduct(data["OfferName"].Value, ProductType.Consumable);
        }

        UnityPurchasing.Initialize(this, builder); //Finish initializing
    }

    /// <summary>
    /// Items already owned are ignored. "RM" items go through Unity IAP and finish in
    /// ProcessPurchase. Other currencies are bought directly from PlayFab at storePrice, with the
    /// button disabled while the request is pending.
    /// </summary>
    public void BuyProductID()
    {
        if (ObscuredPrefs.GetBool(itemToBuy))
        {
            return;
        }
        foreach (Store item in store)
        {
            if (item.name == (itemToBuy))
            {
                if (item.vc == "RM") // buying with real money
                {
                    if (IsInitialized())
                    {
                        Product product = m_StoreController.products.WithID(itemToBuy);

                        if (product != null && product.availableToPurchase)
                        {
                            Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));
                            m_StoreController.InitiatePurchase(product);
                        }
                        else
                        {
                            Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
                        }
                    }
                    else
                    {
                        Debug.Log("BuyProductID FAIL. Not initialized.");
                    }
                }
                else // buying with game money
                {
                    purchaseBuy.GetComponent<UIButton>().isEnabled = false;
                    PlayFab.ClientModels.PurchaseItemRequest request = new PlayFab.ClientModels.PurchaseItemRequest()
                    {
                        ItemId = itemToBuy,
                        Price = item.storePrice,
                        VirtualCurrency = item.vc
                    };
                    PlayFab.PlayFabClientAPI.PurchaseItem(request, (PlayFab.ClientModels.PurchaseItemResult purchaseResult) =>
                    {
                        // The button is re-enabled only on success. After a failure it stays
                        // disabled until PrepareToBuy runs again.
                        purchaseBuy.GetComponent<UIButton>().isEnabled = true;
                        foreach (PlayFab.ClientModels.ItemInstance items in purchaseResult.Items)
                        {
                            purchaseMenu.SetActive(false);
                            storeMenu.SetActive(true);
                            // Each granted item lowers the mirrored gemcount by its unit price and
                            // is marked owned, so the UI updates without a new inventory read.
                            ObscuredPrefs.SetInt("gemcount", ObscuredPrefs.GetInt("gemcount") - (int)items.UnitPrice);
                            ObscuredPrefs.SetBool(items.ItemId, true);
                            mn.moneyUpdate();
                            GoogleAnalyticsV3.instance.LogEvent(new EventHitBuilder().SetEventCategory("Store").SetEventAction("Buy").SetEventLabel(items.ItemId));
                        }
                    }, OnPlayfabError);
                }
            }
        }
    }

    /// <summary>
    /// Buys whatever offer name is currently stored. The purchase only works after IAPInitialize
    /// has registered that name and initialization has finished.
    /// </summary>
    public void BuyOffer()
    {
        JSONNode data = JSON.Parse(ObscuredPrefs.GetString("Offer"));
        string offerToBuy = data["OfferName"].Value;

        if (IsInitialized())
        {
            Product product = m_StoreController.products.WithID(offerToBuy);

            if (product != null && product.availableToPurchase)
            {
                Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));
                m_StoreController.InitiatePurchase(product);
            }
            else
            {
                Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
            }
        }
        else
        {
            Debug.Log("BuyProductID FAIL. Not initialized.");
        }
    }

    public void CancelPurchase()
    {
        purchaseMenu.SetActive(false);
        storeMenu.SetActive(true);
    }

    public void RestorePurchase()
    {
        if (IsInitialized())
        {
            // RestoreTransactions is iOS-only.
            if (Application.platform == RuntimePlatform.IPhonePlayer ||
                Application.platform == RuntimePlatform.OSXPlayer)
            {
                print("RestorePurchases started ...");

                // The Apple extension replays earlier transactions through ProcessPurchase. Its
                // callback only logs whether the restore request succeeded.
                var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();
                apple.RestoreTransactions(delegate (bool result)
                {
                    print("RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");
                });
            }
        }
    }

    /// <summary>
    /// Both handles are set together in OnInitialized, so checking both tells whether IAP
    /// initialization has finished.
    /// </summary>
    private bool IsInitialized()
    {
        return m_StoreController != null && m_StoreExtensionProvider != null;
    }

    /// <summary>
    /// Called by Unity IAP once the products are registered. From here on, BuyProductID and
    /// BuyOffer can start purchases.
    /// </summary>
    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        Debug.Log("OnInitialized: PASS");
        m_StoreController = controller;
        m_StoreExtensionProvider = extensions;
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
    }


    /// <summary>
    /// Unpacks the Google Play receipt: Payload is a string containing JSON with "json" and
    /// "signature". The "json" node is written as a quoted, escaped string, so backslashes and the
    /// outer quotes are removed. For example, "{\"productId\":\"x\"}" becomes {"productId":"x"},
    /// which is then sent to PlayFab with the signature.
    /// </summary>
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        JSONNode receiptData = JSON.Parse(args.purchasedProduct.receipt);
        JSONNode payload = JSON.Parse((string)receiptData["Payload"]);
        string receipt = payload["json"].ToString().Replace(@"\", string.Empty);
        receipt = receipt.Substring(1, receipt.Length - 2);
        string signature = System.Text.RegularExpressions.Regex.Replace((string)payload["signature"], @"(\"")", string.Empty);
        PlayFab.ClientModels.ValidateGooglePlayPurchaseRequest request = new PlayFab.ClientModels.ValidateGooglePlayPurchaseRequest()
        {
            ReceiptJson = receipt,
            Signature = signature
        };

        // After validation succeeds, the menus are restored and the inventory and store refreshed.
        // If the product id matches the current offer, the BoughtOffer cloud script runs and its
        // result replaces the stored Offer JSON.
        PlayFab.PlayFabClientAPI.ValidateGooglePlayPurchase(request, (PlayFab.ClientModels.ValidateGooglePlayPurchaseResult result) =>
        {
            mainMenu.SetActive(true);
            offerMenu.SetActive(false);
            GetPlayerItems();
            OpenStore();
            GoogleAnalyticsV3.instance.LogEvent(new EventHitBuilder().SetEventCategory("Store").SetEventAction("Buy").SetEventLabel(itemToBuy));

            JSONNode item = JSON.Parse(receipt);
            JSONNode data = JSON.Parse(ObscuredPrefs.GetString("Offer"));
            if (item["productId"].Value == data["OfferName"].Value)
            {
                PlayFab.ClientModels.ExecuteCloudScriptRequest requestBought = new PlayFab.ClientModels.ExecuteCloudScriptRequest()
                {
                    FunctionName = "BoughtOffer",
                    FunctionParameter = new { itemId = item["productId"].Value }
                };
                PlayFab.PlayFabClientAPI.ExecuteCloudScript(requestBought, (PlayFab.ClientModels.ExecuteCloudScriptResult ofresult) =>
                {
                    ObscuredPrefs.SetString("Offer", ofresult.FunctionResult.ToString());
                }, OnPlayfabError);
            }
        }, OnPlayfabError);


        // Complete is returned at once, while the PlayFab validation is still running. Unity IAP
        // therefore finishes the transaction without waiting for the result.
        return PurchaseProcessingResult.Complete;
    }

    /// <summary>
    /// Only logs the store-specific id and the failure reason. No panel is changed and no state is
    /// reset.
    /// </summary>
    public void OnPurchaseFailed(Product item, PurchaseFailureReason r)
    {
        Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}",
            item.definition.storeSpecificId, r));
    }
    #endregion
}
