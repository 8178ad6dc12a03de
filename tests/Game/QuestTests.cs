/*
 * Drives quests through the scene's campaign. StartCampaign or Accept starts a quest, setting
 * Game.place moves the party, and Run, Play and Until advance the engine. The asserts follow
 * questState, chat baloons, alerts, battle mode, monster counts and the stash. The asserts treat
 * the third NewQuest argument as the place the quest leads to and the fourth as the place it is
 * delivered.
 */
using UnityEngine;
using Xunit;

// Quests from their start through arrivals, battles and progress to delivery.
public class QuestTests : GameTestBase
{
	/// <summary>
	/// Baloons are instantiated prefabs, so they are found by their clone name; null means none is
	/// shown.
	/// </summary>
	static string Baloon(string prefab)
	{
		GameObject baloon = GameObject.Find(prefab + "(Clone)");
		return baloon == null ? null : baloon.GetComponent<UILabel>().text;
	}

	[Fact]
	public void StartTeleportsToTheOriginAndShowsTheInitialChat()
	{
		Game.StartCampaign(Campaign);

		Assert.Equal(QuestState.Started, SceneQuest.questState);
		Assert.Equal("Goblins in the Forest", SceneQuest.questName);
		Assert.Equal("Village", Game.placeGO.name);
		// Each chat line stays about three seconds: the NPC line first, the party's reply after
		// 3.1 seconds, and the quest panel only once the chat is over.
		Assert.Equal("Goblins raid our fields from the forest. Drive them out!", Baloon("Panel-ChatBaloonNPCLeft"));
		Run(3.1f);
		Assert.Equal("Leave it to us.", Baloon("Panel-ChatBaloon"));
		Assert.False(SceneQuest.initialChatOver);
		Assert.False(Panel("Panel-Quest").active);

		Run(3f);
		Assert.True(SceneQuest.initialChatOver);
		Assert.True(Panel("Panel-Quest").active);
	}

	[Fact]
	public void WonBattleQuestIsDeliveredItsEndChatTeleportsAndTheCutscenePlays()
	{
		Game.StartCampaign(Campaign);
		Until(delegate { return SceneQuest.initialChatOver; });
		Panel("Panel-Map").SetActiveRecursively(true);
		Game.place = "Forest";
		// Moving to another place closes the map panel.
		Assert.False(Panel("Panel-Map").active);

		Play(delegate { return SceneQuest.completed && MasterManager.Instance.isAvailable; });
		Assert.Equal(QuestState.Delivered, SceneQuest.questState);
		// The end chat moves the party from Forest back to Village about three seconds later; the
		// cutscene follows, and closing it opens the quest panel.
		SceneQuest.UpdateQuestState();
		Run(0.1f);
		Assert.Equal("Forest", Game.placeGO.name);
		Run(3f);
		Assert.Equal("Village", Game.placeGO.name);
		Assert.Equal("Thank you, heroes!", Baloon("Panel-ChatBaloonNPCLeft"));

		Run(3f);
		Assert.True(Panel("Panel-Cinematics").active);
		Panel("Panel-Cinematics").SetActiveRecursively(false);
		Run(0.1f);
		Assert.True(Panel("Panel-Quest").active);
	}

	[Fact]
	public void BattleWaitsUntilTheAlertIsDismissed()
	{
		Game.StartCampaign(Campaign);
		Until(delegate { return SceneQuest.initialChatOver; });
		Game.place = "Forest";
		// Arriving for the battle quest opens one alert and blocks the MasterManager; two seconds
		// later the battle has still not begun.
		Assert.Equal(1, AlertWindow.alertCount);
		Assert.False(MasterManager.Instance.isAvailable);

		Run(2f);
		Assert.False(MasterManager.Instance.battleMode);
		ScreenHelper.Instance.GetComponentsInChildren<AlertWindow>()[0].Close();
		Run(0.1f);
		// Closing the alert starts the battle with two monsters.
		Assert.True(MasterManager.Instance.battleMode);
		Assert.Equal(2, Game.monsters.Count);
	}

	[Fact]
	public void LostBattleQuestFails()
	{
		foreach (Character player in Game.players.Values)
		{
			// One hit point and no attack make the party lose the battle.
			player.hpTarget = 1;
			player.attack = 0;
		}
		Game.StartCampaign(Campaign);
		Until(delegate { return SceneQuest.initialChatOver; });
		Game.place = "Forest";

		Play(delegate { return SceneQuest.questState == QuestState.Failed; });
		Assert.False(SceneQuest.completed);
		Assert.Equal(0, Game.PlayersAlive());
		// After the loss no player is alive, the quest is failed rather than completed, and the
		// MasterManager is free again.
		Assert.True(MasterManager.Instance.isAvailable);
	}

	[Fact]
	public void TravelQuestIsCompletedWhereItLeads()
	{
		Quest quest = NewQuest("Scout", QuestType.Travel, "Forest", "Village");
		Accept(quest);
		Game.place = "Forest";
		// Reaching Forest completes the quest but does not deliver it; its delivery place is
		// Village.
		Assert.Equal(QuestState.Completed, quest.questState);
	}

	[Fact]
	public void TravelQuestEndingWhereItLeadsWithAFollowUpIsDeliveredAtOnce()
	{
		Quest quest = NewQuest("Errand", QuestType.Travel, "Forest", "Forest");
		quest.followUp = SceneQuest;
		Accept(quest);
		Game.place = "Forest";
		// The quest leads to the same place it is delivered to and has a follow-up, so arriving
		// delivers it at once.
		Assert.Equal(QuestState.Delivered, quest.questState);
	}

	[Fact]
	public void TravelQuestReachingTheDeliveryPlaceFirstIsDelivered()
	{
		Quest quest = NewQuest("Shortcut", QuestType.Travel, "Forest", "Village");
		quest.originPlaceName = "Forest";
		Accept(quest);
		// The quest's origin is Forest and it leads to Forest, so reaching Village first delivers
		// it and records it as completed.
		Game.place = "Village";
		Assert.Equal(QuestState.Delivered, quest.questState);
		Assert.True(Game.IsQuestCompleted(quest.name));
	}

	[Fact]
	public void ArrivingWhereMonstersAreToBeSlainRaisesTheQuestBanner()
	{
		Quest quest = NewQuest("Hunt", QuestType.Slay, "Forest", "Village");
		quest.howMany = 1;
		Accept(quest);
		Run(2.5f);
		// No banner appears before arrival; on arrival at Forest the banner shows and is gone
		// within two seconds.
		Assert.Null(GameObject.Find("QuestUpdateAlert(Clone)"));

		Game.place = "Forest";
		Run(0.1f);
		Assert.NotNull(GameObject.Find("QuestUpdateAlert(Clone)"));
		Run(2f);
		Assert.Null(GameObject.Find("QuestUpdateAlert(Clone)"));
	}

	[Fact]
	public void DeliveryIsAmbushedOnTheWayAndCompletedWhereItLeads()
	{
		Quest quest = NewQuest("Letter", QuestType.Deliver, "Forest", "Village");
		quest.what = "Letter";
		Accept(quest);
		Game.place = "Forest";
		AlertWindow alert = ScreenHelper.Instance.GetComponentsInChildren<AlertWindow>()[0];
		// "Letter" has no entry in DynamicDescriptions, so the quest names it by its id.
		Assert.Equal("Monsters attack you on the road to take Letter!", alert.text.text);

		Play(delegate { return !MasterManager.Instance.battleMode && MasterManager.Instance.isAvailable; });
		Assert.Equal(QuestState.Completed, quest.questState);
	}

	[Fact]
	public void RescueFightsEachMonsterKindOfThePlaceAndIsDelivered()
	{
		Quest quest = NewQuest("Rescue", QuestType.Rescue, "Forest", "Village");
		quest.what = "Princess";
		Accept(quest);
		Game.place = "Forest";
		// A single monster group guards the rescue target, and the fight has two or three
		// monsters.
		Assert.Equal("1 groups of monsters guard Princess.", ScreenHelper.Instance.GetComponentsInChildren<AlertWindow>()[0].text.text);

		Play(delegate { return MasterManager.Instance.battleMode; });
		Assert.InRange(Game.monsters.Count, 2, 3);
		Play(delegate { return quest.completed; });
		Assert.Equal(QuestState.Delivered, quest.questState);
	}

	[Fact]
	public void SlainMonstersOfTheQuestsKindCompleteIt()
	{
		Quest quest = NewQuest("Hunt", QuestType.Slay, "Forest", "Village");
		quest.what = "Goblin";
		quest.howMany = 2;
		Accept(quest);
		Until(delegate { return quest.initialChatOver; });
		// A random Forest encounter is started directly; the two goblins killed count toward the
		// quest.
		BattleManager.Instance.StartCoroutine(BattleManager.Instance.RandomEncounter("Forest"));

		Play(delegate { return !MasterManager.Instance.battleMode; });
		Assert.Equal(2, quest.CurrentHowMany);
		Run(0.1f);
		Assert.Equal(QuestState.Completed, quest.questState);
	}

	[Fact]
	public void CollectCountsTheStashUpToTheTargetAndDeliveryTakesTheItems()
	{
		Item herb = new GameObject("Herb").AddComponent<Item>();
		GameLibrary.Instance.dicItem["Herb"] = herb;
		Quest quest = NewQuest("Herbs", QuestType.Collect, "Forest", "Village");
		quest.what = "Herb";
		quest.howMany = 2;
		quest.followUp = SceneQuest;
		Accept(quest);
		Until(delegate { return quest.initialChatOver; });

		Game.AddItemToStash(herb);
		Game.AddItemToStash(herb);
		Game.AddItemToStash(herb);
		// The stash holds three herbs, but the count stops at the target of 2; delivery then takes
		// two and leaves one.
		Assert.Equal(2, quest.CurrentHowMany);
		Run(0.1f);
		Assert.Equal(QuestState.Delivered, quest.questState);
		Assert.Equal(1, Game.itemStash[herb]);
	}

	[Fact]
	public void ItemsAlreadyInTheStashCountButCompleteOnlyAfterTheInitialChat()
	{
		Item herb = new GameObject("Herb").AddComponent<Item>();
		GameLibrary.Instance.dicItem["Herb"] = herb;
		Game.currentCampaign = Campaign;
		Game.AddItemToStash(herb);
		Quest quest = NewQuest("Herbs", QuestType.Collect, "Forest", "Village");
		quest.what = "Herb";
		quest.howMany = 1;
		quest.chatInitial.Add(new Chat { text = "Bring me a herb.", speaker = Speaker.Master });

		Accept(quest);
		// The herb already in the stash counts at once, but the quest stays Started until the
		// initial chat ends, after about three seconds.
		Assert.Equal(1, quest.CurrentHowMany);
		Assert.Equal("Bring me a herb.", Baloon("Panel-ChatBaloonNPCLeft"));
		Run(2f);
		Assert.Equal(QuestState.Started, quest.questState);
		Run(1.2f);
		Assert.Equal(QuestState.Completed, quest.questState);
	}
}
