// Runs the game's level "Main" as the Unity player would: loads it, runs the frames, and taps
// where the game waits for the player (alerts, the battle menu, targets, the cutscene), printing
// what the game does.
using System;
using System.Collections.Generic;
using UnityEngine;

static class Program
{
	static Quest quest;
	/// <summary>
	/// Cast from -1, which no QuestState member has, so the first Watch always prints the quest's
	/// state.
	/// </summary>
	static QuestState questState = (QuestState)(-1);
	static string place = "";
	/// <summary>
	/// Chat balloon objects already printed, so each balloon's text is printed once.
	/// </summary>
	static readonly HashSet<GameObject> seen = new HashSet<GameObject>();
	/// <summary>
	/// Each fighter's hpTarget as last seen, so a drop between frames can be printed as damage.
	/// </summary>
	static readonly Dictionary<Character, int> hp = new Dictionary<Character, int>();
	/// <summary>
	/// Set once per opening of the battle menu and cleared when it closes, so each turn gets one
	/// Attack tap and one target tap.
	/// </summary>
	static bool attackTapped;
	static bool targetTapped;
	static bool cutscene;

	static void Main()
	{
		// Registered first, so LoadLevel can build the level by name; a step then runs before
		// GameManager.Instance is read.
		Engine.RegisterLevel("Main", Scene.Build);
		Application.LoadLevel("Main");
		Engine.Step();

		quest = GameObject.Find("Campaign01_Quest01_Battle").GetComponent<Quest>();
		Say("The player starts a new game.");
		GameManager.Instance.StartCampaign(GameObject.Find("Campaign01").GetComponent<Campaign>());
		// Runs until the quest's opening chat is over, while Watch prints the chat lines and
		// closes alerts.
		Play(delegate { return quest.initialChatOver; });

		Say("The player opens the map and travels to the forest.");
		ScreenHelper.Instance.GetScreen("Panel-Map").SetActiveRecursively(true);
		GameManager.Instance.place = "Forest";
		// Runs through the trip and the battle until the quest is completed and MasterManager is
		// available.
		Play(delegate { return quest.completed && MasterManager.Instance.isAvailable; });

		Say("The player opens the quest.");
		quest.UpdateQuestState();
		Play(delegate { return ScreenHelper.Instance.GetScreen("Panel-Quest").active; });

		Say("Quest \"" + quest.questName + "\" is " + quest.questState + "; the party is in " + GameLibrary.Instance.GetCurrentPlace().placeName + ".");
	}

	// Runs frames until done, watching and tapping before each one.
	static void Play(Func<bool> done)
	{
		// RunUntil returns false when its limit of 20000 is reached before done returns true;
		// Watch runs before each check.
		if (!Engine.RunUntil(delegate { Watch(); return done(); }, 20000))
		{
			throw new Exception("The game got stuck.");
		}
	}

	static void Watch()
	{
		if (quest.questState != questState)
		{
			questState = quest.questState;
			Say("Quest \"" + quest.questName + "\": " + questState);
		}

		GameObject placeGO = GameManager.Instance.placeGO;
		// placeGO may still be null; a change of its name counts as arriving somewhere new.
		if (placeGO != null && placeGO.name != place)
		{
			place = placeGO.name;
			Say("The party arrives in " + GameLibrary.Instance.GetCurrentPlace().placeName + ".");
		}

		foreach (AlertWindow alert in ScreenHelper.Instance.GetComponentsInChildren<AlertWindow>())
		{
			Say("Alert \"" + alert.title.text + "\": " + alert.text.text + " The player taps OK.");
			// Closing each alert at once acts as the player's tap on OK.
			alert.Close();
		}
		foreach (UILabel label in ScreenHelper.Instance.GetComponentsInChildren<UILabel>())
		{
			// seen.Add returns false for a balloon already printed; the prefix matches all three
			// balloon kinds the scene defines.
			if (label.name.StartsWith("Panel-ChatBaloon") && seen.Add(label.gameObject))
			{
				Say("Chat: " + label.text);
			}
		}

		WatchBattle();

		GameObject cinematics = ScreenHelper.Instance.GetScreen("Panel-Cinematics");
		// The first active frame only announces the cutscene; a later frame closes it, once an
		// object named effect-bosslaugh exists.
		if (cinematics.active && !cutscene)
		{
			Say("A cutscene plays.");
			cutscene = true;
		}
		else if (cinematics.active && GameObject.Find("effect-bosslaugh") != null)
		{
			Say("A laugh sounds; the player taps the cutscene away.");
			cinematics.SetActiveRecursively(false);
		}
	}

	static void WatchBattle()
	{
		List<Character> fighters = new List<Character>(GameManager.Instance.players.Values);
		fighters.AddRange(GameManager.Instance.monsterSlots.Values);
		foreach (Character c in fighters)
		{
			int last;
			// A fighter's first sighting only records its hp, and only a drop is printed, so
			// healing goes unreported. Example: last 60, now 48 prints "takes 12 damage (hp 48)";
			// monsters get position + 1, so the one at position 0 is Goblin 1.
			if (hp.TryGetValue(c, out last) && c.hpTarget < last)
			{
				Say(c.charName + (c.isPlayer ? "" : " " + (c.position + 1)) + " takes " + (last - c.hpTarget) + " damage" + (c.isDead ? " and is defeated." : " (hp " + c.hpTarget + ")."));
			}
			hp[c] = c.hpTarget;
		}

		GameObject menu = ScreenHelper.Instance.GetScreen("Panel-PlayerBattle");
		GameObject choose = ScreenHelper.Instance.GetScreen("Panel-PlayerChooseTarget");
		// A closed menu ends the turn and clears both taps for the next one.
		if (!menu.active)
		{
			attackTapped = targetTapped = false;
			return;
		}
		if (!attackTapped)
		{
			// playerIndex picks whose turn it is from GameManager.players.
			PlayerCharacter player = (PlayerCharacter)GameManager.Instance.players[menu.GetComponent<PlayerBattleScreen>().playerIndex];
			Say(player.charName + "'s turn: the player taps Attack.");
			player.StartAttack();
			attackTapped = true;
		}
		if (choose.active && !targetTapped)
		{
			PlayerChooseTarget screen = choose.GetComponent<PlayerChooseTarget>();
			// The index GetNextMonster returns is sent as the same message a tapped monster sends;
			// "Goblin" is written in because the scene's only monster is the goblin.
			int target = Helper.GetNextMonster(-1, true);
			Say(screen.label.text + " (" + screen.labelDmg.text + "): the player taps Goblin " + (target + 1) + ".");
			Messenger.Send("chooseMonster", new MessageChooseMonster { index = target });
			targetTapped = true;
		}
	}

	static void Say(string text)
	{
		// Game time with two decimals, as in "[3.50s] Chat: ...".
		Console.WriteLine("[" + Time.time.ToString("0.00") + "s] " + text);
	}
}
