/*
 * Plays mazes built from plain objects. Level puts a Maze on a child of an inactive holder,
 * NewMaze registers it in GameLibrary.dicPlace, Enter sets Game.place, and Go calls GoToRoom; both
 * run frames until MasterManager is free. The asserts read room types, event and key placement,
 * PlayerPrefs save keys, analytics and achievement calls, open windows and party stats.
 * FollowQuestLine makes the maze's questTillActive current, which the tests tie to saving and
 * event placement, and SeedFor picks the clock second so a random room rolls a wanted result. Game
 * singletons carry over from step to step within one test, so the order of the Go calls matters.
 */
using System;
using System.Collections.Generic;
using Achievements;
using Prime31;
using UnityEngine;
using Xunit;
using Random = UnityEngine.Random;

// The maze (a multi-room dungeon place) played in the scene of GameTestBase: the party enters a
// maze built here, walks from room to room with GoToRoom (as the maze map does) and the engine
// stand-in runs the frames.
public class MazeTests : GameTestBase
{
	// Children of this inactive object serve as the maze's prefabs.
	readonly GameObject prefabs;

	/// <summary>
	/// The Maze of the current place; GetComponent gives null when the current place has none.
	/// </summary>
	Maze maze { get { return Game.placeGO.GetComponent<Maze>(); } }

	public MazeTests()
	{
		prefabs = new GameObject("MazePrefabs");
		prefabs.SetActive(false);
		// reported is a static list, so it is emptied here and the boss test can compare its exact
		// contents.
		AchievementService.reported.Clear();
	}

	/// <summary>
	/// Every object made here sits under the inactive holder, so it stays out of the active scene;
	/// the tests reach it through the library dictionaries.
	/// </summary>
	GameObject Prefab(string name)
	{
		GameObject go = new GameObject(name);
		go.transform.parent = prefabs.transform;
		return go;
	}

	// An alert or question window open on the UI root.
	static T Window<T>()
	{
		return ScreenHelper.Instance.gameObject.GetComponentInChildren<T>();
	}

	/// <summary>
	/// near lists the indexes of the adjacent rooms; an empty boss name gives a room with no boss.
	/// </summary>
	static DungeonRoom Room(bool entrance = false, string boss = "", params int[] near)
	{
		return new DungeonRoom { isEntrance = entrance, bossName = boss, nearbyRooms = new List<int>(near) };
	}

	static MazeEvent Event(MazeEventType type, string attribute1 = "", string attribute2 = "")
	{
		return new MazeEvent { mazeEventType = type, eventAttribute1 = attribute1, eventAttribute2 = attribute2 };
	}

	static MazeEvent Reward(MazeEventType type, MazeRewardType reward, string attribute1 = "", string attribute2 = "")
	{
		return new MazeEvent { mazeEventType = type, hasReward = true, mazeRewardType = reward, rewardAttribute1 = attribute1, rewardAttribute2 = attribute2 };
	}

	// A maze level; events[i] happens in room i + 1.
	Maze Level(string name, DungeonRoom[] rooms, params MazeEvent[] events)
	{
		// The sheet, quest and nearby-place values match MazeSheet, FollowQuestLine and the
		// Village that the tests expect an exit to lead to.
		Maze m = Prefab(name).AddComponent<Maze>();
		m.rooms = new List<DungeonRoom>(rooms);
		m.mazeName = name;
		m.sheetName = "MazeTestSheet";
		m.questTillActive = "MazeQuest";
		m.nearbyPlaces.Add("Village");
		m.level = 5;
		// Room 0 is left for the entrance, so two events get eventRooms 1 and 2.
		for (int i = 0; i < events.Length; i++)
		{
			m.eventRooms.Add(i + 1);
			m.mazeEvents.Add(events[i]);
		}
		return m;
	}

	/// <summary>
	/// Only top-level mazes are registered as places; the levels of a multi-level maze are built
	/// with Level alone and attached to the registered maze's levels list.
	/// </summary>
	Maze NewMaze(string name, DungeonRoom[] rooms, params MazeEvent[] events)
	{
		Maze m = Level(name, rooms, events);
		GameLibrary.Instance.dicPlace[name] = m;
		return m;
	}

	/// <summary>
	/// dead defaults to true; the defeat test passes false to get a boss that is still alive.
	/// </summary>
	Character Creature(string name, bool dead = true)
	{
		Character monster = Prefab(name).AddComponent<Character>();
		monster.charName = name;
		monster.isDead = dead;
		GameLibrary.Instance.dicMonster[name] = monster;
		return monster;
	}

	Item Relic()
	{
		Item relic = Prefab("Relic").AddComponent<Item>();
		// Registered under "Relic" so that an Item reward naming "Relic" resolves to this object.
		GameLibrary.Instance.dicItem["Relic"] = relic;
		return relic;
	}

	// The current quest is the maze's questTillActive, so the maze saves and places its events.
	static void FollowQuestLine()
	{
		Game.currentCampaign = Campaign;
		Game.currentQuest = NewQuest("MazeQuest", QuestType.Travel, "", "");
	}

	/// <summary>
	/// Rows are tab-separated as KEY, EN, AA, AB and AS; the chat test puts a sprite name in AA and
	/// a speaker number in AB.
	/// </summary>
	void MazeSheet(params string[] rows)
	{
		Sheet("MazeTestSheet", "KEY\tEN\tAA\tAB\tAS\n" + string.Join("\n", rows) + "\n");
	}

	// Enters the place and waits until the first room is resolved.
	void Enter(string place)
	{
		Game.place = place;
		Engine.Run(60);
		Until(() => MasterManager.Instance._isAvailable);
	}

	void Go(int room)
	{
		maze.GoToRoom(room);
		Engine.Run(60);
		Until(() => MasterManager.Instance._isAvailable);
	}

	// A random room seeds Random with the whole second one second after it is entered. This moves
	// the clock to a second whose draws `draws` accepts.
	static void SeedFor(Func<bool> draws)
	{
		// The + 2 keeps the step below positive, because second - 0.7 is still ahead of now.
		// Trace: at 10.4 the candidates start at 12; if 12 fails and 13 passes, the clock steps
		// 1.9 to 12.3, and the seed taken one second after entering falls near 13.3, whose whole
		// second is 13.
		int second = (int)Time.realtimeSinceStartup + 2;
		// Each candidate second seeds Random, then draws makes the same draws the room will make;
		// the loop stops at the first second that passes.
		for (Random.seed = second; !draws(); Random.seed = ++second)
		{
		}
		Engine.Step(second - 0.7f - Time.realtimeSinceStartup);
	}

	[Fact]
	public void ANewMazePlacesTheKeyDropsQuestEventsAndShowsTheKeyOnce()
	{
		// Three rooms in a line: entrance 0, free room 1 and boss room 2. Outside the quest line
		// the battle event is dropped and the only free room takes the key.
		NewMaze("Crypt", new[] { Room(true, "", 1), Room(false, "", 0, 2), Room(false, "Boss", 1) }, Event(MazeEventType.Battle));

		Enter("Crypt");

		// The entrance has type 8 once entered, and a Start event is reported for Dungeon.
		Assert.Equal(8, maze.rooms[0].roomType);
		Assert.True(maze.rooms[1].isKey);
		Assert.Empty(maze.eventRooms);
		Assert.Empty(maze.mazeEvents);
		Assert.Contains("customEvent(Start,st1=Dungeon)", KontagentBinding.calls);

		GameObject foundKey = ScreenHelper.Instance.GetScreen("Panel-DungeonFoundKey");
		// GoToRoom is called without Go so the found-key panel can be caught while it is open; the
		// room turns type 7.
		maze.GoToRoom(1);
		Until(() => foundKey.active);
		Assert.True(maze.foundKey);
		Assert.Equal(7, maze.rooms[1].roomType);
		foundKey.SetActiveRecursively(false);
		// Leaving and coming back does not show the panel a second time, because the key is
		// already found.
		Go(0);
		Go(1);
		Assert.False(foundKey.active);
	}

	[Fact]
	public void InTheQuestLineTheEventsTakeFreeRoomsAndNoKeyIsPlaced()
	{
		FollowQuestLine();
		// Rooms 0 and 3 are the entrance and the boss room, so the two events can only sit in 1
		// and 2; in the quest line no key is placed.
		NewMaze("Crypt", new[] { Room(true), Room(), Room(), Room(false, "Boss") }, Event(MazeEventType.Battle), Event(MazeEventType.Battle));

		Enter("Crypt");

		Assert.Equal(new[] { 1, 2 }, maze.eventRooms);
		Assert.False(maze.rooms.Exists(r => r.isKey));
	}

	[Fact]
	public void AMazeLeftInTheQuestLineResumesUntilTheLineEnds()
	{
		FollowQuestLine();
		NewMaze("Crypt", new[] { Room(true, "", 1), Room(false, "", 0) }, Event(MazeEventType.MazeEvent));
		Enter("Crypt");
		Go(1);
		// Save keys start with "0", then "Maze" and the maze name; room 1 is saved as type 9 after
		// its event.
		Assert.Equal("Crypt", PlayerPrefs.GetString("0Maze"));
		Assert.Equal(1, PlayerPrefs.GetInt("0MazeCryptCurrentRoom"));
		Assert.Equal(9, PlayerPrefs.GetInt("0MazeCryptRoom1Type"));
		// Exit leads to the maze's nearby Village and records it under "0Place".
		maze.Exit();
		Assert.Equal("Village", GameLibrary.Instance.GetCurrentPlace().name);
		Assert.Equal("Village", Crypt.Instance.getString("0Place", ""));

		// Still in the quest line, entering again resumes in room 1 with the visited rooms and the
		// room type restored.
		Enter("Crypt");
		Assert.Equal(1, maze.roomIndex);
		Assert.Equal(9, maze.rooms[1].roomType);
		Assert.Equal(new[] { 0, 1 }, maze.visitedRooms);

		// With another quest current, the next exit and entry start fresh and the save keys are
		// gone.
		Game.currentQuest = new GameObject("OtherQuest").AddComponent<Quest>();
		maze.Exit();
		Enter("Crypt");
		Assert.Equal(0, maze.roomIndex);
		Assert.Equal(0, maze.rooms[1].roomType);
		Assert.False(PlayerPrefs.HasKey("0Maze"));
		Assert.False(PlayerPrefs.HasKey("0MazeCryptCurrentRoom"));
		Assert.False(PlayerPrefs.HasKey("0MazeCryptRoom1Type"));
	}

	[Fact]
	public void ClearMazeSaveDataDeletesTheSavedLevelsOfAMultiLevelMaze()
	{
		FollowQuestLine();
		Maze lower = Level("Tower1", new[] { Room(true, "", 1), Room(false, "", 0) }, Event(MazeEventType.MazeEvent));
		// Tower has no rooms of its own; its levels carry them, and the save keys use the level
		// name Tower1.
		NewMaze("Tower", new DungeonRoom[0]).levels = new List<Maze> { lower, Level("Tower2", new[] { Room(true) }) };
		Enter("Tower");
		Go(1);
		string[] keys = { "0Maze", "0MazeTower1CurrentRoom", "0MazeTower1Room0Type", "0MazeTower1Room1Type" };
		Assert.All(keys, key => Assert.True(PlayerPrefs.HasKey(key)));

		maze.ClearMazeSaveData();
		Assert.All(keys, key => Assert.False(PlayerPrefs.HasKey(key)));
	}

	[Fact]
	public void AnotherMazesSaveIsNotLoaded()
	{
		FollowQuestLine();
		NewMaze("Crypt", new[] { Room(true, "", 1), Room(false, "", 0) });
		// The saved maze name is Vault, so Crypt's saved room 1 is ignored and the party starts at
		// 0.
		PlayerPrefs.SetString("0Maze", "Vault");
		PlayerPrefs.SetInt("0MazeCryptCurrentRoom", 1);

		Enter("Crypt");

		Assert.Equal(0, maze.roomIndex);
	}

	[Fact]
	public void RandomRoomsFollowTheRoll()
	{
		Game.currentCampaign = Campaign;
		Creature("Rat");
		Item relic = Relic();
		// Seven rooms with no events and no boss, so every room past the entrance rolls.
		Maze cave = NewMaze("Cave", new[] { Room(true), Room(), Room(), Room(), Room(), Room(), Room() });
		cave.monsters.Add("Rat");
		cave.uniqueItems.Add(relic);
		Enter("Cave");

		// A d20 roll of 4 or less gives room type 1 and takes 5 to 14 hit points off the warrior's
		// 60.
		SeedFor(() => Random.Range(1, 21) <= 4);
		Go(1);
		Assert.Equal(1, maze.rooms[1].roomType);
		Assert.InRange(Warrior.hpTarget, 60 - 14, 60 - 5);

		// Rolls of 5 to 15 give room type 2 with 4 to 6 monsters; Random.Range(0, 1) can only
		// return 0, so the roll and the float decide.
		SeedFor(() => Random.Range(1, 21) is int roll && roll >= 5 && roll <= 15 && Random.Range(0, 1) == 0 && Random.Range(0f, 1f) <= 0.99f);
		Go(2);
		Assert.Equal(2, maze.rooms[2].roomType);
		Assert.InRange(Game.monsterSlots.Count, 4, 6);

		Warrior.hpTarget = 30;
		// Rolls of 16 to 18 give room type 3, which lifts the warrior from 30 to 42.
		SeedFor(() => Random.Range(1, 21) is int roll && roll >= 16 && roll <= 18);
		Go(3);
		Assert.Equal(3, maze.rooms[3].roomType);
		Assert.Equal(42, Warrior.hpTarget);

		// A roll of 19 or more gives a find; a float from 0.5 up to 0.999 yields room type 4, with
		// 5 to 9 gold paid into Game.gold and no item.
		SeedFor(() => Random.Range(1, 21) >= 19 && Random.Range(0f, 1f) is float find && find >= 0.5f && find < 0.999f);
		Go(4);
		Assert.Equal(4, maze.rooms[4].roomType);
		DungeonTreasureScreen treasure = Panel("Panel-DungeonTreasure").GetComponent<DungeonTreasureScreen>();
		Assert.True(treasure.gameObject.active);
		Assert.InRange(treasure.gold, 5, 9);
		Assert.Equal(treasure.gold, Game.gold);
		Assert.Empty(Game.itemStash);

		// A float below 0.25 makes the find the maze's unique item, added to the stash once.
		SeedFor(() => Random.Range(1, 21) >= 19 && Random.Range(0f, 1f) < 0.25f);
		Go(5);
		Assert.Same(relic, treasure.item);
		Assert.Equal(1, Game.itemStash[relic]);

		// A float of 0.999 or more makes the room a type-5 seller that offers the unique items and
		// reports UniqueSellerFound.
		SeedFor(() => Random.Range(1, 21) >= 19 && Random.Range(0f, 1f) >= 0.999f);
		Go(6);
		Assert.Equal(5, maze.rooms[6].roomType);
		EnchanterScreen shop = Panel("Panel-Enchanter").GetComponent<EnchanterScreen>();
		Assert.True(shop.gameObject.active);
		Assert.Equal(new[] { relic }, shop.specialItems);
		Assert.Contains("customEvent(UniqueSellerFound,st1=Dungeon)", KontagentBinding.calls);

		shop.gameObject.SetActiveRecursively(false);
		// Coming back to the seller room opens the shop again with the same offer.
		Go(6);
		Assert.True(shop.gameObject.active);
		Assert.Equal(new[] { relic }, shop.specialItems);
	}

	[Fact]
	public void BeatingTheBossReportsTheAchievementsAndOffersTheWayOut()
	{
		Creature("Lich");
		// The Lich is dead by default, so entering the boss room wins at once: type 6, a Success
		// event and the three dungeon achievements, then a question window.
		NewMaze("Crypt", new[] { Room(true, "", 1), Room(false, "Lich", 0), Room() });
		Enter("Crypt");

		maze.GoToRoom(1);
		Until(() => Window<QuestionWindow>() != null);
		Assert.Equal(6, maze.rooms[1].roomType);
		Assert.Contains("customEvent(Success,st1=Dungeon)", KontagentBinding.calls);
		Assert.Equal(new[] { "knightspp.achievement.dungeon1", "knightspp.achievement.dungeon10", "knightspp.achievement.dungeon50" }, AchievementService.reported);

		// Answering yes leaves the maze for Village.
		Window<QuestionWindow>().Yes();
		Assert.Equal("Village", GameLibrary.Instance.GetCurrentPlace().name);
	}

	[Fact]
	public void DefeatsSendThePartyOutOfTheMaze()
	{
		FollowQuestLine();
		Creature("Lich", false);
		// With Warrior and Mage dead and a live Lich, the boss fight is lost.
		Warrior.isDead = Mage.isDead = true;
		NewMaze("Crypt", new[] { Room(true, "", 1), Room(false, "Lich", 0) });
		MazeEvent battle = Event(MazeEventType.Battle);
		battle.monsters.Add(Creature("Rat"));
		NewMaze("Vault", new[] { Room(true, "", 1), Room(false, "", 0) }, battle);

		Enter("Crypt");
		maze.GoToRoom(1);
		// The defeat alert names the boss; Failed is reported and the party is already back in
		// Village before the alert is closed.
		Until(() => AlertWindow.alertCount == 1);
		Assert.Equal("Your party fell to Lich.", Window<AlertWindow>().text.text);
		Assert.Contains("customEvent(Failed,st1=Dungeon)", KontagentBinding.calls);
		Assert.Equal("Village", GameLibrary.Instance.GetCurrentPlace().name);
		Window<AlertWindow>().Close();

		// A lost event battle leaves its room to be fought again.
		Enter("Vault");
		Maze vault = maze;
		// The Vault battle is lost too; after the alert closes the party lands in Village, and
		// room 1 keeps type 0.
		vault.GoToRoom(1);
		Until(() => AlertWindow.alertCount == 1);
		Window<AlertWindow>().Close();
		Until(() => GameLibrary.Instance.GetCurrentPlace().name == "Village");
		Assert.Equal(0, vault.rooms[1].roomType);
	}

	[Fact]
	public void EventRewardsArePaidOnceTheVictoryScreenCloses()
	{
		FollowQuestLine();
		Item relic = Relic();
		// Rooms 1 to 4 hold an XP, a Gold, an Item and a Heal reward, in that order.
		NewMaze("Crypt", new[] { Room(true), Room(), Room(), Room(), Room() },
			Reward(MazeEventType.MazeEvent, MazeRewardType.XP, "50", "40"),
			Reward(MazeEventType.MazeEvent, MazeRewardType.Gold, "30", "30"),
			Reward(MazeEventType.MazeEvent, MazeRewardType.Item, "Relic", "2"),
			Reward(MazeEventType.MazeEvent, MazeRewardType.Heal));
		Enter("Crypt");
		VictoryScreen victory = Panel("Panel-Victory").GetComponent<VictoryScreen>();

		maze.GoToRoom(1);
		Until(() => victory.gameObject.active);
		// The victory screen shows the first XP attribute, but the warrior gets no experience
		// until the screen is closed; after that the warrior has 20 and the room turns type 9.
		Assert.Equal("50", victory.experience);
		Assert.Equal(0, Warrior.experienceTarget);
		victory.gameObject.SetActiveRecursively(false);
		Until(() => maze.rooms[1].roomType == 9);
		Assert.Equal(20, Warrior.experienceTarget);

		maze.GoToRoom(2);
		Until(() => victory.gameObject.active);
		victory.gameObject.SetActiveRecursively(false);
		Until(() => maze.rooms[2].roomType == 9);
		Assert.Equal(30, Game.gold);

		maze.GoToRoom(3);
		Until(() => victory.gameObject.active);
		// The second attribute gives the count: two relics are listed and both end up in the
		// stash.
		Assert.Equal(2, victory.items.Count);
		victory.gameObject.SetActiveRecursively(false);
		Until(() => maze.rooms[3].roomType == 9);
		Assert.Equal(2, Game.itemStash[relic]);

		Warrior.hpTarget = 30;
		Go(4);
		// The heal event raises the warrior from 30 to 42 during Go.
		Assert.Equal(42, Warrior.hpTarget);
	}

	[Fact]
	public void EventChatsComeFromTheMazeSheet()
	{
		FollowQuestLine();
		// Keys are mazeName_Event_id_Initial_n; the AB values 1, 0, 2 and 3 and an empty cell are
		// expected to give NPC, Player, Book, Popup and NPCRight.
		MazeSheet("Crypt_Event_3_Initial_1\tHalt!\tnpc-guard\t1\t", "Crypt_Event_3_Initial_2\tWho goes there?\t\t0\t",
			"Crypt_Event_3_Initial_3\tA note.\t\t2\t", "Crypt_Event_3_Initial_4\tA sign.\t\t3\t", "Crypt_Event_3_Initial_5\tBye.\t\t\t");
		MazeEvent talk = Event(MazeEventType.MazeEvent);
		talk.id = 3;
		NewMaze("Crypt", new[] { Room(true, "", 1), Room(false, "", 0) }, talk);
		Enter("Crypt");

		Go(1);
		List<Chat> chats = maze.mazeEvents[0].chats;
		Assert.Equal(new[] { "Halt!", "Who goes there?", "A note.", "A sign.", "Bye." }, chats.ConvertAll(c => c.text));
		Assert.Equal(new[] { Speaker.NPC, Speaker.Player, Speaker.Book, Speaker.Popup, Speaker.NPCRight }, chats.ConvertAll(c => c.speaker));
		Assert.Equal("npc-guard", chats[0].NPCSprite);
		Assert.NotNull(GameObject.Find("Panel-ChatBaloonNPCLeft(Clone)"));
		// While the chat runs the room still has type 0; it turns 9 only after the lines end, and
		// the language stays EN.
		Assert.Equal(0, maze.rooms[1].roomType);

		Until(() => maze.rooms[1].roomType == 9);
		Assert.Equal(LanguageCode.EN, Language.CurrentLanguage());
	}

	[Fact]
	public void TheEndRoomFightsItsBossThenPaysAfterTheEndChat()
	{
		FollowQuestLine();
		Creature("Lich");
		MazeEvent end = Reward(MazeEventType.EndRoom, MazeRewardType.Heal);
		end.id = 7;
		end.monsters.Add(Creature("Ghoul"));
		MazeEvent silentEnd = Reward(MazeEventType.EndRoom, MazeRewardType.Heal);
		silentEnd.id = 8;
		MazeSheet("Crypt_Event_7_End_1\tWell fought.\t\t0\t");
		// Room 1 is a Lich boss room holding end event 7 with a Ghoul; room 2 is a Lich boss room
		// holding end event 8, which has no lines.
		NewMaze("Crypt", new[] { Room(true, "", 1), Room(false, "Lich", 0, 2), Room(false, "Lich", 1) }, end, silentEnd);
		Enter("Crypt");
		Warrior.hpTarget = 30;

		maze.GoToRoom(1);
		Until(() => GameObject.Find("Panel-ChatBaloon(Clone)") != null);
		// The boss and the event's Ghoul make two monsters; the end chat then runs with the room
		// at type 10 and the heal held back.
		Assert.Equal(2, Game.monsterSlots.Count);
		Assert.Equal(10, maze.rooms[1].roomType);
		Assert.Equal(30, Warrior.hpTarget);

		Until(() => maze.rooms[1].roomType == 9);
		Assert.Equal(42, Warrior.hpTarget);

		// An end room with no end lines pays at once.
		Warrior.hpTarget = 30;
		maze.GoToRoom(2);
		Until(() => maze.rooms[2].roomType == 9);
		Assert.Equal(42, Warrior.hpTarget);
	}

	[Fact]
	public void BattleEventsWaitForTheAlertAndTrapEventsHurtTheParty()
	{
		FollowQuestLine();
		Creature("Rat");
		// With no end lines in the sheet, the battle's reward is paid at once.
		MazeEvent battle = Event(MazeEventType.Battle, "Rat", "3");
		battle.hasReward = true;
		battle.mazeRewardType = MazeRewardType.Heal;
		NewMaze("Crypt", new[] { Room(true, "", 1), Room(false, "", 0, 2), Room(false, "", 1) }, battle, Event(MazeEventType.Trap));
		Enter("Crypt");
		Warrior.hpTarget = 30;

		maze.GoToRoom(1);
		Until(() => AlertWindow.alertCount == 1);
		Engine.Run(50);
		// Fifty frames after the alert opened there are still no monsters; the battle waits for
		// the alert to close.
		Assert.Empty(Game.monsterSlots);
		Window<AlertWindow>().Close();
		Until(() => Game.monsterSlots.Count > 0 && MasterManager.Instance._isAvailable);
		// The second attribute sets the count at three Rats; the heal is paid once the battle
		// ends.
		Assert.Equal(3, Game.monsterSlots.Count);
		Until(() => Warrior.hpTarget == 42 && maze.rooms[1].roomType == 9);

		maze.GoToRoom(2);
		// The trap in room 2 hurts the warrior, and the room takes type 1, the same type as the
		// hurting random roll.
		Until(() => Warrior.hpTarget < 42);
		Assert.Equal(1, maze.rooms[2].roomType);
	}

	[Fact]
	public void TeleportsMoveBetweenLevelsAndALevelComesBackAsItWasLeft()
	{
		FollowQuestLine();
		Maze lower = Level("Tower1", new[] { Room(true, "", 1), Room(false, "", 0, 2), Room(true, "", 1, 3), Room(false, "", 2) },
			Reward(MazeEventType.MazeEvent, MazeRewardType.Gold, "30", "30"));
		// Room 3 teleports to room 0 of level 1, and the upper level's room 0 teleports back to
		// room 3 of level 0; the first attribute is the room and the second the level.
		lower.eventRooms.Add(3);
		lower.mazeEvents.Add(Event(MazeEventType.Teleport, "0", "1"));
		Maze upper = Level("Tower2", new[] { Room(false, "", 1), Room(true, "", 0) });
		upper.eventRooms.Add(0);
		upper.mazeEvents.Add(Event(MazeEventType.Teleport, "3", "0"));
		NewMaze("Tower", new DungeonRoom[0]).levels = new List<Maze> { lower, upper };
		Enter("Tower");
		VictoryScreen victory = Panel("Panel-Victory").GetComponent<VictoryScreen>();
		maze.GoToRoom(1);
		Until(() => victory.gameObject.active);
		victory.gameObject.SetActiveRecursively(false);
		Until(() => maze.rooms[1].roomType == 9);

		Go(2);
		Go(3);
		// The extra frames let the teleport finish before the level and room are read.
		Engine.Run(60);
		// The party arrives on the upper level's teleport room, which does not send it back.
		Assert.Equal(1, maze.currentLevel);
		Assert.Equal(0, maze.roomIndex);
		Assert.Equal(8, maze.rooms[0].roomType);
		DungeonRoom arrival = maze.rooms[0];

		// Going back lands on the teleport's target room, not on the room saved last on that level.
		Go(1);
		Go(0);
		Engine.Run(60);
		Assert.Equal(0, maze.currentLevel);
		Assert.Equal(3, maze.roomIndex);
		Go(2);
		Go(1);
		// Room 1's reward is not paid a second time: the room keeps type 9 and gold stays at 30.
		Assert.Equal(9, maze.rooms[1].roomType);
		Assert.Equal(30, Game.gold);

		Go(2);
		Go(3);
		Engine.Run(60);
		Assert.Equal(1, maze.currentLevel);
		// The upper level's room is the same object as when the party left it, not a rebuilt one.
		Assert.Same(arrival, maze.rooms[0]);
	}
}
