/*
 * Holds scene references to HUD widgets and forwards UI button callbacks to gameplay singletons.
 * Awake stores the component in the static instance so other code can reach these fields. It also
 * hooks the minigun button's double click, press and release to methods here that pass on to
 * CarnageView. Most remaining public methods are UI event targets that delegate straight to
 * CarSpawner, proScreenShot, GameArcadeManager, PhotonChat, ModeController, FreeplayView, BallView
 * or CarnageView, with no logic of their own.
 */
using UnityEngine;

public class UIObject: MonoBehaviour
{
	/// <summary>
	/// Assigned in Awake, so the last UIObject to wake is the one others see; nothing here clears
	/// it when the object is destroyed.
	/// </summary>
	public static UIObject instance;
	public Camera uiCam;
	public GameObject controller, finishMenu, newScreenshot, chatPanel, gridFrags, rulesMenu, friendAdd, exitMenu, noMoneyLabel, waitingLabel, disconnected, x2, pingIcon;
	public UITexture screenshotTexture;
	public PlayerSpikesBlock playerSpikesBlock;
	public PlayerFuel playerFuel;
	public FreeplayLable freeplayLable;
	public PlayerList playerList;
	public DriftUI driftUI;
	public PointsMenu pointsMenu;

	[Space(5)]
	[Header ("Carnage")]
	public GameObject minigun, rocket, rocketActive;
	public UISprite rocketFill, minigunFill;

	[Space(5)]
	[Header ("Finish")]
	public GameObject[] uiComp;
	public UILocalize[] uiLabels;

	[Space(5)]
	[Header ("Labels")]
	public UILabel speedLabel;
	public UILabel friendAddName, rulesLabel;
	public UIButton friendAddButton, banUserButton;

	[Space(5)]
	[Header ("Controlls")]
	public GUITexture 	setTouchThrottle,
						setTouchBrake,
						setTouchHandbrake,
						setTouchLeft,
						setTouchRight,
						setAxThrottle,
						setAxBrake,
						setAxHandbrake,
						setWheelThrottle,
						setWheelBrake,
						setWheelHandbrake;
	public SpriteRenderer setWheelWheel;
	public GameObject[] btns;


	[Space(5)]
	[Header ("Chat")]
	public UIInput chatInput;
	public UIButton sendButton;
	public GameObject chatGrid;
	public UIScrollView chatBox;

	private void Awake()
	{
		instance = this;

		// EventDelegate binds these handlers by method name as a string, so renaming MinigunAuto,
		// MinigunPress or MinigunUnpress would unhook the minigun button without a compile error.
		minigun.GetComponent<UIButton>().onDoubleClick.Add(new EventDelegate(this, "MinigunAuto"));
		minigun.GetComponent<UIButton>().onPressDown.Add(new EventDelegate(this, "MinigunPress"));
		minigun.GetComponent<UIButton>().onPressUp.Add(new EventDelegate(this, "MinigunUnpress"));
	}

    public void ChangeCamera()
    {
        CarSpawner.instance.ChangeCamera();
    }

	public void SwitchPointsMenu()
	{
		CarSpawner.instance.SwitchPointsMenu();
	}

    public void SwitchPoliceSiren()
    {
        CarSpawner.instance.SwitchPoliceSiren();
    }

    public void SwitchTCS()
    {
        CarSpawner.instance.SwitchTCS();
    }

    public void ThrowSpikes()
    {
        CarSpawner.instance.ThrowSpikes();
    }

    public void PostVK()
    {
        CarSpawner.instance.PostVK();
    }

    public void CloseShotMenu()
    {
        CarSpawner.instance.CloseShotMenu();
    }

    public void AskForExit()
    {
        CarSpawner.instance.AskForExit();
    }

    public void DontExit()
    {
        CarSpawner.instance.DontExit();
    }

    public void ExitGame()
    {
        CarSpawner.instance.ExitGame();
    }

    public void MakeScreenShot()
    {
        proScreenShot.instance.MakeScreenShot();
    }

    public void ChangeFollowCamera()
    {
        GameArcadeManager.instance.ChangeFollowCamera();
    }

    public void GuiSendsMsg()
    {
        PhotonChat.Instance.GuiSendsMsg();
    }

    public void CloseRules()
    {
        ModeController.instance.CloseRules();
    }

    public void AddX2()
    {
        ModeController.instance.AddX2();
    }

    public void OpenChat()
    {
        // The friend-add popup is hidden before chat opens, even when no FreeplayView exists.
        instance.friendAdd.SetActive(false);
        // Guarded because FreeplayView.instance may be null. The other forwarders call their
        // singletons unguarded and would throw if those singletons are absent.
        if (FreeplayView.instance){
            FreeplayView.instance.OpenChat();
        }
    }

    public void CloseChat()
    {
        if (FreeplayView.instance){
            FreeplayView.instance.CloseChat();
        }
    }

    public void HitBall()
    {
        BallView.instance.HitBall();
    }

	public void MinigunPress()
	{
		CarnageView.instance.MinigunPress();
	}

	public void MinigunAuto()
	{
		CarnageView.instance.MinigunAuto();
	}

	public void MinigunUnpress()
	{
		CarnageView.instance.MinigunUnpress();
	}

	/// <summary>
	/// The UI-facing name is Missile, but it calls LaunchRocket, so UI bindings must refer to
	/// Missile.
	/// </summary>
	public void Missile()
	{
		CarnageView.instance.LaunchRocket();
	}
}
