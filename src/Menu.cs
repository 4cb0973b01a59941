/*
 * Runs a Unity main menu built with NGUI. It switches panels for settings, profile, leaderboards,
 * car select and the online world menu, and keeps every preference in ObscuredPrefs. The online
 * path runs OpenWorldMenu (after a PlayFab login), then _openWorldMenu to connect through
 * PhotonMenu, then SelectMode4, then GetServerList, which lists Photon rooms whose "mode" property
 * equals selectedMode. Room creation runs OpenNewServer, then the plus and minus buttons, then
 * UpdateNewServer, which clamps the newRoom* indexes against the modes array, then CreateNewRoom,
 * which publishes "map", "mode" and an optional "pass" as lobby properties. Generated rows carry
 * the "Temp" tag, and GetServerList, GetRoomInfo and UpdateLeaders each start by destroying every
 * Temp object in the scene, so rebuilding one list wipes the rows of any other. Leaderboards come
 * from PlayFab statistics named period plus board, or from PlayFab title data JSON for clans.
 */
using System;
using System.Text.RegularExpressions;
using ExitGames.Client.Photon;
using PlayFab;
using PlayFab.Json;
using PlayFab.ClientModels;
using UnityEngine;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// Holds inspector references to every panel, label and button of the menu, plus the state of the
/// room being set up. Public methods are wired to NGUI button callbacks; the private fields keep
/// the selection between those callbacks.
/// </summary>
public class Menu : MonoBehaviour {
    /// <summary>
    /// A single track of a mode. CreateNewRoom writes mapID into room property "map", and room
    /// listings match it back. mapName is used both as a localization key and as a Resources
    /// texture path in MapUpdate.
    /// </summary>
    [Serializable]
    public class Map {
        public int mapID;
        public string levelName;
        public string mapName;
    }

    /// <summary>
    /// A game mode. modeID is the value stored in room property "mode" and in selectedMode.
    /// minPlayers and maxPlayers bound newRoomPlayers in UpdateNewServer. maps lists the tracks
    /// offered for the mode.
    /// </summary>
    [Serializable]
    public class Mode {
        public int modeID;
        public string name;
        public int minPlayers;
        public int maxPlayers;
        public Map[] maps;
    }

    /// <summary>
    /// Serialized per-level data. Type picks one of four scoring kinds, and score1 to score3 with
    /// driftTimeToGo hold per-level numbers filled in through serialization.
    /// </summary>
    [Serializable]
    public class Level {
        public enum Type {
            time,
            countDown,
            drift,
            coins
        }

        public Type type;
        public string obscuredName;
        public string levelName;
        public string mapName;
        public int score1;
        public int score2;
        public int score3;
        public int driftTimeToGo;
    }

    /// <summary>
    /// The position of a mode in this array is what newRoomMode stores. selectedMode and the room
    /// "mode" property hold modeID values instead, and OpenNewServer converts one to the other by
    /// searching modeID.
    /// </summary>
    public Mode[] modes;
    public Level[] levels;
    public LeaderboardButton[] leaderboardButtons;
    public GameObject leaderboardArrowLeft;
    public GameObject leaderboardArrowRight;
    public UILabel leaderboardTitle;
    public GameObject myCarSelectMenu;
    /// <summary>
    /// Entry 0 is hidden whenever a sub-panel (settings, about, profile, leaderboard, car select)
    /// opens and is shown again when that panel closes.
    /// </summary>
    public GameObject[] scrolMenu;
    public GameObject worldMenu;
    public GameObject mainMenu;
    public GameObject aboutMe;
    public GameObject settings;
    public GameObject karmaLine;
    public GameObject linkIcon;
    /// <summary>
    /// OpenProfileMenu writes entries 0 through 12, so the array needs at least 13 labels.
    /// </summary>
    public UILabel[] scores;
    /// <summary>
    /// Index map used in this class: 0 and 1 are map minus and plus, 2 and 3 are players minus and
    /// plus, 4 and 5 are mode minus and plus, 6 and 7 are control, 8 and 9 are quality, 12 and 13
    /// are anti-aliasing, 14 and 15 are smoke. Disabling a button at the end of its range is the
    /// only thing that keeps each index in range.
    /// </summary>
    public UIButton[] buttons;
    public UILabel moneyCount;
    public UILabel gemCount;
    public GameObject menuServerList;
    public GameObject menuNewServer;
    public GameObject menuRoom;
    public GameObject menuRoomFootball;
    public GameObject menuPassword;
    public GameObject originalGridCell;
    public GameObject originalGridCellButton;
    public GameObject originalGridLeaderboard;
    public GameObject gridRooms;
    public GameObject gridLeaderboard;
    public UIScrollView scrollRooms;
    public GameObject gridPlayers;
    public GameObject exitButton;
    public GameObject gridPlayersFootballNone1;
    public GameObject gridPlayersFootballNone2;
    public GameObject gridPlayersFootballBlue;
    public GameObject gridPlayersFootballRed;
    public GameObject exitButtonFootball;
    public GameObject footballChooseSide;
    public UILabel plCount;
    public UILabel showHideRooms;
    public UILabel roomName;
    public UILabel roomPass;
    public UILabel roomMode;
    public UILabel roomPlayers;
    public UILabel roomMapName;
    public UILabel inRoomName;
    public UILabel inRoomMode;
    public UILabel inRoomPlayers;
    public UILabel inRoomMapName;
    public UILabel inRoomWait;
    public UILabel inRoomFootballWait;
    /// <summary>
    /// Eight mode icons. The icon index is not the modeID: modes 0, 3, 2, 4, 5, 6, 1 and 7 light
    /// icons 0, 1, 2, 3, 4, 5, 6 and 7 respectively.
    /// </summary>
    public UISprite[] modeIcons;
    public Animation moneyAddAnimation;
    public Animation turboHelp;
    public GameObject roomMap;
    public GameObject profileMenu;
    public GameObject unlinkAccountMenu;
    public GameObject leaderboardMenu;
    public GameObject VK;
    public GameObject chaseDesc;
    public UILabel control;
    public UILabel quality;
    public UILabel aa;
    public UILabel blur;
    public UILabel smoke;
    public UILabel language;
    public UILabel sound;
    public AudioSource music;
    public QualityControl qualityControl;
    public PhotonConnectManager photonConnectManager;
    public AspectRatioUI aspectRatio;

    /// <summary>
    /// A modeID, not an index into modes. It filters GetServerList and seeds newRoomMode in
    /// OpenNewServer. _openWorldMenu resets it to 4 every time the world menu opens.
    /// </summary>
    private CodeStage.AntiCheat.ObscuredTypes.ObscuredInt selectedMode = 0;
    /// <summary>
    /// Capacity of the room to be created. UpdateNewServer keeps it within the chosen mode's
    /// minPlayers and maxPlayers and makes it even for mode 6. CreateNewRoom casts it to byte.
    /// </summary>
    private CodeStage.AntiCheat.ObscuredTypes.ObscuredInt newRoomPlayers = 4;
    /// <summary>
    /// An index into modes[newRoomMode].maps. It is not reset when the mode changes;
    /// UpdateNewServer pulls it down to the last valid map instead.
    /// </summary>
    private CodeStage.AntiCheat.ObscuredTypes.ObscuredInt newRoomMap = 0;
    /// <summary>
    /// An index into the modes array. ModeMinus and ModePlus step it without checks, so its range
    /// depends on UpdateNewServer disabling buttons 4 and 5 at the ends.
    /// </summary>
    private CodeStage.AntiCheat.ObscuredTypes.ObscuredInt newRoomMode = 0;
    /// <summary>
    /// OpenNewServer fills it with a random "RoomNNNN" name and ChangeRoomName overwrites it with
    /// typed text. CreateNewRoom replaces it again if IsSwear matches.
    /// </summary>
    private string newRoomName = null;
    [HideInInspector]
    public string selectedRoom = null;
    [HideInInspector]
    public bool interstitialShown = false;
    /// <summary>
    /// Seconds left on a countdown. GetServerList sets it to 2.9 and OnDrag sets it to 2.5, and
    /// Update lowers it each frame while it is positive.
    /// </summary>
    [HideInInspector]
    public float roomsTimeout = 0;
    /// <summary>
    /// A one-shot flag. When Update sees it set, Update clears it and then opens the world menu.
    /// </summary>
    private bool thisInterstitialShown;
    /// <summary>
    /// The room that JoinRoom remembers when a password is needed. EnterPassword compares input
    /// against its roomPass, so EnterPassword relies on a preceding password JoinRoom.
    /// </summary>
    private RoomName joinRoom;
    /// <summary>
    /// While true, SelectTeamBlue and SelectTeamRed return at once and the local team cannot
    /// change.
    /// </summary>
    [HideInInspector]
    public bool teamLock;
    /// <summary>
    /// A cooldown of one second started by a successful team switch. It blocks further switches
    /// until Update counts it down to zero or below.
    /// </summary>
    private float teamSelectTimer = 0;
    /// <summary>
    /// Joined with leaderboardPeriod to form both the PlayFab statistic name and the ObscuredPrefs
    /// key, so "month" plus "races" reads statistic and pref "monthraces". The value "Clans"
    /// switches UpdateLeaders to title data.
    /// </summary>
    private string leaderboardName = "races";
    private string leaderboardPeriod = "month";
    /// <summary>
    /// Counts taps for EasterClick. Only the tenth tap triggers the cloud call.
    /// </summary>
    private CodeStage.AntiCheat.ObscuredTypes.ObscuredInt easterClicks = 0;
    private string authCode = string.Empty;

    /// <summary>
    /// Init restores language, sound and currency before the first frame. Both the drag start and
    /// drag end of the room list call OnDrag. AspectFix then reapplies the aspect ratio every 5
    /// seconds, starting 5 seconds in.
    /// </summary>
    void Start() {
        Init();
        aspectRatio.SetAspectRatio();
        scrollRooms.onDragStarted += OnDrag;
        scrollRooms.onDragFinished += OnDrag;
        InvokeRepeating("AspectFix", 5, 5);
    }

    private void AspectFix() {
        aspectRatio.SetAspectRatio();
    }

    // Update is called once per frame
    void Update() {
        // Both timers drop only while positive, so they stop at zero or just below it. Callers
        // test "> 0", so any leftover at or below zero counts as expired.
        if (roomsTimeout > 0) {
            roomsTimeout -= Time.deltaTime;
        }

        if (teamSelectTimer > 0) {
            teamSelectTimer -= Time.deltaTime;
        }

        // The flag is cleared before _openWorldMenu runs, so one set opens the world menu only
        // once.
        if (thisInterstitialShown) {
            thisInterstitialShown = false;
            _openWorldMenu();
        }
    }

    /// <summary>
    /// Applies the saved language and music state, refreshes the coin and gem labels, and shows the
    /// VK panel only while the "podpiskaNew" pref is not true.
    /// </summary>
    public void Init() {
        //music
        languageUpdate();
        soundUpdate();

        moneyUpdate();

        bool podpiskaNew = ObscuredPrefs.GetBool("podpiskaNew");
        if (!podpiskaNew) {
            VK.SetActive(true);
        } else {
            VK.SetActive(false);
        }
    }

    /// <summary>
    /// Each settings label is refreshed from prefs on opening, so the panel shows stored values and
    /// not whatever the labels held before.
    /// </summary>
    public void OpenSettings() {
        GoogleAnalyticsV3.instance.LogEvent(new EventHitBuilder()
            .SetEventCategory("MainMenu")
            .SetEventAction("Settings")
            .SetEventLabel("Enter"));
        settings.SetActive(true);
        scrolMenu[0].SetActive(false);

        // The UpdateQuality call in this list also calls QualitySettings.SetQualityLevel, so
        // opening settings reapplies the stored quality level.
        UpdateControl();
        UpdateQuality();
        UpdateAA();
        UpdateSmoke();
        UpdateBlur();
        languageUpdate();
        soundUpdate();
    }

    public void OpenAboutMe() {
        GoogleAnalyticsV3.instance.LogEvent(new EventHitBuilder()
            .SetEventCategory("MainMenu")
            .SetEventAction("About")
            .SetEventLabel("Enter"));
        aboutMe.SetActive(true);
        scrolMenu[0].SetActive(false);
    }

    /// <summary>
    /// Hides both about and settings, so one back button can serve either panel.
    /// </summary>
    public void CloseAboutMe() {
        aboutMe.SetActive(false);
        settings.SetActive(false);
        scrolMenu[0].SetActive(true);
    }

    /// <summary>
    /// If no PlayFab client is logged in, only PlayfabLogin is called, and this call does not open
    /// the world menu in that branch.
    /// </summary>
    public void OpenWorldMenu() {
        if (!PlayFabClientAPI.IsClientLoggedIn()) {
            GetComponent<PhotonMenu>().PlayfabLogin();
        } else {
            GoogleAnalyticsV3.instance.LogEvent(new EventHitBuilder()
                .SetEventCategory("MainMenu")
                .SetEventAction("Start")
                .SetEventLabel("Enter"));
            _openWorldMenu();
        }
    }

    private void _openWorldMenu() {
        // needConnection is set before Connect, and CloseWorldMenu clears it before Disconnect.
        // photonConnectManager reads this flag.
        photonConnectManager.needConnection = true;
        GetComponent<PhotonMenu>().Connect();
        mainMenu.SetActive(false);
        worldMenu.SetActive(true);
        menuServerList.SetActive(true);
        menuNewServer.SetActive(false);
        menuRoom.SetActive(false);
        menuRoomFootball.SetActive(false);
        // Starting on mode 4 also runs GetServerList, which returns at once unless worldMenu and
        // menuServerList are both active, as they were set just above.
        SelectMode4();
    }

    /// <summary>
    /// Each SelectModeN stores modeID N, dims all eight icons to alpha 0.6 except one at full
    /// opacity, then rebuilds the list. For mode 4 the lit icon is modeIcons[3].
    /// </summary>
    public void SelectMode4() {
        selectedMode = 4;
        modeIcons[0].color = new Color(1, 1, 1, 0.6f);
        modeIcons[1].color = new Color(1, 1, 1, 0.6f);
        modeIcons[2].color = new Color(1, 1, 1, 0.6f);
        modeIcons[3].color = new Color(1, 1, 1);
        modeIcons[4].color = new Color(1, 1, 1, 0.6f);
        modeIcons[5].color = new Color(1, 1, 1, 0.6f);
        modeIcons[6].color = new Color(1, 1, 1, 0.6f);
        modeIcons[7].color = new Color(1, 1, 1, 0.6f);
        GetServerList();
    }

    /// <summary>
    /// Mode 0 lights icon 0.
    /// </summary>
    public void SelectMode0() {
        selectedMode = 0;
        modeIcons[0].color = new Color(1, 1, 1);
        modeIcons[1].color = new Color(1, 1, 1, 0.6f);
        modeIcons[2].color = new Color(1, 1, 1, 0.6f);
        modeIcons[3].color = new Color(1, 1, 1, 0.6f);
        modeIcons[4].color = new Color(1, 1, 1, 0.6f);
        modeIcons[5].color = new Color(1, 1, 1, 0.6f);
        modeIcons[6].color = new Color(1, 1, 1, 0.6f);
        modeIcons[7].color = new Color(1, 1, 1, 0.6f);
        GetServerList();
    }

    /// <summary>
    /// Mode 1 lights icon 6, not icon 1, following the icon order given on modeIcons.
    /// </summary>
    public void SelectMode1() {
        selectedMode = 1;
        modeIcons[0].color = new Color(1, 1, 1, 0.6f);
        modeIcons[1].color = new Color(1, 1, 1, 0.6f);
        modeIcons[2].color = new Color(1, 1, 1, 0.6f);
        modeIcons[3].color = new Color(1, 1, 1, 0.6f);
        modeIcons[4].color = new Color(1, 1, 1, 0.6f);
        modeIcons[5].color = new Color(1, 1, 1, 0.6f);
        modeIcons[6].color = new Color(1, 1, 1);
        modeIcons[7].color = new Color(1, 1, 1, 0.6f);
        GetServerList();
    }

    /// <summary>
    /// Mode 3 lights icon 1.
    /// </summary>
    public void SelectMode3() {
        selectedMode = 3;
        modeIcons[0].color = new Color(1, 1, 1, 0.6f);
        modeIcons[1].color = new Color(1, 1, 1);
        modeIcons[2].color = new Color(1, 1, 1, 0.6f);
        modeIcons[3].color = new Color(1, 1, 1, 0.6f);
        modeIcons[4].color = new Color(1, 1, 1, 0.6f);
        modeIcons[5].color = new Color(1, 1, 1, 0.6f);
        modeIcons[6].color = new Color(1, 1, 1, 0.6f);
        modeIcons[7].color = new Color(1, 1, 1, 0.6f);
        GetServerList();
    }

    /// <summary>
    /// Mode 2 lights icon 2.
    /// </summary>
    public void SelectMode2() {
        selectedMode = 2;
        modeIcons[0].color = new Color(1, 1, 1, 0.6f);
        modeIcons[1].color = new Color(1, 1, 1, 0.6f);
        modeIcons[2].color = new Color(1, 1, 1);
        modeIcons[3].color = new Color(1, 1, 1, 0.6f);
        modeIcons[4].color = new Color(1, 1, 1, 0.6f);
        modeIcons[5].color = new Color(1, 1, 1, 0.6f);
        modeIcons[6].color = new Color(1, 1, 1, 0.6f);
        modeIcons[7].color = new Color(1, 1, 1, 0.6f);
        GetServerList();
    }

    /// <summary>
    /// Mode 5 lights icon 4.
    /// </summary>
    public void SelectMode5() {
        selectedMode = 5;
        modeIcons[0].color = new Color(1, 1, 1, 0.6f);
        modeIcons[1].color = new Color(1, 1, 1, 0.6f);
        modeIcons[2].color = new Color(1, 1, 1, 0.6f);
        modeIcons[3].color = new Color(1, 1, 1, 0.6f);
        modeIcons[4].color = new Color(1, 1, 1);
        modeIcons[5].color = new Color(1, 1, 1, 0.6f);
        modeIcons[6].color = new Color(1, 1, 1, 0.6f);
        modeIcons[7].color = new Color(1, 1, 1, 0.6f);
        GetServerList();
    }

    /// <summary>
    /// Mode 6 lights icon 5.
    /// </summary>
    public void SelectMode6() {
        selectedMode = 6;
        modeIcons[0].color = new Color(1, 1, 1, 0.6f);
        modeIcons[1].color = new Color(1, 1, 1, 0.6f);
        modeIcons[2].color = new Color(1, 1, 1, 0.6f);
        modeIcons[3].color = new Color(1, 1, 1, 0.6f);
        modeIcons[4].color = new Color(1, 1, 1, 0.6f);
        modeIcons[5].color = new Color(1, 1, 1);
        modeIcons[6].color = new Color(1, 1, 1, 0.6f);
        modeIcons[7].color = new Color(1, 1, 1, 0.6f);
        GetServerList();
    }

    /// <summary>
    /// Mode 7 lights icon 7.
    /// </summary>
    public void SelectMode7() {
        selectedMode = 7;
        modeIcons[0].color = new Color(1, 1, 1, 0.6f);
        modeIcons[1].color = new Color(1, 1, 1, 0.6f);
        modeIcons[2].color = new Color(1, 1, 1, 0.6f);
        modeIcons[3].color = new Color(1, 1, 1, 0.6f);
        modeIcons[4].color = new Color(1, 1, 1, 0.6f);
        modeIcons[5].color = new Color(1, 1, 1, 0.6f);
        modeIcons[6].color = new Color(1, 1, 1, 0.6f);
        modeIcons[7].color = new Color(1, 1, 1);
        GetServerList();
    }

    /// <summary>
    /// A fixed table of (car, skin) pairs allowed into mode 5; car 15 qualifies with any skin. For
    /// example, car 3 with skin 4 returns true and car 3 with skin 0 returns false. GetServerList,
    /// CreateNewRoom and JoinRoom all gate mode 5 on this result, and the order of the terms does
    /// not matter.
    /// </summary>
    public static bool IsChaseCar(int selectedCar, int selectedSkin) {
        return (selectedCar == 0 && selectedSkin == 7) ||
               (selectedCar == 0 && selectedSkin == 10) ||
               (selectedCar == 1 && selectedSkin == 0) ||
               (selectedCar == 1 && selectedSkin == 4) ||
               (selectedCar == 2 && selectedSkin == 0) ||
               (selectedCar == 3 && selectedSkin == 4) ||
               (selectedCar == 3 && selectedSkin == 5) ||
               (selectedCar == 4 && selectedSkin == 7) ||
               (selectedCar == 5 && selectedSkin == 1) ||
               (selectedCar == 6 && selectedSkin == 1) ||
               (selectedCar == 6 && selectedSkin == 5) ||
               (selectedCar == 6 && selectedSkin == 9) ||
               (selectedCar == 7 && selectedSkin == 1) ||
               (selectedCar == 8 && selectedSkin == 5) ||
               (selectedCar == 8 && selectedSkin == 7) ||
               (selectedCar == 9 && selectedSkin == 2) ||
               (selectedCar == 10 && selectedSkin == 6) ||
               (selectedCar == 11 && selectedSkin == 2) ||
               (selectedCar == 11 && selectedSkin == 9) ||
               (selectedCar == 13 && selectedSkin == 1) ||
               (selectedCar == 13 && selectedSkin == 3) ||
               (selectedCar == 13 && selectedSkin == 7) ||
               (selectedCar == 8 && selectedSkin == 8) ||
               (selectedCar == 14 && selectedSkin == 3) ||
               (selectedCar == 14 && selectedSkin == 8) ||
               (selectedCar == 15) ||
               (selectedCar == 16 && selectedSkin == 1) ||
               (selectedCar == 16 && selectedSkin == 2) ||
               (selectedCar == 16 && selectedSkin == 7) ||
               (selectedCar == 16 && selectedSkin == 9);
    }

    /// <summary>
    /// A smaller table of (car, skin) pairs. Each pair here also appears in IsChaseCar, so every
    /// car for which this returns true also passes the mode 5 gate.
    /// </summary>
    public static bool IsCop(int car, int skin) {
        return (car == 0 && skin == 7) ||
               (car == 3 && skin == 4) ||
               (car == 6 && skin == 5) ||
               (car == 11 && skin == 2) ||
               (car == 16 && skin == 2);
    }

    /// <summary>
    /// Flips the stored "ShowFullRooms" flag and rebuilds the list, and GetServerList relabels the
    /// toggle to match.
    /// </summary>
    public void ShowHideFullRooms() {
        ObscuredPrefs.SetBool("ShowFullRooms", !ObscuredPrefs.GetBool("ShowFullRooms"));
        GetServerList();
    }

    /// <summary>
    /// Safe to call at any time: it does nothing unless the world menu and its server list panel
    /// are both active, which is why the mode selectors and ShowHideFullRooms call it without
    /// checks.
    /// </summary>
    public void GetServerList() {
        if (!worldMenu.activeSelf || !menuServerList.activeSelf) return;
        roomsTimeout = 2.9f;

        // The label is the online player count followed by a localized suffix, such as 57 plus the
        // "StartWaitPlayers" text.
        plCount.text = PhotonNetwork.countOfPlayers + Localization.Get("StartWaitPlayers");
        if (ObscuredPrefs.GetBool("ShowFullRooms")) {
            showHideRooms.text = Localization.Get("FullRoomsHide");
        } else {
            showHideRooms.text = Localization.Get("FullRoomsShow");
        }

        // Clears every Temp-tagged object in the scene before rebuilding, including room-player or
        // leaderboard rows if any exist.
        GameObject[] gameObjects = GameObject.FindGameObjectsWithTag("Temp");
        for (var i = 0; i < gameObjects.Length; i++) {
            NGUITools.Destroy(gameObjects[i]);
        }

        // Mode 5 shows an explanation instead of rooms when the current car and skin fail
        // IsChaseCar. The skin is read from a per-car key, so car 3 reads "selectedSkin3". The
        // grid has already been cleared, so it stays empty.
        if (selectedMode == 5 &&
            !IsChaseCar(ObscuredPrefs.GetInt("selectedCar"), ObscuredPrefs.GetInt("selectedSkin" + ObscuredPrefs.GetInt("selectedCar")))) {
            chaseDesc.SetActive(true);
            chaseDesc.GetComponent<UILabel>().text = Localization.Get("ChaseDesc");
            return;
        }

        // "cooldownmode3" holds a DateTime in ToBinary form. While that moment is later than now,
        // mode 3 shows the remaining time. For 125 seconds left, the int cast sends 125 to the int
        // NiceTime overload and the label ends in "2:05".
        if (selectedMode == 3 && DateTime.FromBinary(ObscuredPrefs.GetLong("cooldownmode3")) > DateTime.Now) {
            chaseDesc.SetActive(true);
            chaseDesc.GetComponent<UILabel>().text =
                Localization.Get("Cooldown") + NiceTime((int) (DateTime.FromBinary(ObscuredPrefs.GetLong("cooldownmode3")) - DateTime.Now)
                    .TotalSeconds);
            return;
        }

        // Reached only when neither gate applies, so the explanation label is hidden before rooms
        // are listed.
        chaseDesc.SetActive(false);
        // When not connected, the cleared grid is left empty and is not repositioned.
        if (PhotonNetwork.connected) {
            var i = 0;
            foreach (RoomInfo room in PhotonNetwork.GetRoomList()) {
                // Rooms must carry an int "mode" property, because the unboxing cast needs an int.
                // CreateNewRoom stores the modeID as an int.
                if ((int) room.customProperties["mode"] == selectedMode) {
                    // A room counts as full when playerCount reaches maxPlayers, and it is skipped
                    // unless "ShowFullRooms" is on.
                    if (!ObscuredPrefs.GetBool("ShowFullRooms") && room.playerCount >= room.maxPlayers) continue;
                    // Each listed room adds four cells in order: name, map name, player count and
                    // a join button. i counts cells, so the first room's cells are named item0 to
                    // item3 and the second room starts at item4.
                    var item = NGUITools.AddChild(gridRooms, originalGridCell);
                    item.name = "item" + (i++);
                    item.tag = "Temp";
                    item.GetComponent<UILabel>().text = room.name;

                    item = NGUITools.AddChild(gridRooms, originalGridCell);
                    item.name = "item" + (i++);
                    item.tag = "Temp";
                    // The map label is found through the mode with this modeID and then the map
                    // with the room's "map" id. If nothing matches, the cell keeps the text of the
                    // template.
                    foreach (Mode mode in modes) {
                        if (mode.modeID != selectedMode) continue;
                        foreach (Map map in mode.maps) {
                            if (map.mapID == (int) room.customProperties["map"]) {
                                item.GetComponent<UILabel>().text = Localization.Get(map.mapName);
                            }
                        }
                    }

                    item = NGUITools.AddChild(gridRooms, originalGridCell);
                    item.name = "item" + (i++);
                    item.tag = "Temp";
                    // Shown as current over capacity, for example "3/6".
                    item.GetComponent<UILabel>().text = room.playerCount + "/" + room.maxPlayers;

                    item = NGUITools.AddChild(gridRooms, originalGridCellButton);
                    item.name = "item" + (i++);
                    item.tag = "Temp";
                    // A password room shows the "StartRoomPass" caption, and its RoomName
                    // component keeps the password from the room property so JoinRoom and
                    // EnterPassword can compare against it.
                    if (room.customProperties.ContainsKey("pass")) {
                        item.GetComponent<UILocalize>().key = "StartRoomPass";
                        item.GetComponent<RoomName>().roomPass = room.customProperties["pass"].ToString();
                    }

                    item.GetComponent<RoomName>().roomName = room.name;

                    // The click calls JoinRoom by name with this cell's RoomName as its single
                    // argument, so JoinRoom must keep one parameter that accepts a RoomName.
                    var eventDelegate = new EventDelegate(this, "JoinRoom");
                    var par = new EventDelegate.Parameter(item.GetComponent<RoomName>(), "room");
                    eventDelegate.parameters.SetValue(par, 0);
                    item.GetComponent<UIButton>().onClick.Add(eventDelegate);
                }
            }

            // Repositioning after all cells are added lays them out, and ResetPosition returns the
            // scroll view to its start.
            gridRooms.GetComponent<UIGrid>().Reposition();
            scrollRooms.ResetPosition();
        }
    }

    /// <summary>
    /// Called at both the start and the end of a drag on the room list, resetting the countdown to
    /// 2.5 seconds each time.
    /// </summary>
    void OnDrag() {
        roomsTimeout = 2.5f;
    }

    /// <summary>
    /// Hides the list, creation and password panels, and GetRoomInfo then shows the panel that fits
    /// the room's mode.
    /// </summary>
    public void OpenRoom() {
        menuServerList.SetActive(false);
        menuNewServer.SetActive(false);
        menuPassword.SetActive(false);
        GetRoomInfo();
    }

    /// <summary>
    /// Ignored while teams are locked or within one second of the last switch. Otherwise the local
    /// player joins blue only if fewer other players than half the capacity are blue, with integer
    /// division. Capacity 6 allows up to 3 blue, so with 3 others already blue the switch is
    /// refused; capacity 5 allows 2.
    /// </summary>
    public void SelectTeamBlue() {
        if (teamLock || teamSelectTimer > 0) {
            return;
        }

        if (PhotonNetwork.player.GetTeam() != PunTeams.Team.blue) {
            var red = 0;
            var blue = 0;
            foreach (PhotonPlayer pl in PhotonNetwork.otherPlayers) {
                if (pl.GetTeam() == PunTeams.Team.red) {
                    red++;
                } else if (pl.GetTeam() == PunTeams.Team.blue) {
                    blue++;
                }
            }

            if (blue < PhotonNetwork.room.maxPlayers / 2) {
                // The cooldown starts only on a successful switch, and photonConnectManager is
                // told after the team is set.
                teamSelectTimer = 1f;
                PhotonNetwork.player.SetTeam(PunTeams.Team.blue);
                photonConnectManager.OnTeamChange();
            }
        }
    }

    /// <summary>
    /// Mirrors SelectTeamBlue for red, with the same lock, the same one-second cooldown and the
    /// same half-capacity limit.
    /// </summary>
    public void SelectTeamRed() {
        if (teamLock || teamSelectTimer > 0) {
            return;
        }

        if (PhotonNetwork.player.GetTeam() != PunTeams.Team.red) {
            var red = 0;
            var blue = 0;
            foreach (PhotonPlayer pl in PhotonNetwork.otherPlayers) {
                if (pl.GetTeam() == PunTeams.Team.red) {
                    red++;
                } else if (pl.GetTeam() == PunTeams.Team.blue) {
                    blue++;
                }
            }

            if (red < PhotonNetwork.room.maxPlayers / 2) {
                teamSelectTimer = 1f;
                PhotonNetwork.player.SetTeam(PunTeams.Team.red);
                photonConnectManager.OnTeamChange();
            }
        }
    }

    /// <summary>
    /// Expects to be called while in a room, since it reads PhotonNetwork.room at once. Mode 6 uses
    /// the football panel with unassigned, blue and red columns, and every other mode uses the
    /// plain two-column player list.
    /// </summary>
    public void GetRoomInfo() {
        if ((int) PhotonNetwork.room.customProperties["mode"] == 6) {
            menuRoomFootball.SetActive(true);
            var localPlayer = PhotonNetwork.player;
            // The local score is reset to 0 each time this football view is built.
            localPlayer.SetScore(0);
            // The number of players still missing. With capacity 6 and 4 present it is 2, giving
            // "StartWait" + 2 + "StartWaitPlayers"; exactly 1 uses the singular key.
            var waitCount = PhotonNetwork.room.maxPlayers - PhotonNetwork.playerList.Length;
            inRoomFootballWait.text = Localization.Get("StartWait") + waitCount + (waitCount == 1
                                          ? Localization.Get("StartWaitPlayer")
                                          : Localization.Get("StartWaitPlayers"));
            GameObject[] gameObjects = GameObject.FindGameObjectsWithTag("Temp");
            for (var i = 0; i < gameObjects.Length; i++) {
                NGUITools.Destroy(gameObjects[i]);
            }

            if (PhotonNetwork.inRoom) {
                var i = 0;
                var redCount = 0;
                var blueCount = 0;
                foreach (PhotonPlayer pl in PhotonNetwork.playerList) {
                    if (pl.GetTeam() == PunTeams.Team.none) {
                        // Each unassigned player adds two cells, and i counts cells. So cells 0 to
                        // 5, which are the first three unassigned players, go to the first column,
                        // and the fourth player onward goes to the second.
                        var item = NGUITools.AddChild(i < 6 ? gridPlayersFootballNone1 : gridPlayersFootballNone2, originalGridCell);
                        item.name = "item" + (i++);
                        item.tag = "Temp";
                        item.GetComponent<UILabel>().text = pl.name;
                        // The name cell is right-aligned and the ping cell left-aligned, so the
                        // pair reads as one row split across two cells.
                        item.GetComponent<UILabel>().alignment = NGUIText.Alignment.Right;
                        item.GetComponent<UILabel>().fontSize = 28;
                        item = NGUITools.AddChild(i < 6 ? gridPlayersFootballNone1 : gridPlayersFootballNone2, originalGridCell);
                        item.name = "item" + (i++);
                        item.tag = "Temp";
                        // Reads the player's "ping" custom property, and the result depends on
                        // that property being set for each listed player.
                        item.GetComponent<UILabel>().text = Localization.Get("StartPlayerPingSmall") + " " + pl.customProperties["ping"];
                        item.GetComponent<UILabel>().alignment = NGUIText.Alignment.Left;
                        item.GetComponent<UILabel>().fontSize = 28;
                    } else if (pl.GetTeam() == PunTeams.Team.blue) {
                        // blueCount and redCount number only the name cells. Ping cells are all
                        // named "item". The two counts also feed the choose-side check below.
                        var item = NGUITools.AddChild(gridPlayersFootballBlue, originalGridCell);
                        item.name = "item" + (blueCount++);
                        item.tag = "Temp";
                        item.GetComponent<UILabel>().text = pl.name;
                        item.GetComponent<UILabel>().alignment = NGUIText.Alignment.Left;
                        item.GetComponent<UILabel>().fontSize = 28;
                        item = NGUITools.AddChild(gridPlayersFootballBlue, originalGridCell);
                        item.name = "item";
                        item.tag = "Temp";
                        item.GetComponent<UILabel>().text = Localization.Get("StartPlayerPingSmall") + " " + pl.customProperties["ping"];
                        item.GetComponent<UILabel>().alignment = NGUIText.Alignment.Left;
                        item.GetComponent<UILabel>().fontSize = 28;
                    } else if (pl.GetTeam() == PunTeams.Team.red) {
                        var item = NGUITools.AddChild(gridPlayersFootballRed, originalGridCell);
                        item.name = "item" + (redCount++);
                        item.tag = "Temp";
                        item.GetComponent<UILabel>().text = pl.name;
                        item.GetComponent<UILabel>().alignment = NGUIText.Alignment.Left;
                        item.GetComponent<UILabel>().fontSize = 28;
                        item = NGUITools.AddChild(gridPlayersFootballRed, originalGridCell);
                        item.name = "item";
                        item.tag = "Temp";
                        item.GetComponent<UILabel>().text = Localization.Get("StartPlayerPingSmall") + " " + pl.customProperties["ping"];
                        item.GetComponent<UILabel>().alignment = NGUIText.Alignment.Left;
                        item.GetComponent<UILabel>().fontSize = 28;
                    }
                }

                // All four columns are repositioned, including empty ones, so stale layout from
                // earlier calls does not remain.
                gridPlayersFootballNone1.GetComponent<UIGrid>().Reposition();
                gridPlayersFootballNone2.GetComponent<UIGrid>().Reposition();
                gridPlayersFootballBlue.GetComponent<UIGrid>().Reposition();
                gridPlayersFootballRed.GetComponent<UIGrid>().Reposition();

                // The side-choice prompt appears only while nobody in the room, the local player
                // included, is on a team.
                if (redCount + blueCount == 0) {
                    footballChooseSide.SetActive(true);
                } else {
                    footballChooseSide.SetActive(false);
                }
            }
        } else {
            menuRoom.SetActive(true);
            inRoomName.text = PhotonNetwork.room.name;
            // Mode and map labels come from the modes table, matched by the room's "mode" and
            // "map" ids. If no match is found, the labels keep their previous text.
            foreach (Mode mode in modes) {
                if (mode.modeID != (int) PhotonNetwork.room.customProperties["mode"]) continue;
                inRoomMode.text = Localization.Get(mode.name);
                foreach (Map map in mode.maps) {
                    if (map.mapID == (int) PhotonNetwork.room.customProperties["map"]) {
                        inRoomMapName.text = Localization.Get(map.mapName);
                    }
                }
            }

            inRoomPlayers.text = PhotonNetwork.playerList.Length + " / " + PhotonNetwork.room.maxPlayers + Localization.Get("StartWaitPlayers");
            var waitCount = PhotonNetwork.room.maxPlayers - PhotonNetwork.playerList.Length;
            inRoomWait.text = Localization.Get("StartWait") + waitCount + (waitCount == 1
                                   ? Localization.Get("StartWaitPlayer")
                                   : Localization.Get("StartWaitPlayers"));
            GameObject[] gameObjects = GameObject.FindGameObjectsWithTag("Temp");
            for (var i = 0; i < gameObjects.Length; i++) {
                NGUITools.Destroy(gameObjects[i]);
            }

            // Two cells per player, name then ping, so i runs over cells just as in GetServerList.
            if (PhotonNetwork.inRoom) {
                var i = 0;
                foreach (PhotonPlayer pl in PhotonNetwork.playerList) {
                    var item = NGUITools.AddChild(gridPlayers, originalGridCell);
                    item.name = "item" + (i++);
                    item.tag = "Temp";
                    item.GetComponent<UILabel>().text = pl.name;
                    item = NGUITools.AddChild(gridPlayers, originalGridCell);
                    item.name = "item" + (i++);
                    item.tag = "Temp";
                    item.GetComponent<UILabel>().text = pl.customProperties["ping"].ToString();
                }

                gridPlayers.GetComponent<UIGrid>().Reposition();
                // The player grid's parent must carry a UIScrollView, because the scroll position
                // is reset through it.
                gridPlayers.transform.parent.GetComponent<UIScrollView>().ResetPosition();
            }

            // The exit button is hidden once the room is full. With capacity 4 it disappears when
            // the fourth player arrives and comes back if someone leaves and this method runs
            // again.
            if (PhotonNetwork.playerList.Length == PhotonNetwork.room.maxPlayers) {
                exitButton.SetActive(false);
            } else {
                exitButton.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Applies the same mode 5 car check and mode 3 cooldown as GetServerList and returns without
    /// feedback if either fails. Mode checks use modes[newRoomMode].modeID because newRoomMode is
    /// an index.
    /// </summary>
    public void CreateNewRoom() {
        if (modes[newRoomMode].modeID == 5 && !IsChaseCar(ObscuredPrefs.GetInt("selectedCar"), ObscuredPrefs.GetInt("selectedSkin" + ObscuredPrefs.GetInt("selectedCar")))) {
            return;
        }
        if (modes[newRoomMode].modeID == 3 && DateTime.FromBinary(ObscuredPrefs.GetLong("cooldownmode3")) > DateTime.Now) {
            return;
        }
        // Team none and score 0 are set before the room is created, so the creator starts
        // unassigned.
        PhotonNetwork.player.SetTeam(PunTeams.Team.none);
        PhotonNetwork.player.SetScore(0);

        var roomOptions = new RoomOptions();
        var hash = new Hashtable();
        // map and mode are stored as ints, which GetServerList and GetRoomInfo unbox with (int)
        // casts.
        hash["map"] = modes[newRoomMode].maps[newRoomMap].mapID;
        hash["mode"] = modes[newRoomMode].modeID;
        // A non-empty password is stored in the room and also listed for the lobby, so other
        // clients' room lists can read "pass". Without it only "map" and "mode" are exposed.
        if (!string.IsNullOrEmpty(roomPass.text)) {
            hash["pass"] = roomPass.text;
            roomOptions.customRoomPropertiesForLobby = new[] {"map", "mode", "pass"};
        } else {
            roomOptions.customRoomPropertiesForLobby = new[] {"map", "mode"};
        }

        roomOptions.PublishUserId = true;
        roomOptions.IsOpen = true;
        roomOptions.IsVisible = true;
        // The byte cast is safe only while the mode's maxPlayers, which UpdateNewServer enforces,
        // stays at or below 255.
        roomOptions.MaxPlayers = (byte) newRoomPlayers;
        roomOptions.customRoomProperties = hash;
        // A name that matches IsSwear is replaced by "Room" plus a number from 100 to 9998, since
        // the int Random.Range excludes its upper bound.
        if (IsSwear(newRoomName)) newRoomName = "Room" + UnityEngine.Random.Range(100, 9999);
        PhotonNetwork.CreateRoom(newRoomName, roomOptions, null);
    }

    /// <summary>
    /// The RoomName's own roomMode is checked first, and then the live room list is searched for
    /// the same name and its "mode" property checked again. Either check failing for mode 5 stops
    /// the join silently.
    /// </summary>
    public void JoinRoom(RoomName room) {
        if (room.roomMode == 5 && !IsChaseCar(
                ObscuredPrefs.GetInt("selectedCar"),
                ObscuredPrefs.GetInt("selectedSkin" + ObscuredPrefs.GetInt("selectedCar")))
        ) {
            return;
        }
        foreach (RoomInfo r in PhotonNetwork.GetRoomList()) {
            if (r.name.Equals(room.roomName)) {
                if ((int) r.customProperties["mode"] == 5 &&
                    !IsChaseCar(
                        ObscuredPrefs.GetInt("selectedCar"),
                        ObscuredPrefs.GetInt(
                            "selectedSkin" + ObscuredPrefs.GetInt("selectedCar")))
                    ) {
                    return;
                }
            }
        }
        // The team and score are reset before any join, so the player enters every room
        // unassigned.
        PhotonNetwork.player.SetTeam(PunTeams.Team.none);
        PhotonNetwork.player.SetScore(0);
        // If the "turbo" pref is not set, a localized turbo reminder is animated. The join still
        // goes ahead.
        if (!ObscuredPrefs.GetBool("turbo")) {
            turboHelp.GetComponent<UILabel>().text = Localization.Get("TurboForget");
            turboHelp.Play("TurboHelp");
        }

        // Password rooms are remembered in joinRoom and wait for EnterPassword, while open rooms
        // are joined at once.
        if (!string.IsNullOrEmpty(room.roomPass)) {
            joinRoom = room;
            OpenPasswordWindow();
        } else {
            PhotonNetwork.JoinRoom(room.roomName);
        }
    }

    /// <summary>
    /// Forces the world menu to be visible and shows only the password panel.
    /// </summary>
    void OpenPasswordWindow() {
        mainMenu.SetActive(false);
        worldMenu.SetActive(true);
        menuServerList.SetActive(false);
        menuRoom.SetActive(false);
        menuRoomFootball.SetActive(false);
        menuPassword.SetActive(true);
    }

    /// <summary>
    /// UIInput.current is only set inside an NGUI input callback, so this must be wired to the
    /// password field. Empty input is ignored, and a wrong password does nothing.
    /// </summary>
    public void EnterPassword() {
        if (!string.IsNullOrEmpty(UIInput.current.value)) {
            if (joinRoom.roomPass == UIInput.current.value) {
                PhotonNetwork.JoinRoom(joinRoom.roomName);
            }
        }
    }

    /// <summary>
    /// Returns to the room list without rebuilding it.
    /// </summary>
    public void ClosePasswordWindow() {
        menuPassword.SetActive(false);
        menuServerList.SetActive(true);
    }

    /// <summary>
    /// The panels switch before PhotonNetwork.LeaveRoom is called, so the list shows right away.
    /// </summary>
    public void LeaveRoom() {
        menuRoom.SetActive(false);
        menuRoomFootball.SetActive(false);
        menuServerList.SetActive(true);
        PhotonNetwork.LeaveRoom();
    }

    /// <summary>
    /// needConnection is cleared before Disconnect, matching _openWorldMenu, which sets it before
    /// Connect.
    /// </summary>
    public void CloseWorldMenu() {
        photonConnectManager.needConnection = false;
        GetComponent<PhotonMenu>().Disconnect();
        mainMenu.SetActive(true);
        worldMenu.SetActive(false);
    }

    public void OpenMyCarSelect() {
        scrolMenu[0].SetActive(false);
        myCarSelectMenu.SetActive(true);
    }

    /// <summary>
    /// Restores both scrolMenu entries, although OpenMyCarSelect hides only entry 0.
    /// </summary>
    public void CloseMyCarSelect() {
        scrolMenu[0].SetActive(true);
        scrolMenu[1].SetActive(true);
        myCarSelectMenu.SetActive(false);
    }

    /// <summary>
    /// No bounds check here; UpdateNewServer disables button 4 at index 0 and button 5 at the last
    /// index, and it clamps the players and map count to the newly chosen mode.
    /// </summary>
    public void ModeMinus() {
        newRoomMode--;
        UpdateNewServer();
    }

    public void ModePlus() {
        newRoomMode++;
        UpdateNewServer();
    }

    /// <summary>
    /// Mode 6 steps by two so the count stays even. For example, 6 becomes 4, and UpdateNewServer
    /// then raises it back to minPlayers if it drops below.
    /// </summary>
    public void PlayersMinus() {
        newRoomPlayers--;
        if (modes[newRoomMode].modeID == 6) {
            newRoomPlayers--;
        }

        UpdateNewServer();
    }

    /// <summary>
    /// Mode 6 steps by two, so 4 becomes 6. UpdateNewServer caps the value at maxPlayers.
    /// </summary>
    public void PlayersPlus() {
        newRoomPlayers++;
        if (modes[newRoomMode].modeID == 6) {
            newRoomPlayers++;
        }

        UpdateNewServer();
    }

    /// <summary>
    /// The lower bound relies on button 0 being disabled at 0, while UpdateNewServer clamps the
    /// upper bound.
    /// </summary>
    public void MapMinus() {
        newRoomMap--;
        UpdateNewServer();
    }

    public void MapPlus() {
        newRoomMap++;
        UpdateNewServer();
    }

    /// <summary>
    /// Fills the profile from locally stored totals, not from the server. The link icon is switched
    /// on when a Google id, a Game Center id or the "AccountAlreadyLinked" flag is stored.
    /// </summary>
    public void OpenProfileMenu() {
        GoogleAnalyticsV3.instance.LogEvent(new EventHitBuilder()
            .SetEventCategory("MainMenu")
            .SetEventAction("Profile")
            .SetEventLabel("Enter"));
        if (ObscuredPrefs.GetString("googleId", string.Empty) != string.Empty
            || ObscuredPrefs.GetString("gamecenterId", string.Empty) != string.Empty
            || ObscuredPrefs.GetBool("AccountAlreadyLinked", false))
            linkIcon.SetActive(true);

        // Strips bracketed tags of 1 to 5 word characters, a slash and one word character, or 7 or
        // more word characters. So "[b]Bob[/b]" is shown as "Bob".
        scores[0].text = Regex.Replace(ObscuredPrefs.GetString("playerName"), @"(\[\w{1,5}\])|(\[\/\w{1}\])|(\[\w{7,}\])", string.Empty);
        scores[6].text = string.Empty + GetComponent<CarSelect>().GetCarCount();
        scores[1].text = string.Empty + ObscuredPrefs.GetInt("totalraces");
        scores[2].text = string.Empty + ObscuredPrefs.GetInt("totalwins");
        // Both time totals are ints, so they use the int NiceTime overload; 3725 gives "62:05",
        // since minutes are not split into hours.
        scores[3].text = string.Empty + NiceTime(ObscuredPrefs.GetInt("totalbombtime"));
        scores[4].text = string.Empty + NiceTime(ObscuredPrefs.GetInt("totaltime"));
        // The stored distance is divided by 100 and shown with two decimals, so 12345 is shown as
        // "123.45".
        scores[5].text = string.Empty + (((float) ObscuredPrefs.GetInt("totaldistance")) / 100).ToString("F2");
        scores[7].text = string.Empty + ObscuredPrefs.GetInt("totalcoins");
        scores[8].text = string.Empty + ObscuredPrefs.GetInt("totalbandit");
        scores[9].text = string.Empty + ObscuredPrefs.GetInt("totalcop");
        scores[10].text = string.Empty + ObscuredPrefs.GetInt("totalGoals");
        scores[11].text = string.Empty + ObscuredPrefs.GetInt("totaldrift");
        scores[12].text = string.Empty + ObscuredPrefs.GetInt("totalundefined");
        float karma;
        // Karma is a signed ratio. With more cop than bandit it is (cop+10)/(bandit+10), otherwise
        // -(bandit+10)/(cop+10). Cop 30 and bandit 10 give 40/20 = 2; both at 0 give -1. The +10
        // keeps the divisor nonzero for non-negative totals and damps small counts.
        if (ObscuredPrefs.GetInt("totalcop") > ObscuredPrefs.GetInt("totalbandit"))
            karma = (ObscuredPrefs.GetInt("totalcop") + 10) / (float) (ObscuredPrefs.GetInt("totalbandit") + 10);
        else
            karma = -(ObscuredPrefs.GetInt("totalbandit") + 10) / (float) (ObscuredPrefs.GetInt("totalcop") + 10);
        // The marker moves twice the karma along x, clamped to ±50, so any ratio past 25 sits at
        // the edge. Karma 2 puts it at x = 4, and karma -1 at x = -2.
        karmaLine.transform.localPosition = new Vector3(Mathf.Clamp(karma * 2, -50, 50), 0, 0);
        scrolMenu[0].SetActive(false);
        profileMenu.SetActive(true);
    }

    /// <summary>
    /// Swaps the profile for a confirmation panel; UnlinkAccountCancel swaps back.
    /// </summary>
    public void UnlinkAccountAsk() {
        profileMenu.SetActive(false);
        unlinkAccountMenu.SetActive(true);
    }

    public void UnlinkAccountCancel() {
        profileMenu.SetActive(true);
        unlinkAccountMenu.SetActive(false);
    }

    /// <summary>
    /// Force-links this device's id to the PlayFab account and saves it as "udid". Only after that
    /// succeeds does it unlink Google. The stored Google id and link flag are deleted, and the
    /// panels restored, only when both calls succeed. Either failure goes to
    /// PhotonMenu.OnPlayfabError and leaves the prefs as they were.
    /// </summary>
    public void UnlinkAccount () {
        var linkRequest = new LinkAndroidDeviceIDRequest {
            AndroidDeviceId = SystemInfo.deviceUniqueIdentifier,
            AndroidDevice = SystemInfo.deviceModel,
            OS = SystemInfo.operatingSystem,
            ForceLink = true
        };
        PlayFabClientAPI.LinkAndroidDeviceID(linkRequest, linkresult => {
            ObscuredPrefs.SetString ("udid", SystemInfo.deviceUniqueIdentifier);
            var request = new UnlinkGoogleAccountRequest { };
            PlayFabClientAPI.UnlinkGoogleAccount (request, unlinkresult => {
                ObscuredPrefs.DeleteKey ("googleId");
                ObscuredPrefs.DeleteKey ("AccountAlreadyLinked");
                profileMenu.SetActive(true);
                linkIcon.SetActive(false);
                unlinkAccountMenu.SetActive(false);
            }, GetComponent<PhotonMenu>().OnPlayfabError);
        }, GetComponent<PhotonMenu>().OnPlayfabError);
    }

    /// <summary>
    /// Requires a PlayFab login. Without one it only starts PlayfabLogin, and the leaderboard stays
    /// closed.
    /// </summary>
    public void OpenLeaderboardMenu() {
        GoogleAnalyticsV3.instance.LogEvent(new EventHitBuilder()
            .SetEventCategory("MainMenu")
            .SetEventAction("Leaderboard")
            .SetEventLabel("Enter"));
        if (PlayFabClientAPI.IsClientLoggedIn()) {
            scrolMenu[0].SetActive(false);
            leaderboardMenu.SetActive(true);
            // The title key combines the period, giving "LeaderboardTitlemonth" or
            // "LeaderboardTitletotal".
            leaderboardTitle.text = Localization.Get("LeaderboardTitle" + leaderboardPeriod);
            UpdateLeaders();
        } else {
            GetComponent<PhotonMenu>().PlayfabLogin();
        }
    }

    /// <summary>
    /// lname is compared with LeaderboardButton object names, so those names must equal the
    /// statistic suffixes used here, such as "races", "distance", "time", "bombtime" or "Clans".
    /// </summary>
    public void LeaderboardName(string lname) {
        leaderboardName = lname;
        UpdateLeaders();
    }

    /// <summary>
    /// Switches between "month" and "total". The arrow that stays visible points to the other
    /// period, and the board reloads for the new period.
    /// </summary>
    public void LeaderboardPeriod() {
        if (leaderboardPeriod == "month") {
            leaderboardPeriod = "total";
            leaderboardArrowLeft.SetActive(true);
            leaderboardArrowRight.SetActive(false);
        } else {
            leaderboardPeriod = "month";
            leaderboardArrowLeft.SetActive(false);
            leaderboardArrowRight.SetActive(true);
        }

        leaderboardTitle.text = Localization.Get("LeaderboardTitle" + leaderboardPeriod);
        UpdateLeaders();
    }

    /// <summary>
    /// Clears rows, highlights the button whose name matches leaderboardName and disables the rest,
    /// then loads either a PlayFab statistic board or the clan list from title data.
    /// </summary>
    private void UpdateLeaders() {
        GameObject[] gameObjects = GameObject.FindGameObjectsWithTag("Temp");
        for (var i = 0; i < gameObjects.Length; i++) {
            NGUITools.Destroy(gameObjects[i]);
        }

        foreach (LeaderboardButton e in leaderboardButtons) {
            if (e.name == leaderboardName) {
                e.Enable();
            } else {
                e.Disable();
            }
        }

        if (leaderboardName != "Clans") {
            // Asks for the top 20 of the statistic named by period plus board. For example,
            // "month" plus "distance" gives "monthdistance".
            var request = new GetLeaderboardRequest {
                StatisticName = leaderboardPeriod + leaderboardName,
                StartPosition = 0,
                MaxResultsCount = 20,
            };
            PlayFabClientAPI.GetLeaderboard(request, result => {
                // Clears again when the response arrives, so rows from a response that landed in
                // between are not kept alongside this one.
                gameObjects = GameObject.FindGameObjectsWithTag("Temp");
                for (var i = 0; i < gameObjects.Length; i++) {
                    NGUITools.Destroy(gameObjects[i]);
                }

                foreach (PlayerLeaderboardEntry entry in result.Leaderboard) {
                    GameObject player = NGUITools.AddChild(gridLeaderboard, originalGridLeaderboard);
                    // PlayFab positions start at 0, so 1 is added for display. The display name
                    // falls back to the PlayFab id when it is empty.
                    player.GetComponent<LeaderboardPlayer>().playerPlace.text = (entry.Position + 1).ToString();
                    player.GetComponent<LeaderboardPlayer>().playerName.text =
                        String.IsNullOrEmpty(entry.DisplayName) ? entry.PlayFabId : entry.DisplayName;
                    // Distance values are divided by 100 and rounded, so 12345 shows 123. Time
                    // boards go through NiceTime, so 125 shows "2:05", and every other board shows
                    // the raw value.
                    if (leaderboardName == "distance") {
                        player.GetComponent<LeaderboardPlayer>().playerScore.text = Mathf.RoundToInt(entry.StatValue / 100f).ToString();
                    } else if (leaderboardName == "bombtime" || leaderboardName == "time") {
                        player.GetComponent<LeaderboardPlayer>().playerScore.text = NiceTime(entry.StatValue);
                    } else {
                        player.GetComponent<LeaderboardPlayer>().playerScore.text = entry.StatValue.ToString();
                    }

                    // The local player's row is highlighted by matching the stored PlayFab id.
                    if (entry.PlayFabId == ObscuredPrefs.GetString("PlayFabId")) {
                        player.GetComponent<LeaderboardPlayer>().MyPlayer();
                    }
                }

                // The local value is read from the pref of the same name as the statistic. If the
                // list is not empty and its last row is higher, the player is added as an extra
                // highlighted row without a place number. A last row of 5000 against a local 3000
                // adds that row.
                var statValue = ObscuredPrefs.GetInt(leaderboardPeriod + leaderboardName);
                if (result.Leaderboard.Count > 0 && result.Leaderboard[result.Leaderboard.Count - 1].StatValue > statValue) {
                    var player = NGUITools.AddChild(gridLeaderboard, originalGridLeaderboard);
                    player.GetComponent<LeaderboardPlayer>().playerName.text =
                        ObscuredPrefs.GetString("playerName") != string.Empty ? ObscuredPrefs.GetString("playerName") : ObscuredPrefs.GetString("PlayFabId");
                    if (leaderboardName == "distance") {
                        player.GetComponent<LeaderboardPlayer>().playerScore.text = Mathf.RoundToInt(statValue / 100f).ToString();
                    } else if (leaderboardName == "bombtime" || leaderboardName == "time") {
                        player.GetComponent<LeaderboardPlayer>().playerScore.text = NiceTime(statValue);
                    } else {
                        player.GetComponent<LeaderboardPlayer>().playerScore.text = (statValue).ToString();
                    }

                    player.GetComponent<LeaderboardPlayer>().MyPlayer();
                }

                gridLeaderboard.GetComponent<UIGrid>().Reposition();
                gridLeaderboard.transform.parent.GetComponent<UIScrollView>().ResetPosition();
            }, error => { Debug.Log(error.ErrorMessage); });
        } else {
            // Clan tops come from title data keys "clans_top" or "clans_top_total", picked by
            // period. Each holds JSON whose children carry "id" and "score".
            var keys = new List<string>();
            if (leaderboardPeriod == "month") {
                keys.Add("clans_top");
            } else {
                keys.Add("clans_top_total");
            }

            var titleDatarequest = new GetTitleDataRequest { Keys = keys };
            PlayFabClientAPI.GetTitleData(titleDatarequest, titleDataResult => {
                SimpleJSON.JSONNode clans;
                if (leaderboardPeriod == "month") {
                    clans = SimpleJSON.JSON.Parse(titleDataResult.Data["clans_top"].ToString());
                } else {
                    clans = SimpleJSON.JSON.Parse(titleDataResult.Data["clans_top_total"].ToString());
                }

                // i numbers rows from 1, so after the loop it is one more than the number of clans
                // listed. i > 1 then means at least one clan was shown.
                int i = 1;
                var ownClanListed = false;
                foreach (SimpleJSON.JSONNode entry in clans.Childs) {
                    GameObject player = NGUITools.AddChild(gridLeaderboard, originalGridLeaderboard);
                    player.GetComponent<LeaderboardPlayer>().playerPlace.text = (i++).ToString();
                    player.GetComponent<LeaderboardPlayer>().playerName.text = entry["id"].Value;
                    player.GetComponent<LeaderboardPlayer>().playerScore.text = entry["score"].Value;
                    // The own clan is found by comparing ids with the stored "clanId".
                    // ownClanListed stops it from being appended twice below.
                    if (entry["id"].Value == ObscuredPrefs.GetString("clanId")) {
                        player.GetComponent<LeaderboardPlayer>().MyPlayer();
                        ownClanListed = true;
                    }
                }

                // Stored "clanData" JSON is read into ClanData. Its monthly score or total score
                // is shown as an extra highlighted row, but only when the list is not empty and
                // the clan was not already listed.
                if (!string.IsNullOrEmpty(ObscuredPrefs.GetString("clanData"))) {
                    var clan = JsonWrapper.DeserializeObject<ClanData>(ObscuredPrefs.GetString("clanData"));
                    int score = 0;
                    if (leaderboardPeriod == "month") {
                        score = clan.score;
                    } else {
                        score = clan.totalscore;
                    }

                    if (i > 1 && !ownClanListed) {
                        var player = NGUITools.AddChild(gridLeaderboard, originalGridLeaderboard);
                        player.GetComponent<LeaderboardPlayer>().playerName.text = clan.clanId;
                        player.GetComponent<LeaderboardPlayer>().playerScore.text = score.ToString();
                        player.GetComponent<LeaderboardPlayer>().MyPlayer();
                    }
                }

                gridLeaderboard.GetComponent<UIGrid>().Reposition();
                gridLeaderboard.transform.parent.GetComponent<UIScrollView>().ResetPosition();
            }, error => { Debug.Log(error.ErrorMessage); });
        }
    }

    /// <summary>
    /// Closes profile and leaderboard together, so one back button serves both.
    /// </summary>
    public void CloseProfileMenu() {
        scrolMenu[0].SetActive(true);
        profileMenu.SetActive(false);
        leaderboardMenu.SetActive(false);
    }

    /// <summary>
    /// Starts with a random name from "Room100" to "Room9998" and turns selectedMode into the index
    /// of the matching modes entry. If no modeID matches, newRoomMode keeps its previous index.
    /// </summary>
    public void OpenNewServer() {
        menuNewServer.SetActive(true);
        menuServerList.SetActive(false);
        newRoomName = "Room" + UnityEngine.Random.Range(100, 9999);
        roomName.text = newRoomName;
        for (int i = 0; i < modes.Length; i++) {
            if (modes[i].modeID == selectedMode) newRoomMode = i;
        }

        UpdateNewServer();
    }

    /// <summary>
    /// Empty input is ignored, so clearing the field keeps the previous name. The roomName label is
    /// not changed here.
    /// </summary>
    public void ChangeRoomName() {
        if (!string.IsNullOrEmpty(UIInput.current.value)) {
            newRoomName = UIInput.current.value;
        }
    }

    /// <summary>
    /// Brings the setup state back into range and mirrors it on the buttons and labels. Every plus
    /// and minus handler and OpenNewServer end here.
    /// </summary>
    public void UpdateNewServer() {
        // Mode 6 needs an even count, so an odd one is lowered first. Switching to mode 6 with 5
        // players gives 4, before the min and max clamps below.
        if (modes[newRoomMode].modeID == 6 && newRoomPlayers % 2 == 1) {
            newRoomPlayers--;
        }

        if (newRoomMode == 0) {
            buttons[4].isEnabled = false;
        } else {
            buttons[4].isEnabled = true;
        }

        if (newRoomMode == modes.Length - 1) {
            buttons[5].isEnabled = false;
        } else {
            buttons[5].isEnabled = true;
        }

        // Reaching the minimum disables minus and snaps the count to minPlayers, which also
        // handles a mode change that leaves the count below the new minimum.
        if (newRoomPlayers <= modes[newRoomMode].minPlayers) {
            buttons[2].isEnabled = false;
            newRoomPlayers = modes[newRoomMode].minPlayers;
        } else {
            buttons[2].isEnabled = true;
        }

        // Reaching the maximum disables plus and snaps to maxPlayers. Coming from a mode with 8
        // players to one capped at 6 gives 6.
        if (newRoomPlayers >= modes[newRoomMode].maxPlayers) {
            buttons[3].isEnabled = false;
            newRoomPlayers = modes[newRoomMode].maxPlayers;
        } else {
            buttons[3].isEnabled = true;
        }

        if (newRoomMap == 0) {
            buttons[0].isEnabled = false;
        } else {
            buttons[0].isEnabled = true;
        }

        // The map index is clamped only from above. Moving from map 4 to a mode with 2 maps gives
        // index 1 with plus disabled.
        if (newRoomMap >= modes[newRoomMode].maps.Length - 1) {
            buttons[1].isEnabled = false;
            newRoomMap = modes[newRoomMode].maps.Length - 1;
        } else {
            buttons[1].isEnabled = true;
        }

        // Labels and the preview are written after all clamping, so MapUpdate always indexes a
        // valid map.
        roomMode.text = Localization.Get(modes[newRoomMode].name);
        roomMapName.text = Localization.Get(modes[newRoomMode].maps[newRoomMap].mapName);
        roomPlayers.text = newRoomPlayers.ToString();
        MapUpdate();
    }

    public void CloseNewServer() {
        menuNewServer.SetActive(false);
        menuServerList.SetActive(true);
        GetServerList();
    }

    public void GameQuit() {
        Application.Quit();
    }

    /// <summary>
    /// The control scheme defaults to 1 and stays within 0 to 2 only because UpdateControl disables
    /// minus at 0 and plus at 2. The analytics label carries the new value.
    /// </summary>
    public void ControlPlus() {
        var r = ObscuredPrefs.GetInt("upravlenie", 1);
        ObscuredPrefs.SetInt("upravlenie", ++r);
        GoogleAnalyticsV3.instance.LogEvent(new EventHitBuilder()
            .SetEventCategory("Settings")
            .SetEventAction("Control")
            .SetEventLabel(r.ToString()));
        UpdateControl();
    }

    /// <summary>
    /// Lowers the scheme by one, and UpdateControl disables minus once the value reaches 0.
    /// </summary>
    public void ControlMinus() {
        var r = ObscuredPrefs.GetInt("upravlenie", 1);
        ObscuredPrefs.SetInt("upravlenie", --r);
        GoogleAnalyticsV3.instance.LogEvent(new EventHitBuilder()
            .SetEventCategory("Settings")
            .SetEventAction("Control")
            .SetEventLabel(r.ToString()));
        UpdateControl();
    }

    /// <summary>
    /// The label key is "SettingsCont" plus the scheme, such as "SettingsCont2". It is stored on
    /// UILocalize as well, so a later language change keeps the right text.
    /// </summary>
    public void UpdateControl() {
        var r = ObscuredPrefs.GetInt("upravlenie", 1);
        if (r == 0) {
            buttons[6].isEnabled = false;
        } else {
            buttons[6].isEnabled = true;
        }

        if (r == 2) {
            buttons[7].isEnabled = false;
        } else {
            buttons[7].isEnabled = true;
        }

        control.text = Localization.Get("SettingsCont" + r);
        control.GetComponent<UILocalize>().key = "SettingsCont" + r;
    }

    /// <summary>
    /// Quality defaults to 0 because no default is given, and it stays within 0 to 2 only through
    /// the buttons that UpdateQuality disables.
    /// </summary>
    public void QualityPlus() {
        var r = ObscuredPrefs.GetInt("quality");
        ObscuredPrefs.SetInt("quality", ++r);
        UpdateQuality();
        GoogleAnalyticsV3.instance.LogEvent(new EventHitBuilder()
            .SetEventCategory("Settings")
            .SetEventAction("Quality")
            .SetEventLabel(r.ToString()));
    }

    /// <summary>
    /// Lowers quality by one, applies it, and then logs the new value.
    /// </summary>
    public void QualityMinus() {
        var r = ObscuredPrefs.GetInt("quality");
        ObscuredPrefs.SetInt("quality", --r);
        UpdateQuality();
        GoogleAnalyticsV3.instance.LogEvent(new EventHitBuilder()
            .SetEventCategory("Settings")
            .SetEventAction("Quality")
            .SetEventLabel(r.ToString()));
    }

    /// <summary>
    /// Anti-aliasing defaults to 1 and stays within 0 to 3, bounded by buttons 12 and 13.
    /// </summary>
    public void AAPlus() {
        var r = ObscuredPrefs.GetInt("aa", 1);
        ObscuredPrefs.SetInt("aa", ++r);
        UpdateAA();
        GoogleAnalyticsV3.instance.LogEvent(new EventHitBuilder()
            .SetEventCategory("Settings")
            .SetEventAction("AA")
            .SetEventLabel(r.ToString()));
    }

    /// <summary>
    /// Lowers anti-aliasing by one, and UpdateAA disables minus once the value reaches 0.
    /// </summary>
    public void AAMinus() {
        var r = ObscuredPrefs.GetInt("aa", 1);
        ObscuredPrefs.SetInt("aa", --r);
        UpdateAA();
        GoogleAnalyticsV3.instance.LogEvent(new EventHitBuilder()
            .SetEventCategory("Settings")
            .SetEventAction("AA")
            .SetEventLabel(r.ToString()));
    }

    /// <summary>
    /// Unlike the other Update* methods, this one applies the setting. It sets the Unity quality
    /// level to the stored index, with expensive changes applied, so project quality levels 0 to 2
    /// must exist.
    /// </summary>
    public void UpdateQuality() {
        var r = ObscuredPrefs.GetInt("quality");
        if (r == 0) {
            buttons[8].isEnabled = false;
        } else {
            buttons[8].isEnabled = true;
        }

        if (r == 2) {
            buttons[9].isEnabled = false;
        } else {
            buttons[9].isEnabled = true;
        }

        // The key is "SettingsQ" plus the level, and it is kept on UILocalize for language
        // changes.
        quality.text = Localization.Get("SettingsQ" + r);
        quality.GetComponent<UILocalize>().key = "SettingsQ" + r;
        QualitySettings.SetQualityLevel(r, true);

        // qualityControl is called after the level change, so it works on the newly set level.
        qualityControl.UpdateQuality();
    }

    public void UpdateAA() {
        var r = ObscuredPrefs.GetInt("aa", 1);
        if (r == 0) {
            buttons[12].isEnabled = false;
        } else {
            buttons[12].isEnabled = true;
        }

        // The upper limit for anti-aliasing is 3, unlike the other settings, which stop at 2.
        if (r == 3) {
            buttons[13].isEnabled = false;
        } else {
            buttons[13].isEnabled = true;
        }

        aa.text = Localization.Get("SettingsA" + r);
        aa.GetComponent<UILocalize>().key = "SettingsA" + r;
        // UpdateAA does not apply anti-aliasing itself; it relies on qualityControl.UpdateQuality.
        qualityControl.UpdateQuality();
    }

    /// <summary>
    /// Smoke defaults to 1 and stays within 0 to 2, bounded by buttons 14 and 15. UpdateSmoke only
    /// relabels.
    /// </summary>
    public void SmokePlus() {
        var r = ObscuredPrefs.GetInt("smoke", 1);
        ObscuredPrefs.SetInt("smoke", ++r);
        UpdateSmoke();
        GoogleAnalyticsV3.instance.LogEvent(new EventHitBuilder()
            .SetEventCategory("Settings")
            .SetEventAction("Smoke")
            .SetEventLabel(r.ToString()));
    }

    /// <summary>
    /// Lowers smoke by one, and UpdateSmoke disables minus once the value reaches 0.
    /// </summary>
    public void SmokeMinus() {
        var r = ObscuredPrefs.GetInt("smoke", 1);
        ObscuredPrefs.SetInt("smoke", --r);
        UpdateSmoke();
        GoogleAnalyticsV3.instance.LogEvent(new EventHitBuilder()
            .SetEventCategory("Settings")
            .SetEventAction("Smoke")
            .SetEventLabel(r.ToString()));
    }

    public void UpdateSmoke() {
        var r = ObscuredPrefs.GetInt("smoke", 1);
        if (r == 0) {
            buttons[14].isEnabled = false;
        } else {
            buttons[14].isEnabled = true;
        }

        if (r == 2) {
            buttons[15].isEnabled = false;
        } else {
            buttons[15].isEnabled = true;
        }

        smoke.text = Localization.Get("SettingsS" + r);
        smoke.GetComponent<UILocalize>().key = "SettingsS" + r;
    }

    /// <summary>
    /// Flips the stored blur flag. The analytics label is the new value, "True" or "False".
    /// </summary>
    public void BlurChange() {
        bool cur = ObscuredPrefs.GetBool("blur");
        ObscuredPrefs.SetBool("blur", !cur);
        UpdateBlur();
        GoogleAnalyticsV3.instance.LogEvent(new EventHitBuilder()
            .SetEventCategory("Settings")
            .SetEventAction("Blur")
            .SetEventLabel((!cur).ToString()));
    }

    public void UpdateBlur() {
        bool cur = ObscuredPrefs.GetBool("blur");

        // bool.ToString gives "True" or "False", so the keys are "SettingsBlurTrue" and
        // "SettingsBlurFalse".
        blur.text = Localization.Get("SettingsBlur" + cur);
        blur.GetComponent<UILocalize>().key = "SettingsBlur" + cur;
    }

    /// <summary>
    /// Logs the click, then sets buttonHit on the podpis component before calling its Login, so
    /// that flag is already set when Login runs.
    /// </summary>
    public void podpiskaVK() {
        GoogleAnalyticsV3.instance.LogEvent(new EventHitBuilder()
            .SetEventCategory("MainMenu")
            .SetEventAction("VK")
            .SetEventLabel("Click"));
        GetComponent<podpis>().buttonHit = true;
        GetComponent<podpis>().Login();
    }

    /// <summary>
    /// Once "EasterCarGot" is stored, clicks do nothing.
    /// </summary>
    public void EasterClick() {
        if (!ObscuredPrefs.GetBool("EasterCarGot")) {
            easterClicks++;
            // The test is exactly 10, so the cloud call is tried only on the tenth click and only
            // when logged in. Later clicks keep counting but do not retry.
            if (easterClicks == 10 && PlayFabClientAPI.IsClientLoggedIn())
            {
                var request = new ExecuteCloudScriptRequest {
                    FunctionName = "EasterGet"
                };
                // On success the reward flag is stored, 10000 is added to the local "rcount", the
                // labels are refreshed and "+10000" is animated. On error only the message is
                // logged.
                PlayFabClientAPI.ExecuteCloudScript(request, result => {
                    ObscuredPrefs.SetBool("EasterCarGot", true);
                    ObscuredPrefs.SetInt("rcount", ObscuredPrefs.GetInt("rcount") + 10000);
                    moneyUpdate();
                    moneyAddAnimation.GetComponent<UILabel>().text = "+" + 10000;
                    moneyAddAnimation.Play("MoneyAdd");
                    GoogleAnalyticsV3.instance.LogEvent(new EventHitBuilder()
                        .SetEventCategory("MainMenu")
                        .SetEventAction("Easter")
                        .SetEventLabel("CarGot"));
                }, error => { Debug.Log(error.ErrorMessage); });
            }
        }
    }

    /// <summary>
    /// Toggles between two languages. Any stored value other than "Russian", including an unset
    /// one, switches to Russian.
    /// </summary>
    public void languageChange() {
        string l = ObscuredPrefs.GetString("lang");
        if (l == "Russian") {
            ObscuredPrefs.SetString("lang", "English");
            GoogleAnalyticsV3.instance.LogEvent(new EventHitBuilder()
                .SetEventCategory("Settings")
                .SetEventAction("Language")
                .SetEventLabel("English"));
        } else {
            ObscuredPrefs.SetString("lang", "Russian");
            GoogleAnalyticsV3.instance.LogEvent(new EventHitBuilder()
                .SetEventCategory("Settings")
                .SetEventAction("Language")
                .SetEventLabel("Russian"));
        }

        languageUpdate();
    }

    /// <summary>
    /// Anything other than "Russian" falls back to English, and the label shows the active language
    /// name.
    /// </summary>
    void languageUpdate() {
        string l = ObscuredPrefs.GetString("lang");
        if (l == "Russian") {
            Localization.language = "Russian";
        } else {
            Localization.language = "English";
        }

        language.text = Localization.language;
    }

    /// <summary>
    /// Music defaults to on when the pref is missing, so the first toggle turns it off.
    /// </summary>
    public void soundChange() {
        bool l = ObscuredPrefs.GetBool("sound", true);
        if (l) {
            ObscuredPrefs.SetBool("sound", false);
            GoogleAnalyticsV3.instance.LogEvent(new EventHitBuilder()
                .SetEventCategory("Settings")
                .SetEventAction("Sound")
                .SetEventLabel("False"));
        } else {
            ObscuredPrefs.SetBool("sound", true);
            GoogleAnalyticsV3.instance.LogEvent(new EventHitBuilder()
                .SetEventCategory("Settings")
                .SetEventAction("Sound")
                .SetEventLabel("True"));
        }

        soundUpdate();
    }

    /// <summary>
    /// Plays or pauses only when the current state differs, so calling it again leaves playback as
    /// it is. The label key is set on UILocalize too.
    /// </summary>
    void soundUpdate() {
        bool l = ObscuredPrefs.GetBool("sound", true);
        if (l) {
            if (!music.isPlaying) {
                music.Play();
            }

            sound.GetComponent<UILocalize>().key = "SettingsMusicOn";
            sound.text = Localization.Get("SettingsMusicOn");
        } else {
            if (music.isPlaying) {
                music.Pause();
            }

            sound.GetComponent<UILocalize>().key = "SettingsMusicOff";
            sound.text = Localization.Get("SettingsMusicOff");
        }
    }

    /// <summary>
    /// The map name doubles as a Resources path. If no Texture2D is found there, the as cast gives
    /// null and the preview has no texture.
    /// </summary>
    private void MapUpdate() {
        roomMap.GetComponentInChildren<UITexture>().mainTexture =
            Resources.Load(modes[newRoomMode].maps[newRoomMap].mapName, typeof(Texture2D)) as Texture2D;
    }

    /// <summary>
    /// Shows the stored coin and gem counts; EasterClick calls it again after changing "rcount".
    /// </summary>
    public void moneyUpdate() {
        moneyCount.text = ObscuredPrefs.GetInt("rcount").ToString();
        gemCount.text = ObscuredPrefs.GetInt("gemcount").ToString();
    }

    /// <summary>
    /// Opens the mail client with a localized subject and a body formatted with the player name and
    /// platform. Any platform other than Android is reported as "iOS".
    /// </summary>
    public void MailTo() {
        string email = "support@studio.example";
        string subject = WWW.EscapeURL(Localization.Get("StoreMailSubject")).Replace("+", "%20");
        string platform = Application.platform == RuntimePlatform.Android ? "Android" : "iOS";
        string body = WWW.EscapeURL(string.Format(Localization.Get("StoreMailBody"), ObscuredPrefs.GetString("playerName"), platform)).Replace("+", "%20");
        Application.OpenURL("mailto:" + email + "?subject=" + subject + "&body=" + body);
    }
    /// <summary>
    /// Acts only when the app goes to the background. A player in a room is put back on the room
    /// list panel, and Photon is then disconnected whether or not the player was in a room.
    /// </summary>
    void OnApplicationPause(bool pauseStatus) {
        if (!pauseStatus) return;
        if (PhotonNetwork.inRoom) {
            menuRoom.SetActive(false);
            menuRoomFootball.SetActive(false);
            menuServerList.SetActive(true);
        }
        PhotonNetwork.Disconnect();
    }

    /// <summary>
    /// Splits whole seconds into minutes and two-digit seconds: 125 gives minutes 2 and seconds 5,
    /// so "2:05". Minutes are not capped, so 3725 gives "62:05".
    /// </summary>
    public static string NiceTime(int t) {
        var minutes = Mathf.FloorToInt(t / 60F);
        var seconds = Mathf.FloorToInt(t - minutes * 60);
        string niceTime = string.Format("{0:0}:{1:00}", minutes, seconds);
        return niceTime;
    }

    /// <summary>
    /// Handles negative values by formatting the absolute value with a leading minus, so -75.5
    /// gives "-1:15". Fractions are dropped, so 59.9 gives "0:59".
    /// </summary>
    public static string NiceTime(float t) {
        if (t < 0) {
            t *= -1;
            var minutes = Mathf.FloorToInt(t / 60F);
            var seconds = Mathf.FloorToInt(t - minutes * 60);
            string niceTime = string.Format("-{0:0}:{1:00}", minutes, seconds);
            return niceTime;
        } else {
            var minutes = Mathf.FloorToInt(t / 60F);
            var seconds = Mathf.FloorToInt(t - minutes * 60);
            string niceTime = string.Format("{0:0}:{1:00}", minutes, seconds);
            return niceTime;
        }
    }
    /// <summary>
    /// Returns true when any listed fragment, in Cyrillic or Latin script, appears anywhere in the
    /// text, in any letter case, because each alternative carries the inline (?i:) flag. A fragment
    /// inside a longer word also matches.
    /// </summary>
    public static bool IsSwear(string q) {
        Regex reg = new Regex("(?i:хуй)|(?i:хуя)|(?i:хуе)|(?i:хуё)|(?i:пизд)|(?i:еба)|(?i:ебу)|(?i:ебн)|(?i:еби)|(?i:ёб)|(?i:бля)" +
                              "|(?i:fuck)|(?i:suck)|(?i:shit)" +
                              "|(?i:ганд)|(?i:гонд)|(?i:пид)|(?i:говн)|(?i:гавн)|(?i:сук)|(?i:мраз)|(?i:шлюх)|(?i:саси)|(?i:соси)|(?i:лох)|(?i:хер)" +
                              "");
        // IsMatch looks for the pattern anywhere in the string, not across the whole of it, so one
        // fragment inside a longer name is enough.
        return reg.IsMatch(q);
    }
}
