using System;
using System.IO;
using Prime31;
using UnityEngine;
using Xunit;

// Each test runs the level "Main" of examples/Game/Scene.cs (linked into this project) in a fresh
// engine world, with its own PlayerPrefs file and nothing bought in the store.
public abstract class GameTestBase : IDisposable
{
	string copy;

	protected GameTestBase()
	{
		Engine.Reset();
		Store.Reset();
		Upsight.calls.Clear();
		KontagentBinding.calls.Clear();
		AlertWindow.alertCount = 0;
		Engine.PlayerPrefsPath = Path.Combine(Path.GetTempPath(), "game-tests-prefs-" + Guid.NewGuid().ToString("N") + ".txt");
		Engine.RegisterLevel("Main", Scene.Build);
		Load();
	}

	public void Dispose()
	{
		Engine.Reset();
		File.Delete(Engine.PlayerPrefsPath);
		Engine.ResourcesPath = Path.Combine(AppContext.BaseDirectory, "Resources");
		if (copy != null)
			Directory.Delete(copy, true);
	}

	protected static void Load()
	{
		Application.LoadLevel("Main");
		Engine.Step();
	}

	protected static GameManager Game { get { return GameManager.Instance; } }
	protected static Campaign Campaign { get { return GameObject.Find("Campaign01").GetComponent<Campaign>(); } }
	protected static Quest SceneQuest { get { return Campaign.Quests[0]; } }
	protected static PlayerCharacter Warrior { get { return (PlayerCharacter)Game.players[0]; } }
	protected static PlayerCharacter Mage { get { return (PlayerCharacter)Game.players[1]; } }
	protected static Place Village { get { return GameLibrary.Instance.GetPlace("Village"); } }
	protected static Place Forest { get { return GameLibrary.Instance.GetPlace("Forest"); } }
	protected static Character Goblin { get { return GameLibrary.Instance.GetMonster("Goblin"); } }

	protected static GameObject Panel(string name)
	{
		return ScreenHelper.Instance.GetScreen(name);
	}

	protected static void Run(float seconds)
	{
		Engine.Run(Mathf.RoundToInt(seconds / 0.02f));
	}

	/// <summary>Runs frames until done, failing the test if it never happens.</summary>
	protected static void Until(Func<bool> done, int maxFrames = 5000)
	{
		Assert.True(Engine.RunUntil(done, maxFrames), "the game got stuck");
	}

	/// <summary>Runs frames like a player who closes every alert and, in the battle menu, taps
	/// Attack and then the first living monster.</summary>
	protected static void Play(Func<bool> done)
	{
		bool tapped = false;
		Until(delegate
		{
			foreach (AlertWindow alert in ScreenHelper.Instance.GetComponentsInChildren<AlertWindow>())
				alert.Close();
			GameObject menu = Panel("Panel-PlayerBattle");
			if (!menu.active)
				tapped = false;
			else if (!tapped)
			{
				((PlayerCharacter)Game.players[menu.GetComponent<PlayerBattleScreen>().playerIndex]).StartAttack();
				tapped = true;
			}
			if (Panel("Panel-PlayerChooseTarget").active)
				Messenger.Send("chooseMonster", new MessageChooseMonster { index = Helper.GetNextMonster(-1, true) });
			return done();
		}, 20000);
	}

	/// <summary>A quest of the campaign, not yet started.</summary>
	protected static Quest NewQuest(string name, QuestType type, string where, string delivery)
	{
		Quest quest = new GameObject(name).AddComponent<Quest>();
		quest.transform.parent = Campaign.transform;
		quest.questType = type;
		quest.originPlaceName = "Village";
		quest.wherePlaceName = where;
		quest.deliveryPlaceName = delivery;
		Campaign.Quests.Add(quest);
		return quest;
	}

	/// <summary>The party in the quest's village takes it on.</summary>
	protected static void Accept(Quest quest)
	{
		Game.currentCampaign = Campaign;
		Game.place = quest.originPlaceName;
		Game.currentQuest = quest;
		quest.Startup();
	}

	/// <summary>Starts a battle against count goblins and runs it to the first player's turn.</summary>
	protected static void Battle(int count)
	{
		Game.place = "Forest";
		for (int i = 0; i < count; i++)
			BattleManager.Instance.AddMonster(Goblin);
		BattleManager.Instance.StartCoroutine(BattleManager.Instance.BattleMode());
		Until(delegate { return Panel("Panel-PlayerBattle").active; });
	}

	protected static Character Monster(int position)
	{
		return Game.monsters[position];
	}

	/// <summary>The console output of action (Debug.Log and Debug.LogError write there).</summary>
	protected static string Logged(Action action)
	{
		TextWriter old = Console.Out;
		StringWriter log = new StringWriter();
		Console.SetOut(log);
		try
		{
			action();
		}
		finally
		{
			Console.SetOut(old);
		}
		return log.ToString();
	}

	/// <summary>Adds a sheet to a copy of the scene's Resources for this test.</summary>
	protected void Sheet(string name, string text)
	{
		copy = Path.Combine(Path.GetTempPath(), "game-tests-res-" + Guid.NewGuid().ToString("N"));
		foreach (string file in Directory.GetFiles(Engine.ResourcesPath, "*", SearchOption.AllDirectories))
		{
			string target = Path.Combine(copy, Path.GetRelativePath(Engine.ResourcesPath, file));
			Directory.CreateDirectory(Path.GetDirectoryName(target));
			File.Copy(file, target);
		}
		File.WriteAllText(Path.Combine(copy, name + ".tsv"), text);
		Engine.ResourcesPath = copy;
	}

	protected static AudioSource Sound(string clip)
	{
		GameObject go = GameObject.Find(clip);
		return go == null ? null : go.GetComponent<AudioSource>();
	}
}
