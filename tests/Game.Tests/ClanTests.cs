/*
 * Plays whole clan stories through PhotonMenu's clan screens, switching between players by
 * reloading the Garage as each account. Accounts come from Account. Seed writes a clan straight
 * into CloudClans.Clans when a test needs one to exist already. Enter logs in, reloads the scene
 * and opens the clans menu. Press taps a button and then runs three frames so the server answer is
 * on screen before the next assertion.
 */
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using PlayFab;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// J14: clans through PhotonMenu's clan screens, ClanAPI and the PlayFab stand-in's clan table.
public class ClanTests : GameTest
{
	/// <summary>
	/// Reassigned by every Enter, because each scene load builds a new PhotonMenu.
	/// </summary>
	PhotonMenu pm;

	public ClanTests()
	{
		Scenes.Install();
		Object.DontDestroyOnLoad(new GameObject("GAv3").AddComponent<GoogleAnalyticsV3>().gameObject);
		ObscuredPrefs.SetString("Offer", "{\"OfferName\":\"\",\"OfferTime\":0}");
	}

	/// <summary>
	/// The name becomes the display name that Names compares against, and the gems start the GM
	/// balance.
	/// </summary>
	static string Account(string name, int gems)
	{
		string id = PlayFabTitle.AddAccount("device-" + name, name);
		PlayFabTitle.Find(id).VirtualCurrency["GM"] = gems;
		return id;
	}

	// The Garage as that account (as if it had logged in), with the clans menu open.
	void Enter(string id)
	{
		PlayFabTitle.LoginAs(id);
		ObscuredPrefs.SetString("PlayFabId", id);
		SceneManager.LoadScene("Garage");
		EngineHost.Run(3);
		pm = Object.FindObjectOfType<PhotonMenu>();
		Press(Object.FindObjectOfType<Menu>().scrolMenu[0], "Clans");
	}

	/// <summary>
	/// Rows and Names are read again on each use, so they always show the grid as the last answer
	/// left it.
	/// </summary>
	MemberCell[] Rows => pm.gridMembers.GetComponentsInChildren<MemberCell>();
	string[] Names => Rows.Select(r => r.name.text).ToArray();

	void Click(string member)
	{
		// Single throws unless exactly one row carries that name, so a duplicated or missing
		// member fails the test here.
		Tap(Rows.Single(r => r.name.text == member).remove.gameObject);
	}

	// A tap on a button the screen shows, and the server's answer.
	static void Press(GameObject button)
	{
		Tap(button);
		EngineHost.Run(3);
	}

	static void Press(GameObject panel, string name) => Press(panel.transform.Find(name).gameObject);

	static void Press(UIButton button) => Press(button.gameObject);

	/// <summary>
	/// Stores "TAG"/"Tigers" with the given admin, members and pending ids. A level 5 clan makes
	/// level up answer with ClanLevelUpMax.
	/// </summary>
	static void Seed(string admin, string[] members, string[] pending, int level = 1)
	{
		var clan = new CloudClans.Clan { clanId = "TAG", title = "Tigers", cl = admin, level = level };
		clan.members.AddRange(members);
		clan.pending.AddRange(pending);
		CloudClans.Clans["TAG"] = clan;
	}

	[Fact]
	public void ClanFromCreationToDeletion()
	{
		string ann = Account("Ann", 200), bob = Account("Bob", 150), cid = Account("Cid", 0);
		Enter(ann);
		Assert.True(pm.clanMain.activeSelf);
		// Creating costs 50 gems (200 to 150). Bob and Cid's join requests later land in the
		// pending list, which Ann sees first.
		Press(pm.clanMain, "Create");
		pm.clanCreateTag.text = "TAG";
		pm.clanCreateName.text = "Tigers";
		Press(pm.clanCreate, "Create");
		Assert.Equal("TAG", (string)ObscuredPrefs.GetString("clanId"));
		Assert.Equal(150, (int)ObscuredPrefs.GetInt("gemcount"));
		Assert.Equal(new[] { "Ann" }, Names);

		foreach (string joiner in new[] { bob, cid })
		{
			Enter(joiner);
			Press(pm.clanMain, "Join");
			pm.clanJoinTag.text = "TAG";
			Press(pm.clanJoin, "Join");
			Assert.Equal("ClanWithdraw", pm.clanJoinLabel.text);
		}

		Enter(ann);
		Assert.Equal(new[] { "Bob", "Cid" }, Names);
		Click("Bob");
		Press(pm.clanAddButton);
		Click("Cid");
		Press(pm.clanAddButton);
		Assert.Equal(new[] { "Ann", "Bob", "Cid" }, Names.OrderBy(n => n));
		Click("Cid");
		Press(pm.clanKickButton);
		Assert.Equal(new[] { "Ann", "Bob" }, Names.OrderBy(n => n));
		// Ann hands the admin role to Bob before she can leave. Bob then donates 100 of his 150
		// gems, and the level up spends the clan's 100 back to 0.
		Click("Bob");
		Press(pm.clanKick, "Change");
		Press(pm.clanChangeCLButton);
		Assert.True(pm.clanMemberLeave.activeSelf);
		Press(pm.clanMemberLeave);
		Press(pm.clanLeave, "Leave");
		Assert.False(ObscuredPrefs.GetBool("inClan"));
		Assert.True(pm.clanMain.activeSelf);

		Enter(bob);
		Assert.Equal(new[] { "Bob" }, Names);
		Press(pm.clanMember, "Donate");
		pm.clanDonateAmount.text = "100";
		Press(pm.clanDonate, "Donate");
		Assert.Equal("100", pm.clanMemberMoney.text);
		Assert.Equal(50, (int)ObscuredPrefs.GetInt("gemcount"));
		Press(pm.clanMemberLevelUp);
		Assert.Equal("ClanLevelUpInfo", pm.clanLevelUpInfo.text);
		Press(pm.clanLevelUp, "LevelUp");
		Assert.Equal("Tigers [b][[297bf6]TAG[ffffff]][/b]", pm.clanMemberTitle.text);
		Assert.Equal("0", pm.clanMemberMoney.text);
		// Bob is now the only member, so leaving deletes the clan and the table ends up empty.
		Click("Bob");
		Assert.True(pm.clanLeave.activeSelf);
		Press(pm.clanLeave, "Leave");
		Assert.Empty(CloudClans.Clans);
		Assert.True(pm.clanMain.activeSelf);
		Assert.Empty(EngineHost.ScriptExceptions);
	}

	[Fact]
	public void AdminSeesActionsAndMemberSeesPlainRows()
	{
		string ann = Account("Ann", 0), bob = Account("Bob", 0);
		Seed(ann, new[] { ann, bob }, new string[0], level: 5);
		Enter(ann);
		Assert.True(pm.clanMemberLevelUp.activeSelf);
		Assert.False(pm.clanMemberLeave.activeSelf);
		// Admin rows show Action for others and DeleteClan for the admin's own row. A plain
		// member's rows have no click handlers at all.
		Assert.Equal(new[] { "Action", "DeleteClan" }, Rows.Select(r => r.action.text).OrderBy(a => a));
		Press(pm.clanMemberLevelUp);
		Assert.Equal("ClanLevelUpMax", pm.clanLevelUpInfo.text);

		Enter(bob);
		Assert.True(pm.clanMemberLeave.activeSelf);
		Assert.False(pm.clanMemberLevelUp.activeSelf);
		var admin = Rows.Single(r => r.name.text == "Ann");
		Assert.Equal("ClanAdminLine", admin.backColor2.spriteName);
		Assert.All(Rows, r => Assert.Empty(r.remove.onClick));
	}

	[Fact]
	public void AdminSwitchesBetweenPendingAndMembersAndDiscardsARequest()
	{
		string ann = Account("Ann", 0), bob = Account("Bob", 0), cid = Account("Cid", 0);
		Seed(ann, new[] { ann, bob }, new[] { cid });
		Enter(ann);
		// With requests pending, the admin screen opens on them. Discarding the last one leaves
		// the member list and hides the right arrow.
		Assert.Equal(new[] { "Cid" }, Names);
		Assert.Equal("AcceptDiscard", Rows[0].action.text);
		Assert.True(pm.clanMemberArrowRight.activeSelf);
		Press(pm.clanMemberArrowRight);
		Assert.Equal(new[] { "Ann", "Bob" }, Names.OrderBy(n => n));
		Assert.True(pm.clanMemberArrowLeft.activeSelf);
		Press(pm.clanMemberArrowLeft);
		Click("Cid");
		Press(pm.clanDiscardButton);
		Assert.Empty(CloudClans.Clans["TAG"].pending);
		Assert.Equal(new[] { "Ann", "Bob" }, Names.OrderBy(n => n));
		Assert.False(pm.clanMemberArrowRight.activeSelf);
	}

	[Fact]
	public void PendingPlayerSeesWithdrawAndWithdraws()
	{
		string ann = Account("Ann", 0), cid = Account("Cid", 0);
		Seed(ann, new[] { ann }, new[] { cid });
		Enter(cid);
		Assert.True(pm.clanMain.activeSelf);
		Assert.Equal("ClanWithdraw", pm.clanJoinLabel.text);
		Press(pm.clanMain, "Join");
		Assert.True(pm.clanWithdraw.activeSelf);
		Press(pm.clanWithdraw, "Withdraw");
		Assert.Empty(CloudClans.Clans["TAG"].pending);
		Assert.Equal("ClanJoin", pm.clanJoinLabel.text);
	}

	[Fact]
	public void ErrorAnswerIsShownByClanErrorWithItsKey()
	{
		string ann = Account("Ann", 0), bob = Account("Bob", 100);
		Seed(ann, new[] { ann }, new string[0]);
		Enter(bob);
		Press(pm.clanMain, "Create");
		pm.clanCreateTag.text = "TAG";
		// The tag already exists, so the error key is shown, no clan is joined and the gems stay
		// at 100. The error panel is gone 125 frames later.
		Press(pm.clanCreate, "Create");
		Assert.True(pm.clanError.errorMenu.activeSelf);
		Assert.Equal("ClanErrorTagTaken", pm.clanError.errorMsg.text);
		Assert.False(ObscuredPrefs.GetBool("inClan"));
		Assert.Equal(100, PlayFabTitle.Find(bob).VirtualCurrency["GM"]);
		EngineHost.Run(125);
		Assert.False(pm.clanError.errorMenu.activeSelf);
	}
}
