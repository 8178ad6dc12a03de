// The level "Main" built in code, as it would be laid out in the Unity editor: the managers, the
// UI root with the panels, the prefabs the game copies, two places, a campaign with one quest, a
// party of two and a monster. The tests link this file too.
using System;
using System.IO;
using UnityEngine;

public static class Scene
{
	/// <summary>
	/// Keeps UseSheets from copying and writing the files again when Build runs more than once in a
	/// process.
	/// </summary>
	static bool sheetsWritten;

	/// <summary>
	/// Builds the level; register it with Engine.RegisterLevel("Main", Scene.Build). It also
	/// points Engine.ResourcesPath at a copy of the game's Resources that holds the scene's sheets.
	/// </summary>
	public static void Build()
	{
		// Runs before any component is added, so ResourcesPath already points at the copy.
		UseSheets();

		// Every manager sits on one object; MediaLibrary is kept to hand it the prefabs below.
		GameObject managers = new GameObject("Managers");
		GameManager game = managers.AddComponent<GameManager>();
		GameLibrary library = managers.AddComponent<GameLibrary>();
		managers.AddComponent<MasterManager>();
		managers.AddComponent<ChatManager>();
		managers.AddComponent<BattleManager>();
		managers.AddComponent<SaveManager>();
		managers.AddComponent<MetricsManager>();
		MediaLibrary media = managers.AddComponent<MediaLibrary>();

		// The panels, all closed at the start.
		GameObject ui = new GameObject("UI Root");
		// GetScreen finds panels by child name, so each name below must match what callers pass,
		// such as Panel-PlayerBattle or Panel-Quest; a name not found makes Find return null and
		// GetScreen throw.
		ui.AddComponent<ScreenHelper>();
		Panel(ui, "Panel-PlayerBattle").AddComponent<PlayerBattleScreen>();
		GameObject choose = Panel(ui, "Panel-PlayerChooseTarget");
		PlayerChooseTarget chooseTarget = choose.AddComponent<PlayerChooseTarget>();
		// Program reads both labels' text when it taps a target.
		chooseTarget.label = Child(choose, "Label").AddComponent<UILabel>();
		chooseTarget.labelDmg = Child(choose, "LabelDamage").AddComponent<UILabel>();
		Panel(ui, "Panel-PlayerUseItem").AddComponent<PlayerUseItemScreen>();
		Panel(ui, "Panel-PlayerUseSkill").AddComponent<PlayerUseSkillScreen>();
		Child(Panel(ui, "Panel-RollDice"), "Window").AddComponent<UILabel>();
		Panel(ui, "Panel-Cinematics").AddComponent<CinematicsScreen>();
		// No component: Program only checks whether this panel is active.
		Panel(ui, "Panel-Quest");
		Panel(ui, "Panel-Map").AddComponent<MapScreen>();
		Panel(ui, "Panel-Maze").AddComponent<MazeScreen>();
		Panel(ui, "Panel-Victory").AddComponent<VictoryScreen>();
		Panel(ui, "Panel-DungeonFoundKey");
		Panel(ui, "Panel-DungeonRandom").AddComponent<DungeonRandomScreen>();
		Panel(ui, "Panel-DungeonTreasure").AddComponent<DungeonTreasureScreen>();
		Panel(ui, "Panel-Enchanter").AddComponent<EnchanterScreen>();

		// Prefabs: kept under an inactive object, so they get no messages; their copies are active.
		GameObject prefabs = new GameObject("Prefabs");
		// Every object under this parent is inactive in the hierarchy, while the copies the game
		// makes of them are active.
		prefabs.SetActive(false);
		GameObject alert = Child(prefabs, "Alert");
		AlertWindow alertWindow = alert.AddComponent<AlertWindow>();
		alertWindow.title = Child(alert, "Title").AddComponent<UILabel>();
		alertWindow.text = Child(alert, "Text").AddComponent<UILabel>();
		media.panelAlert = alert;
		GameObject question = Child(prefabs, "Question");
		QuestionWindow questionWindow = question.AddComponent<QuestionWindow>();
		questionWindow.title = Child(question, "Title").AddComponent<UILabel>();
		questionWindow.text = Child(question, "Text").AddComponent<UILabel>();
		media.panelQuestion = question;
		// All three names start with Panel-ChatBaloon, the prefix Program matches to print chat
		// lines.
		media.panelChatBaloon = Baloon(prefabs, "Panel-ChatBaloon");
		media.panelChatBaloonNPCLeft = Baloon(prefabs, "Panel-ChatBaloonNPCLeft");
		media.panelChatBaloonNPCRight = Baloon(prefabs, "Panel-ChatBaloonNPCRight");
		media.questUpdateAlert = Child(prefabs, "QuestUpdateAlert");
		Child(media.questUpdateAlert, "Icon").AddComponent<UISprite>();
		GameObject cinematics = Child(prefabs, "Cinematics_End_WhereTheJourneyBegins");
		cinematics.AddComponent<Cinematics_End_WhereTheJourneyBegins>();

		// Places are keyed by object name, which is also the KEY column of Places.tsv;
		// nearbyPlaces links the two places both ways.
		Place village = Child(prefabs, "Village").AddComponent<Place>();
		village.placeMusic = PlaceMusic.Village;
		village.nearbyPlaces.Add("Forest");
		Place forest = Child(prefabs, "Forest").AddComponent<Place>();
		forest.placeMusic = PlaceMusic.OpenPlaces;
		forest.nearbyPlaces.Add("Village");
		// Matches the goblin's object name, its key in dicMonster.
		forest.monsters.Add("Goblin");
		library.dicPlace[village.name] = village;
		library.dicPlace[forest.name] = forest;

		GameObject goblin = Child(prefabs, "Goblin");
		MonsterCharacter monster = goblin.AddComponent<MonsterCharacter>();
		monster.charName = "Goblin";
		monster.spriteName = "goblin";
		monster.level = 1;
		monster.maxHP = 25;
		monster.attack = 6;
		GameObject sprite = Child(goblin, "sprite");
		sprite.AddComponent<UISprite>();
		sprite.AddComponent<UISpriteAnimation>();
		library.dicMonster[goblin.name] = monster;

		// The campaign and its quest: goblins to drive out of the forest, then back to the village.
		Campaign campaign = new GameObject("Campaign01").AddComponent<Campaign>();
		// Program finds the quest by this name, and it heads the keys in Campaign01.tsv, as in
		// Campaign01_Quest01_Battle_Title.
		Quest quest = Child(campaign.gameObject, "Campaign01_Quest01_Battle").AddComponent<Quest>();
		quest.questType = QuestType.Battle;
		quest.isCampaignQuest = true;
		// Starts and is delivered in the village; the battle takes place in the forest.
		quest.originPlaceName = "Village";
		quest.wherePlaceName = "Forest";
		quest.deliveryPlaceName = "Village";
		// The same prefab twice, so the battle has two goblins.
		quest.battle.Add(monster);
		quest.battle.Add(monster);
		quest.cinematicsPrefab = cinematics;
		campaign.Quests.Add(quest);

		GameObject party = new GameObject("Party");
		// Warrior at position 0 with attack 12, Mage at position 1 with attack 8.
		Player(game, party, "Warrior", 0, 12);
		Player(game, party, "Mage", 1, 8);
	}

	static GameObject Child(GameObject parent, string name)
	{
		GameObject child = new GameObject(name);
		// Parenting builds the hierarchy that name lookups and active states follow.
		child.transform.parent = parent.transform;
		return child;
	}

	static GameObject Panel(GameObject ui, string name)
	{
		GameObject panel = Child(ui, name);
		// Closed at the start; the game activates each panel when it needs it.
		panel.SetActive(false);
		return panel;
	}

	static GameObject Baloon(GameObject prefabs, string name)
	{
		GameObject baloon = Child(prefabs, name);
		baloon.AddComponent<UILabel>();
		return baloon;
	}

	static void Player(GameManager game, GameObject party, string name, int position, int attack)
	{
		PlayerCharacter player = Child(party, name).AddComponent<PlayerCharacter>();
		player.charName = name;
		player.position = position;
		player.level = 1;
		// hp, hpTarget and maxHP start equal at 60, so Program prints no damage before the first
		// hit.
		player.maxHP = player.hp = player.hpTarget = 60;
		player.maxMP = player.mpTarget = 20;
		player.attack = attack;
		player.aggro = 10;
		// Keyed by position, which PlayerBattleScreen.playerIndex indexes; a second player at the
		// same position would replace the first.
		game.players[position] = player;
	}

	// The scene's own sheets go into a copy of the game's Resources, written once per process.
	static void UseSheets()
	{
		// A fixed folder under the temp path, used by every Build in the process.
		string resources = Path.Combine(Path.GetTempPath(), "GameScene", "Resources");
		if (!sheetsWritten)
		{
			// Copies every file shipped next to the program, keeping its relative path and
			// overwriting an older copy.
			string shipped = Path.Combine(AppContext.BaseDirectory, "Resources");
			foreach (string file in Directory.GetFiles(shipped, "*", SearchOption.AllDirectories))
			{
				string copy = Path.Combine(resources, Path.GetRelativePath(shipped, file));
				Directory.CreateDirectory(Path.GetDirectoryName(copy));
				File.Copy(file, copy, true);
			}
			// Written after the copy, so it replaces a shipped sheet of the same name; the Forest
			// key shows as Whispering Forest.
			File.WriteAllText(Path.Combine(resources, "Places.tsv"),
				"KEY\tEN\n" +
				"Village\tOakvale\n" +
				"Forest\tWhispering Forest\n");
			// Rows hold the quest's title and its opening and ending chat lines, keyed by quest
			// name plus a suffix; the title row fills only KEY and EN.
			File.WriteAllText(Path.Combine(resources, "Campaign01.tsv"),
				"KEY\tEN\tAA\tAB\tAS\n" +
				"Campaign01_Quest01_Battle_Title\tGoblins in the Forest\n" +
				"Campaign01_Quest01_Battle_Initial_1\tGoblins raid our fields from the forest. Drive them out!\tElder\t0\t\n" +
				"Campaign01_Quest01_Battle_Initial_2\tLeave it to us.\tWarrior\t1\t\n" +
				"Campaign01_Quest01_Battle_End_1\tThe goblins are gone. Back to the village!\tWarrior\t1\t\n" +
				"Campaign01_Quest01_Battle_End_2\tThank you, heroes!\tElder\t0\tVillage\n");
			sheetsWritten = true;
		}
		// Set on every Build, also when the files were written by an earlier one.
		Engine.ResourcesPath = resources;
	}
}
