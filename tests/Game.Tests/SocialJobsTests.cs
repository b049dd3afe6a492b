/*
 * Drives the alliance, chat, donation, naming, nation and device-link windows as a player would,
 * in a game started through StartTests.StartAtHome. Each test checks the client's state and, where
 * it matters, the server's. The file's own Click calls a button's UIEventListener handler directly
 * and then runs two frames. Field reads private fields by reflection so the tests can reach views
 * that the windows keep private. A second player acts straight against the server through
 * OtherPlayerCall, whose URL comes from GAME_SERVER_URL. FoundAlliance is the shared set-up that
 * leaves the player leading a new alliance with its window closed.
 */
using System;
using System.Collections.Generic;
using Core.Enums;
using UnityEngine;
using Xunit;
using static StartTests;

/// <summary>
/// The player's social jobs, driven as the game's windows drive them, from a game started through Main: the
/// alliance (create, join, leave and its windows), chat, troop donations, the nation and the account screens.
/// </summary>
public class SocialJobsTests
{
	/// <summary>
	/// Because this Click is declared in the class, it is found before the Click imported from
	/// StartTests by using static, so every Click in this file means this one.
	/// </summary>
	static void Click(GameObject button)
	{
		UIEventListener.Get(button).onClick(button);
		EngineHost.RunFrames(2);
	}

	internal static T Field<T>(object owner, string name)
	{
		// GetField searches the public and non-public instance fields of the object's runtime
		// type. A missing name gives null and then a NullReferenceException; a wrong T gives an
		// InvalidCastException.
		return (T)owner.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic).GetValue(owner);
	}

	// Another player of the same server, as the server knows him: logged in, then a call of his own.
	internal static System.Text.Json.Nodes.JsonObject OtherPlayerCall(string session, string path, string body)
	{
		// The session is added as a query parameter only when one is given; login is called with
		// null.
		string url = Environment.GetEnvironmentVariable("GAME_SERVER_URL") + path + (session != null ? "?session_id=" + session : string.Empty);
		using (System.Net.Http.HttpClient http = new System.Net.Http.HttpClient())
		{
			// The body is sent as a form field named data, and Result blocks until the reply has
			// been read.
			string reply = http.PostAsync(url, new System.Net.Http.StringContent("data=" + body)).Result.Content.ReadAsStringAsync().Result;
			return (System.Text.Json.Nodes.JsonObject)System.Text.Json.Nodes.JsonNode.Parse(reply);
		}
	}

	internal static string OtherPlayerSession()
	{
		// Logs in with an empty body and returns the session id from the reply.
		return (string)OtherPlayerCall(null, "player/login", "{}")["session_id"];
	}

	// Another player's open alliance; its id.
	internal static int OtherPlayersAlliance(string session, string name)
	{
		// The name is sent UTF-8 encoded in Base64 as clanName64, and the alliance is created with
		// PUBLIC privacy.
		System.Text.Json.Nodes.JsonObject reply = OtherPlayerCall(session, "alliance/create", "{\"alliance\":{\"clanName64\":\"" + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(name)) + "\",\"privacy\":\"PUBLIC\"}}");
		return (int)reply["data"]["alliance"]["id"];
	}

	// The first row of the alliance's member list (rows are named by their rank in it).
	static AllianceSlotController FirstMember(AllianceViewController view)
	{
		// Looks only at the direct children of the member container, and returns null if no row is
		// named 1.
		foreach (Transform row in view.myAllianceSlotContainer.transform)
		{
			if (row.name == "1") return row.GetComponent<AllianceSlotController>();
		}
		return null;
	}

	static string Loc(string key)
	{
		return Main.GetInstance().miscMessagesMgr.GetWithLoc(key);
	}

	static string ShownMessage()
	{
		return WinMgr.GetInstance().globalMessageWin.GetComponentInChildren<UILabel>().text;
	}

	// The player founds an alliance through the alliance window's create view (the set-up of the jobs done in one).
	internal static int FoundAlliance(Main main, List<string> problems, string name)
	{
		WinMgr winMgr = WinMgr.GetInstance();
		main.pm.SimAdd(TagEnum.GOLD, GlobalVars.CreateAllianceCost);
		Click(winMgr.hudWin.allianceButton);
		Click(Field<GameObject>(winMgr.AllianceWin, "createAllianceTab"));
		AllianceCreateController create = Field<GameObject>(winMgr.AllianceWin, "createAllianceView").GetComponent<AllianceCreateController>();
		create.nameLabel.text = name;
		Click(create.createButton);
		// GetClanId2 stays -1 while the player has no alliance, so a change means the server's
		// reply has arrived; the wait lasts at most 20.
		Assert.True(RunUntil(() => main.pm.GetClanId2() != -1, 20), string.Join("\n", problems));
		// The window is closed so callers can open it afresh from the HUD.
		Click(Field<GameObject>(winMgr.AllianceWin, "closeButton"));
		return main.pm.GetClanId2();
	}

	[Fact]
	public void AnAllianceCreatedFromTheAllianceWindowMakesThePlayerItsLeader()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		WinMgr winMgr = WinMgr.GetInstance();
		main.pm.SimAdd(TagEnum.GOLD, GlobalVars.CreateAllianceCost);
		// The gold is read after the cost is added, so the only drop expected is the creation cost
		// itself.
		int gold = main.pm.GetTotalStat(TagEnum.GOLD);

		// The create tab's handler (the shipped home has no alliance gate, so the tab's sprite stays hidden).
		Click(winMgr.hudWin.allianceButton);
		AllianceWinController allianceWin = winMgr.AllianceWin;
		Assert.True(allianceWin.gameObject.activeInHierarchy, string.Join("\n", problems));
		Click(Field<GameObject>(allianceWin, "createAllianceTab"));
		AllianceCreateController create = Field<GameObject>(allianceWin, "createAllianceView").GetComponent<AllianceCreateController>();
		Assert.True(create.gameObject.activeInHierarchy);
		create.nameLabel.text = "Iron Wolves";
		Click(create.createButton);

		Assert.True(RunUntil(() => main.pm.GetClanId2() != -1, 20), string.Join("\n", problems));
		Assert.Equal(AllianceRank.LEADER, main.pm.GetAllianceRank());
		Assert.Equal(gold - GlobalVars.CreateAllianceCost, main.pm.GetTotalStat(TagEnum.GOLD));
		// The window shows the new alliance from the server, with the player in it as its leader.
		AllianceViewController view = Field<GameObject>(allianceWin, "allianceView").GetComponent<AllianceViewController>();
		// The name label is polled because the view fills in from the server after the alliance is
		// created.
		Assert.True(RunUntil(() => view.allianceNameLabel.text == "Iron Wolves", 20), string.Join("\n", problems));
		Assert.True(view.gameObject.activeInHierarchy);
		// There is one ally: the founder alone.
		Assert.Equal("1", view.alliesLabel.text);
		AllianceSlotController member = FirstMember(view);
		Assert.Equal(main.miscMessagesMgr.GetWithLoc("alliance_rank_leader"), member.memberRankLabel.text);
		// The HUD names the player's alliance.
		Assert.Equal("Iron Wolves", winMgr.hudWin.allianceLabel.text);
		Assert.True(problems.Count == 0, string.Join("\n", problems));
	}

	[Fact]
	public void AnOpenAllianceIsFoundInTheAllianceWindowAndJoinedOnceTheAllianceGateIsRepaired()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		StartTests.FinishTheTutorial(main);
		int clanId = OtherPlayersAlliance(OtherPlayerSession(), "Bronze Lions");
		WinMgr winMgr = WinMgr.GetInstance();

		Click(winMgr.hudWin.allianceButton);
		AllianceViewController view = Field<GameObject>(winMgr.AllianceWin, "allianceView").GetComponent<AllianceViewController>();
		// Waits until suggestions are listed and the window has stopped refreshing, so the first
		// slot is settled before it is read.
		Assert.True(RunUntil(() => view.suggestedAlliancesSlotContainer.transform.childCount > 0 && !winMgr.AllianceWin.IsRefreshing(), 20), string.Join("\n", problems));
		GameObject suggested = view.suggestedAlliancesSlotContainer.transform.GetChild(0).gameObject;
		// The other player's alliance is expected at index 0 of the suggestions.
		Assert.Equal("Bronze Lions", suggested.GetComponent<AllianceSlotController>().memberLabel.text);
		Click(suggested);
		Assert.True(RunUntil(() => view.allianceNameLabel.text == "Bronze Lions", 20), string.Join("\n", problems));
		Assert.Equal("1", view.alliesLabel.text);

		// A new player's alliance gate stands broken, so the join button stays hidden and its tap is refused.
		Assert.False(view.joinButton.activeSelf);
		Click(view.joinButton);
		// The refusal appears as a global message naming the repair the gate needs.
		Assert.Contains(Loc("alliance_need_repair"), ShownMessage());
		EngineHost.RunFrames(10);
		// Ten frames later, the player is still in no alliance.
		Assert.Equal(-1, main.pm.GetClanId2());

		// The gate repaired through its upgrade window, the alliance viewed again is joined.
		EntityController gate = main.tagQuery.GetOne(TagEnum.alliance_gate);
		main.pm.SimAdd(TagEnum.GOLD, gate.GetUpgradeAmount(false));
		winMgr.ShowUpgradeWin(gate);
		Click(winMgr.okPurchaseWin.doButton);
		// Moves the time-warp clock past the end of the repair; for example, with 30 seconds left
		// it moves forward by 35.
		main.pm.UpdateTimeWarpTime(main.pm.GetTimeWarpTime() + gate.GetJobTimeLeft() + 5);
		EngineHost.RunFrames(5);
		// Level 1 shows that the repair has finished.
		Assert.Equal(1, gate.GetLevel());
		// The alliance is viewed again, and the join button shows once the view has refreshed.
		Click(suggested);
		Assert.True(RunUntil(() => view.joinButton.activeSelf, 20), string.Join("\n", problems));
		Click(view.joinButton);
		Assert.True(RunUntil(() => main.pm.GetClanId2() == clanId, 20), string.Join("\n", problems));
		EngineHost.RunFrames(2);
		Assert.Equal("Bronze Lions", winMgr.hudWin.allianceLabel.text);
		Assert.True(problems.Count == 0, string.Join("\n", problems));
	}

	[Fact]
	public void ALeaderLeavingHisAllianceIsOutOfItAndItIsGoneFromTheServer()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		WinMgr winMgr = WinMgr.GetInstance();
		main.pm.SimAdd(TagEnum.GOLD, GlobalVars.CreateAllianceCost);
		Click(winMgr.hudWin.allianceButton);
		Click(Field<GameObject>(winMgr.AllianceWin, "createAllianceTab"));
		AllianceCreateController create = Field<GameObject>(winMgr.AllianceWin, "createAllianceView").GetComponent<AllianceCreateController>();
		create.nameLabel.text = "Short Lived";
		Click(create.createButton);
		Assert.True(RunUntil(() => main.pm.GetClanId2() != -1, 20), string.Join("\n", problems));
		int clanId = main.pm.GetClanId2();
		AllianceViewController view = Field<GameObject>(winMgr.AllianceWin, "allianceView").GetComponent<AllianceViewController>();
		Assert.True(RunUntil(() => view.allianceNameLabel.text == "Short Lived", 20));

		// The leave button's tap, confirmed in its popup (the button itself stays hidden while the alliance gate is broken).
		Click(view.leaveButton);
		// Leaving is confirmed through the ok/cancel popup.
		Assert.True(winMgr.okCancelWin.gameObject.activeSelf);
		Click(winMgr.okCancelWin.doButton);
		// Waits up to 20 for the view's allianceFalse object to show and for the refresh to end.
		Assert.True(RunUntil(() => view.allianceFalse.activeSelf && !winMgr.AllianceWin.IsRefreshing(), 20), string.Join("\n", problems));

		Assert.Equal(-1, main.pm.GetClanId2());
		Assert.False(main.pm.IsInAlliance());
		// Once out of any alliance, the rank falls back to ALLY.
		Assert.Equal(AllianceRank.ALLY, main.pm.GetAllianceRank());
		Assert.Equal(Loc("hud_no_alliance"), winMgr.hudWin.allianceLabel.text);
		// Asked by a different player, the server reports the alliance as gone, with a status_code
		// of 404 in the reply body.
		System.Text.Json.Nodes.JsonObject found = OtherPlayerCall(OtherPlayerSession(), "alliance/get", "{\"allianceId\":" + clanId + "}");
		Assert.Equal(404, (int)found["status_code"]);
		Assert.True(problems.Count == 0, string.Join("\n", problems));
	}

	[Fact]
	public void ThePerksWindowOpenedFromTheAllianceViewListsThePerksUnlockedAtTheAlliancesLevel()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		FoundAlliance(main, problems, "Perky");
		WinMgr winMgr = WinMgr.GetInstance();
		Click(winMgr.hudWin.allianceButton);
		AllianceViewController view = Field<GameObject>(winMgr.AllianceWin, "allianceView").GetComponent<AllianceViewController>();
		// Waits for both the name and the end of the refresh, so the view holds the new alliance's
		// data.
		Assert.True(RunUntil(() => view.allianceNameLabel.text == "Perky" && !winMgr.AllianceWin.IsRefreshing(), 20), string.Join("\n", problems));

		// The alliance view's experience bar opens the perks window.
		Click(view.expContainer);
		AlliancePerksWinController perks = winMgr.AlliancePerksWin;
		Assert.True(perks.gameObject.activeInHierarchy, string.Join("\n", problems));
		// A new alliance starts at level 1 with 0 of 1,000 experience.
		Assert.Equal("1", perks.currentLevelLabel.text);
		Assert.Equal("0 / 1,000[axp]", perks.expLabel.text);
		List<AlliancePerksWinSlotController> rows = new List<AlliancePerksWinSlotController>(perks.perksGrid.GetComponentsInChildren<AlliancePerksWinSlotController>());
		// Two perks are listed, with the level 1 perk first.
		Assert.Equal(2, rows.Count);
		Assert.Equal("Gold Harvest", rows[0].titleLabel.text);
		Assert.Equal("Strong Walls", rows[1].titleLabel.text);
		// The perk of level 1 is lit as unlocked, the one of level 2 not.
		Assert.Equal(new Color(0.45f, 1.0f, 0.5f, 1.0f), rows[0].titleLabel.color);
		// Only the unlocked colour is fixed here; the locked perk's colour just has to differ from
		// it.
		Assert.NotEqual(rows[0].titleLabel.color, rows[1].titleLabel.color);
		Assert.True(problems.Count == 0, string.Join("\n", problems));
	}

	[Fact]
	public void ATroopRequestSentToTheAllianceShowsInTheChat()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		FoundAlliance(main, problems, "Chatters");
		WinMgr winMgr = WinMgr.GetInstance();
		// Chat must be connected before the request is sent; the wait lasts up to 20.
		Assert.True(RunUntil(() => main.pm.cm.IsChatConnected(), 20), string.Join("\n", problems));
		Assert.True(main.pm.CanTroopRequest());

		// The alliance gate's donate action with a free request: the request text, then its send button.
		winMgr.SendTroopRequest();
		Assert.True(winMgr.inputWin.gameObject.activeSelf);
		winMgr.inputWin.input.value = "Archers please";
		Click(winMgr.inputWin.doButton);
		// Sending the request uses it up, so another cannot be made straight away.
		Assert.False(main.pm.CanTroopRequest());

		winMgr.ShowChatWin();
		ChatWinController chat = winMgr.chatWin;
		Assert.True(chat.gameObject.activeInHierarchy);
		// Returns the active chat slot whose message is the request text, or null; it is polled
		// because messages arrive from the server.
		Func<ChatSlotController> shown = delegate
		{
			foreach (ChatSlotController slot in chat.slotGrid.GetComponentsInChildren<ChatSlotController>())
			{
				if (slot.gameObject.activeSelf && slot.messageLabel.text == "Archers please") return slot;
			}
			return null;
		};
		Assert.True(RunUntil(() => shown() != null, 30), string.Join("\n", problems));
		// The sender's name starts with the player colour markup.
		Assert.StartsWith(UIMarkup.playerColor, shown().nameLabel.text);
		Assert.True(problems.Count == 0, string.Join("\n", problems));
	}

	[Fact]
	public void TroopsDonatedToTheRequestGoToTheRequesterAndTheChatShowsItFilled()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		int clanId = FoundAlliance(main, problems, "Givers");
		WinMgr winMgr = WinMgr.GetInstance();
		Assert.True(RunUntil(() => main.pm.cm.IsChatConnected(), 20), string.Join("\n", problems));
		winMgr.SendTroopRequest();
		// The request goes out with whatever text the input window holds by default.
		Click(winMgr.inputWin.doButton);
		winMgr.ShowChatWin();
		ChatSlotController request = null;
		Assert.True(RunUntil(delegate
		{
			foreach (ChatSlotController slot in winMgr.chatWin.slotGrid.GetComponentsInChildren<ChatSlotController>())
			{
				// Keeps the last active slot, which is taken as the request since the new
				// alliance's chat holds no other message.
				if (slot.gameObject.activeSelf) request = slot;
			}
			return request != null;
		}, 30), string.Join("\n", problems));

		// Another member gives two soldiers to the request, as his game sends a donation.
		string other = OtherPlayerSession();
		// The other player must join before donating, and the server's status_code must be 200.
		Assert.Equal(200, (int)OtherPlayerCall(other, "alliance/join", "{\"allianceId\":" + clanId + "}")["status_code"]);
		// The donation is JSON placed inside a JSON string, so its quotes are escaped once more in
		// the C# literal; the name is UTF-8 in Base64.
		string donation = "{\\\"name64\\\":\\\"" + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("Ally")) + "\\\",\\\"nation\\\":\\\"ENGLAND\\\",\\\"level\\\":\\\"1\\\",\\\"troopType\\\":\\\"soldier\\\",\\\"numTroops\\\":\\\"2\\\",\\\"numDiff\\\":\\\"0\\\"}";
		// The request is identified by the requester's id, the request slot's time and the
		// alliance's room id.
		Assert.Equal(200, (int)OtherPlayerCall(other, "chat/fulfill", "{\"requesterId\":" + main.pm.id.id + ",\"requesterTime\":\"" + request.time + "\",\"roomId\":" + clanId + ",\"type\":\"TROOP_REQUEST\",\"amount\":2,\"fulfillment\":\"" + donation + "\"}")["status_code"]);

		Assert.True(RunUntil(() => main.pm.HasDonatedTroops2(), 30), string.Join("\n", problems));
		TroopModel given = main.pm.GetDonatedTroops2()[0];
		Assert.Equal(TagEnum.soldier, given.troopType);
		// The two soldiers arrive as one donated troop entry.
		Assert.Equal(2, given.numTroops);
		Assert.True(RunUntil(() => request.progressBar.gameObject.activeSelf, 20));
		// Two of two troops filled leaves the progress bar full, at 1.
		Assert.Equal(1f, request.progressBar.value);
		Assert.True(problems.Count == 0, string.Join("\n", problems));
	}

	[Fact]
	public void ANamePickedInThePickNameWindowIsThePlayersNameInHisAlliance()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		WinMgr winMgr = WinMgr.GetInstance();

		winMgr.ShowPickNameWin();
		PickNameWinController pickName = Field<PickNameWinController>(winMgr, "m_pickNameWin");
		Assert.True(pickName.gameObject.activeInHierarchy);
		string before = main.pm.id.name;
		// The UI's click on the ok button: a rude name is refused, a clean one taken.
		pickName.nameInput.value = "Bastard";
		// Clicks go through the button's InputHandler, as the UI's own clicks do.
		pickName.okButton.GetComponent<InputHandler>().ProcessClicks();
		Assert.Equal(Loc("pick_name_rejected"), pickName.errorLabel.text);
		// The rejected name leaves the player's name as it was.
		Assert.Equal(before, main.pm.id.name);
		pickName.nameInput.value = "Ironfist";
		pickName.okButton.GetComponent<InputHandler>().ProcessClicks();
		EngineHost.RunFrames(2);

		Assert.False(pickName.gameObject.activeSelf);
		// The name is set both on the player model and on the player.
		Assert.Equal("Ironfist", main.pm.id.name);
		Assert.Equal("Ironfist", main.player.id.name);
		// The alliance he founds then lists him under that name.
		FoundAlliance(main, problems, "Named");
		Click(winMgr.hudWin.allianceButton);
		AllianceViewController view = Field<GameObject>(winMgr.AllianceWin, "allianceView").GetComponent<AllianceViewController>();
		Assert.True(RunUntil(() => view.allianceNameLabel.text == "Named", 20), string.Join("\n", problems));
		// The alliance founded after the rename lists its leader under the new name.
		Assert.Equal("Ironfist", FirstMember(view).memberLabel.text);
		Assert.True(problems.Count == 0, string.Join("\n", problems));
	}

	[Fact]
	public void TheClanInfoWindowListsTheAlliancesMembers()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		int clanId = FoundAlliance(main, problems, "Listed");
		System.Text.Json.Nodes.JsonObject other = OtherPlayerCall(null, "player/login", "{}");
		// The other player joins so that the alliance has two members.
		OtherPlayerCall((string)other["session_id"], "alliance/join", "{\"allianceId\":" + clanId + "}");
		WinMgr winMgr = WinMgr.GetInstance();

		// Nothing in the game opens it yet: shown as a window is.
		winMgr.SetActiveAnimated(winMgr.clanInfoWin.gameObject, true);
		// m_grid is the window's private grid of member slots.
		UIGrid grid = Field<UIGrid>(winMgr.clanInfoWin, "m_grid");
		// Two rows are expected: the player and the other member.
		Assert.True(RunUntil(() => grid.transform.childCount == 2, 20), string.Join("\n", problems));
		List<string> names = new List<string>();
		foreach (ClanInfoSlotController slot in grid.GetComponentsInChildren<ClanInfoSlotController>())
		{
			names.Add(Field<UILabel>(slot, "m_label").text);
		}
		// The player's own row reads You rather than his name.
		Assert.Contains("You", names);
		Assert.Contains((string)other["name"], names);
		Click(Field<GameObject>(winMgr.clanInfoWin, "m_closeButton"));
		Assert.False(winMgr.clanInfoWin.gameObject.activeSelf);
		// Closing the window empties the grid.
		Assert.Equal(0, grid.transform.childCount);
		Assert.True(problems.Count == 0, string.Join("\n", problems));
	}

	[Fact]
	public void ANationChosenInTheNationWindowBecomesThePlayersNation()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		WinMgr winMgr = WinMgr.GetInstance();
		Assert.False(main.pm.HasSelectedNation());

		// What the nation building's finish does while no nation is chosen.
		NationSelectWinController nations = winMgr.nationSelectWin;
		winMgr.SetActiveAnimated(nations.gameObject, true);
		Assert.True(nations.gameObject.activeInHierarchy);
		// The window opens on the Chinese nation, so selecting it picks CHINA.
		Assert.Equal("Chinese", nations.bodyTitleLabel.text);
		Click(nations.selectNationButton);
		Assert.True(winMgr.okCancelWin.gameObject.activeSelf);
		// The choice is confirmed in the ok/cancel popup.
		Click(winMgr.okCancelWin.doButton);

		Assert.Equal(TagEnum.CHINA, main.pm.GetNation());
		Assert.True(main.pm.HasSelectedNation());
		Assert.False(nations.gameObject.activeSelf);
		Assert.True(problems.Count == 0, string.Join("\n", problems));
	}

	[Fact]
	public void LinkingThisDeviceToAnotherFailsWhileNotSignedIn()
	{
		List<string> problems = new List<string>();
		Main main = StartTests.StartAtHome(problems);
		WinMgr winMgr = WinMgr.GetInstance();
		int player = main.pm.id.id;

		// The settings window's link button.
		winMgr.ShowLinkDeviceWin();
		LinkDeviceWinController link = winMgr.linkDeviceWin;
		Assert.True(link.activeWin.activeSelf);
		// The window opens on the choice of link type.
		Assert.Equal(Loc("link_type_body"), link.activeBodyLabel.text);
		// "New device": enter the code from the other device, which needs the sign-in service.
		Click(link.activeDenyButton);

		// Without sign-in, the window closes showing link_error, and the player's id stays the
		// same.
		Assert.False(link.gameObject.activeSelf);
		Assert.Equal(Loc("link_error"), ShownMessage());
		Assert.Equal(player, main.pm.id.id);
		Assert.True(problems.Count == 0, string.Join("\n", problems));
	}
}
