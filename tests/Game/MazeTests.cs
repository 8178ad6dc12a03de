using System;
using System.Collections.Generic;
using System.IO;
using Achievements;
using Prime31;
using UnityEngine;
using Xunit;
using Random = UnityEngine.Random;

// The maze (a multi-room dungeon place) played through the game's classes in a scene built in
// code: the party enters the maze, walks from room to room with GoToRoom (as the maze map does)
// and the engine stand-in runs the frames.
public class MazeTests : IDisposable
{
	readonly GameObject prefabs;
	readonly GameObject ui;
	readonly Character hero;
	readonly string sheet;

	Maze maze { get { return GameManager.Instance.placeGO.GetComponent<Maze>(); } }

	public MazeTests()
	{
		Engine.Reset();
		Engine.PlayerPrefsPath = Path.Combine(Path.GetTempPath(), "maze-tests-prefs.txt");
		File.Delete(Engine.PlayerPrefsPath);
		sheet = Path.Combine(Engine.ResourcesPath, "MazeTestSheet.tsv");
		KontagentBinding.calls.Clear();
		AchievementService.reported.Clear();
		AlertWindow.alertCount = 0;

		// Children of this inactive object serve as prefabs.
		prefabs = new GameObject("Prefabs");
		prefabs.SetActive(false);

		GameObject game = new GameObject("Game");
		game.AddComponent<GameManager>();
		game.AddComponent<GameLibrary>();
		game.AddComponent<MasterManager>();
		game.AddComponent<SaveManager>();
		game.AddComponent<MetricsManager>();
		game.AddComponent<ChatManager>();
		game.AddComponent<BattleManager>();
		MediaLibrary media = game.AddComponent<MediaLibrary>();
		media.panelChatBaloon = Prefab("Panel-ChatBaloon").AddComponent<UILabel>().gameObject;
		media.panelChatBaloonNPCLeft = Prefab("Panel-ChatBaloonNPCLeft").AddComponent<UILabel>().gameObject;
		media.panelChatBaloonNPCRight = Prefab("Panel-ChatBaloonNPCRight").AddComponent<UILabel>().gameObject;
		AlertWindow alert = Prefab("Panel-Alert").AddComponent<AlertWindow>();
		alert.title = alert.gameObject.AddComponent<UILabel>();
		alert.text = alert.gameObject.AddComponent<UILabel>();
		media.panelAlert = alert.gameObject;
		QuestionWindow question = Prefab("Panel-Question").AddComponent<QuestionWindow>();
		question.title = question.gameObject.AddComponent<UILabel>();
		question.text = question.gameObject.AddComponent<UILabel>();
		media.panelQuestion = question.gameObject;

		ui = new GameObject("UI");
		ui.AddComponent<ScreenHelper>();
		Panel("Panel-Maze").AddComponent<MazeScreen>();
		Panel("Panel-Victory").AddComponent<VictoryScreen>();
		Panel("Panel-DungeonFoundKey");
		Panel("Panel-DungeonRandom").AddComponent<DungeonRandomScreen>();
		Panel("Panel-DungeonTreasure").AddComponent<DungeonTreasureScreen>();
		Panel("Panel-Enchanter").AddComponent<EnchanterScreen>();
		Panel("Panel-RollDice").AddComponent<UILabel>();

		GameLibrary.Instance.dicPlace["Town"] = Prefab("Town").AddComponent<Place>();

		hero = new GameObject("Hero").AddComponent<Character>();
		hero.maxHP = 100;
		hero.hp = hero.hpTarget = 50;
		GameManager.Instance.players[0] = hero;
	}

	public void Dispose()
	{
		Engine.Reset();
		File.Delete(Engine.PlayerPrefsPath);
		File.Delete(sheet);
	}

	GameObject Prefab(string name)
	{
		GameObject go = new GameObject(name);
		go.transform.parent = prefabs.transform;
		return go;
	}

	GameObject Panel(string name)
	{
		GameObject go = new GameObject(name);
		go.transform.parent = ui.transform;
		go.SetActive(false);
		return go;
	}

	T Screen<T>(string panel)
	{
		return ScreenHelper.Instance.GetScreen(panel).GetComponent<T>();
	}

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
		Maze m = Prefab(name).AddComponent<Maze>();
		m.rooms = new List<DungeonRoom>(rooms);
		m.mazeName = name;
		m.sheetName = "MazeTestSheet";
		m.questTillActive = "MazeQuest";
		m.nearbyPlaces.Add("Town");
		m.level = 5;
		for (int i = 0; i < events.Length; i++)
		{
			m.eventRooms.Add(i + 1);
			m.mazeEvents.Add(events[i]);
		}
		return m;
	}

	Maze NewMaze(string name, DungeonRoom[] rooms, params MazeEvent[] events)
	{
		Maze m = Level(name, rooms, events);
		GameLibrary.Instance.dicPlace[name] = m;
		return m;
	}

	Character Monster(string name, bool dead = true)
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
		GameLibrary.Instance.dicItem["Relic"] = relic;
		return relic;
	}

	// The current quest is the maze's questTillActive, so the maze saves and places its events.
	void FollowQuestLine()
	{
		Quest quest = new GameObject("MazeQuest").AddComponent<Quest>();
		quest.questType = QuestType.Travel;
		Campaign campaign = new GameObject("Campaign").AddComponent<Campaign>();
		campaign.Quests = new List<Quest> { quest };
		GameManager.Instance.currentCampaign = campaign;
		GameManager.Instance.currentQuest = quest;
	}

	void WriteSheet(params string[] rows)
	{
		File.WriteAllText(sheet, "KEY\tEN\tAA\tAB\tAS\n" + string.Join("\n", rows) + "\n");
	}

	static void Until(Func<bool> done)
	{
		Assert.True(Engine.RunUntil(done, 50000));
	}

	// Enters the place and waits until the first room is resolved.
	void Enter(string place)
	{
		GameManager.Instance.place = place;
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
		int second = (int)Time.realtimeSinceStartup + 2;
		for (Random.seed = second; !draws(); Random.seed = ++second)
		{
		}
		Engine.Step(second - 0.7f - Time.realtimeSinceStartup);
	}

	[Fact]
	public void ANewMazePlacesTheKeyDropsQuestEventsAndShowsTheKeyOnce()
	{
		NewMaze("Crypt", new[] { Room(true, "", 1), Room(false, "", 0, 2), Room(false, "Boss", 1) }, Event(MazeEventType.Battle));

		Enter("Crypt");

		Assert.Equal(8, maze.rooms[0].roomType);
		Assert.True(maze.rooms[1].isKey);
		Assert.Empty(maze.eventRooms);
		Assert.Empty(maze.mazeEvents);
		Assert.Contains("customEvent(Start,st1=Dungeon)", KontagentBinding.calls);

		GameObject foundKey = ScreenHelper.Instance.GetScreen("Panel-DungeonFoundKey");
		maze.GoToRoom(1);
		Until(() => foundKey.active);
		Assert.True(maze.foundKey);
		Assert.Equal(7, maze.rooms[1].roomType);
		foundKey.SetActiveRecursively(false);
		Go(0);
		Go(1);
		Assert.False(foundKey.active);
	}

	[Fact]
	public void InTheQuestLineTheEventsTakeFreeRoomsAndNoKeyIsPlaced()
	{
		FollowQuestLine();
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
		maze.Exit();
		Assert.Equal("Town", GameLibrary.Instance.GetCurrentPlace().name);
		Assert.Equal("Town", Crypt.Instance.getString("0Place", ""));

		Enter("Crypt");
		Assert.Equal(1, maze.roomIndex);
		Assert.Equal(9, maze.rooms[1].roomType);
		Assert.Equal(new[] { 0, 1 }, maze.visitedRooms);

		GameManager.Instance.currentQuest = new GameObject("OtherQuest").AddComponent<Quest>();
		maze.Exit();
		Enter("Crypt");
		Assert.Equal(0, maze.roomIndex);
		Assert.Equal(0, maze.rooms[1].roomType);
		Assert.False(PlayerPrefs.HasKey("0Maze"));
		Assert.False(PlayerPrefs.HasKey("0MazeCryptCurrentRoom"));
		Assert.False(PlayerPrefs.HasKey("0MazeCryptRoom1Type"));
	}

	[Fact]
	public void SaveMazeWritesTheKeysThatClearMazeSaveDataDeletes()
	{
		FollowQuestLine();
		NewMaze("Crypt", new[] { Room(true, "", 1), Room(false, "", 0) }, Event(MazeEventType.MazeEvent));
		Enter("Crypt");
		Go(1);

		Assert.Equal("Crypt", PlayerPrefs.GetString("0Maze"));
		Assert.Equal(1, PlayerPrefs.GetInt("0MazeCryptCurrentRoom"));
		Assert.Equal(8, PlayerPrefs.GetInt("0MazeCryptRoom0Type"));
		Assert.Equal(9, PlayerPrefs.GetInt("0MazeCryptRoom1Type"));

		maze.ClearMazeSaveData();
		Assert.Equal("", File.ReadAllText(Engine.PlayerPrefsPath));
	}

	[Fact]
	public void AnotherMazesSaveIsNotLoaded()
	{
		FollowQuestLine();
		NewMaze("Crypt", new[] { Room(true, "", 1), Room(false, "", 0) });
		PlayerPrefs.SetString("0Maze", "Vault");
		PlayerPrefs.SetInt("0MazeCryptCurrentRoom", 1);

		Enter("Crypt");

		Assert.Equal(0, maze.roomIndex);
	}

	[Fact]
	public void RandomRoomsFollowTheRoll()
	{
		Monster("Goblin");
		Item relic = Relic();
		Maze cave = NewMaze("Cave", new[] { Room(true), Room(), Room(), Room(), Room(), Room() });
		cave.monsters.Add("Goblin");
		cave.uniqueItems.Add(relic);
		Enter("Cave");

		SeedFor(() => Random.Range(1, 21) <= 4);
		Go(1);
		Assert.Equal(1, maze.rooms[1].roomType);
		Assert.InRange(hero.hpTarget, 50 - 14, 50 - 5);

		SeedFor(() => Random.Range(1, 21) is int roll && roll >= 5 && roll <= 15 && Random.Range(0, 1) == 0 && Random.Range(0f, 1f) <= 0.99f);
		Go(2);
		Assert.Equal(2, maze.rooms[2].roomType);
		Assert.InRange(GameManager.Instance.monsterSlots.Count, 4, 6);

		int hp = hero.hpTarget;
		SeedFor(() => Random.Range(1, 21) is int roll && roll >= 16 && roll <= 18);
		Go(3);
		Assert.Equal(3, maze.rooms[3].roomType);
		Assert.Equal(hp + 20, hero.hpTarget);

		SeedFor(() => Random.Range(1, 21) >= 19 && Random.Range(0f, 1f) is float find && find >= 0.5f && find < 0.999f);
		Go(4);
		Assert.Equal(4, maze.rooms[4].roomType);
		DungeonTreasureScreen treasure = Screen<DungeonTreasureScreen>("Panel-DungeonTreasure");
		Assert.True(treasure.gameObject.active);
		Assert.InRange(treasure.gold, 5, 9);
		Assert.Equal(treasure.gold, GameManager.Instance.gold);

		SeedFor(() => Random.Range(1, 21) >= 19 && Random.Range(0f, 1f) >= 0.999f);
		Go(5);
		Assert.Equal(5, maze.rooms[5].roomType);
		EnchanterScreen shop = Screen<EnchanterScreen>("Panel-Enchanter");
		Assert.True(shop.gameObject.active);
		Assert.Equal(new[] { relic }, shop.specialItems);
		Assert.Contains("customEvent(UniqueSellerFound,st1=Dungeon)", KontagentBinding.calls);

		shop.gameObject.SetActiveRecursively(false);
		Go(5);
		Assert.True(shop.gameObject.active);
		Assert.Equal(new[] { relic }, shop.specialItems);
	}

	[Fact]
	public void BeatingTheBossReportsTheAchievementsAndOffersTheWayOut()
	{
		Monster("Lich");
		NewMaze("Crypt", new[] { Room(true, "", 1), Room(false, "Lich", 0) });
		Enter("Crypt");

		maze.GoToRoom(1);
		Until(() => GameObject.Find("Panel-Question(Clone)") != null);
		Assert.Equal(6, maze.rooms[1].roomType);
		Assert.Contains("customEvent(Success,st1=Dungeon)", KontagentBinding.calls);
		Assert.Equal(new[] { "knightspp.achievement.dungeon1", "knightspp.achievement.dungeon10", "knightspp.achievement.dungeon50" }, AchievementService.reported);

		GameObject.Find("Panel-Question(Clone)").GetComponent<QuestionWindow>().Yes();
		Assert.Equal("Town", GameLibrary.Instance.GetCurrentPlace().name);
	}

	[Fact]
	public void DefeatsSendThePartyOutOfTheMaze()
	{
		FollowQuestLine();
		Monster("Lich", false);
		Monster("Goblin");
		hero.isDead = true;
		NewMaze("Crypt", new[] { Room(true, "", 1), Room(false, "Lich", 0) });
		MazeEvent battle = Event(MazeEventType.Battle);
		battle.monsters.Add(GameLibrary.Instance.GetMonster("Goblin"));
		NewMaze("Vault", new[] { Room(true, "", 1), Room(false, "", 0) }, battle);

		Enter("Crypt");
		maze.GoToRoom(1);
		Until(() => AlertWindow.alertCount == 1);
		Assert.Equal("Your party fell to Lich.", GameObject.Find("Panel-Alert(Clone)").GetComponent<AlertWindow>().text.text);
		Assert.Contains("customEvent(Failed,st1=Dungeon)", KontagentBinding.calls);
		Assert.Equal("Town", GameLibrary.Instance.GetCurrentPlace().name);
		GameObject.Find("Panel-Alert(Clone)").GetComponent<AlertWindow>().Close();

		// A lost event battle leaves its room to be fought again.
		Enter("Vault");
		Maze vault = maze;
		vault.GoToRoom(1);
		Until(() => AlertWindow.alertCount == 1);
		GameObject.Find("Panel-Alert(Clone)").GetComponent<AlertWindow>().Close();
		Until(() => GameLibrary.Instance.GetCurrentPlace().name == "Town");
		Assert.Equal(0, vault.rooms[1].roomType);
	}

	[Fact]
	public void EventRewardsArePaidOnceTheVictoryScreenCloses()
	{
		FollowQuestLine();
		Item relic = Relic();
		NewMaze("Crypt", new[] { Room(true), Room(), Room(), Room(), Room() },
			Reward(MazeEventType.MazeEvent, MazeRewardType.XP, "50", "40"),
			Reward(MazeEventType.MazeEvent, MazeRewardType.Gold, "30", "30"),
			Reward(MazeEventType.MazeEvent, MazeRewardType.Item, "Relic", "2"),
			Reward(MazeEventType.MazeEvent, MazeRewardType.Heal));
		Enter("Crypt");
		VictoryScreen victory = Screen<VictoryScreen>("Panel-Victory");

		maze.GoToRoom(1);
		Until(() => victory.gameObject.active);
		Assert.Equal("50", victory.experience);
		Assert.Equal(0, hero.experienceTarget);
		victory.gameObject.SetActiveRecursively(false);
		Until(() => maze.rooms[1].roomType == 9);
		Assert.Equal(40, hero.experienceTarget);

		maze.GoToRoom(2);
		Until(() => victory.gameObject.active);
		victory.gameObject.SetActiveRecursively(false);
		Until(() => maze.rooms[2].roomType == 9);
		Assert.Equal(30, GameManager.Instance.gold);

		maze.GoToRoom(3);
		Until(() => victory.gameObject.active);
		Assert.Equal(2, victory.items.Count);
		victory.gameObject.SetActiveRecursively(false);
		Until(() => maze.rooms[3].roomType == 9);
		Assert.Equal(2, GameManager.Instance.itemStash[relic]);

		Go(4);
		Assert.Equal(70, hero.hpTarget);
	}

	[Fact]
	public void EventChatsComeFromTheMazeSheet()
	{
		FollowQuestLine();
		WriteSheet("Crypt_Event_3_Initial_1\tHalt!\tnpc-guard\t1\t", "Crypt_Event_3_Initial_2\tWho goes there?\t\t0\t",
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
		Assert.Equal(0, maze.rooms[1].roomType);

		Until(() => maze.rooms[1].roomType == 9);
		Assert.Equal(LanguageCode.EN, Language.CurrentLanguage());
	}

	[Fact]
	public void TheEndRoomFightsItsBossThenPaysAfterTheEndChat()
	{
		FollowQuestLine();
		Monster("Lich");
		MazeEvent end = Reward(MazeEventType.EndRoom, MazeRewardType.Heal);
		end.id = 7;
		end.monsters.Add(Monster("Ghoul"));
		WriteSheet("Crypt_Event_7_End_1\tWell fought.\t\t0\t");
		NewMaze("Crypt", new[] { Room(true, "", 1), Room(false, "Lich", 0) }, end);
		Enter("Crypt");

		maze.GoToRoom(1);
		Until(() => GameObject.Find("Panel-ChatBaloon(Clone)") != null);
		Assert.Equal(2, GameManager.Instance.monsterSlots.Count);
		Assert.Equal(10, maze.rooms[1].roomType);
		Assert.Equal(50, hero.hpTarget);

		Until(() => maze.rooms[1].roomType == 9);
		Assert.Equal(70, hero.hpTarget);
	}

	[Fact]
	public void BattleEventsWaitForTheAlertAndTrapEventsHurtTheParty()
	{
		FollowQuestLine();
		Monster("Goblin");
		MazeEvent battle = Event(MazeEventType.Battle, "Goblin", "3");
		NewMaze("Crypt", new[] { Room(true, "", 1), Room(false, "", 0, 2), Room(false, "", 1) }, battle, Event(MazeEventType.Trap));
		Enter("Crypt");

		maze.GoToRoom(1);
		Until(() => AlertWindow.alertCount == 1);
		Engine.Run(50);
		Assert.Empty(GameManager.Instance.monsterSlots);
		GameObject.Find("Panel-Alert(Clone)").GetComponent<AlertWindow>().Close();
		Until(() => maze.rooms[1].roomType == 9 && MasterManager.Instance._isAvailable);
		Assert.Equal(3, GameManager.Instance.monsterSlots.Count);

		maze.GoToRoom(2);
		Until(() => hero.hpTarget < 50);
		Assert.Equal(1, maze.rooms[2].roomType);
	}

	[Fact]
	public void TeleportsMoveBetweenLevelsAndALevelComesBackAsItWasLeft()
	{
		Maze lower = Level("Tower1", new[] { Room(true, "", 1), Room(false, "", 0) }, Event(MazeEventType.Teleport, "0", "1"));
		Maze upper = Level("Tower2", new[] { Room(false, "", 1), Room(true, "", 0) });
		upper.eventRooms.Add(0);
		upper.mazeEvents.Add(Event(MazeEventType.Teleport, "0", "0"));
		NewMaze("Tower", new DungeonRoom[0]).levels = new List<Maze> { lower, upper };
		Enter("Tower");

		Go(1);
		Engine.Run(60);
		// The party arrives on the upper level's teleport room, which does not send it back.
		Assert.Equal(1, maze.currentLevel);
		Assert.Equal(0, maze.roomIndex);
		Assert.Equal(8, maze.rooms[0].roomType);
		DungeonRoom arrival = maze.rooms[0];

		Go(1);
		Go(0);
		Engine.Run(60);
		Assert.Equal(0, maze.currentLevel);

		Go(1);
		Engine.Run(60);
		Assert.Equal(1, maze.currentLevel);
		Assert.Same(arrival, maze.rooms[0]);
	}
}
