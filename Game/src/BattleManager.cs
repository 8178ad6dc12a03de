using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Sets up and runs battles between the party (GameManager.players) and the monsters added here.
/// </summary>
public class BattleManager : MonoBehaviour
{
	public static BattleManager Instance
	{
		get
		{
			return instance;
		}
	}

	private static BattleManager instance;

	void Awake()
	{
		instance = this;
	}

	/// <summary>
	/// Empties the monster tables for a new battle. The monsters of the last battle are already
	/// gone: BattleMode removes them when it ends.
	/// </summary>
	public void ClearMonsters()
	{
		GameManager.Instance.monsters.Clear();
		GameManager.Instance.monsterSlots.Clear();
	}

	/// <summary>
	/// Adds a copy of the monster at the next free position.
	/// </summary>
	public void AddMonster(Character monster)
	{
		AddMonster(monster, GameManager.Instance.monsterSlots.Count);
	}

	/// <summary>
	/// Adds a copy of the monster at position index, so one monster can be added many times and
	/// the original stays untouched.
	/// </summary>
	public void AddMonster(Character monster, int index)
	{
		Character copy = (Character)Instantiate(monster);
		copy.position = index;
		copy.gameObject.SetActive(true);

		GameManager.Instance.monsters[index] = copy;
		GameManager.Instance.monsterSlots[index] = copy;
	}

	/// <summary>
	/// Fights the added monsters: every living player and then every living monster acts in turn,
	/// until all players or all monsters are dead or the party ran away. The monsters left are
	/// removed at the end.
	/// </summary>
	public IEnumerator BattleMode()
	{
		MasterManager.Instance.runFromBattle = false;
		MasterManager.Instance.battleMode = true;
		MediaLibrary.Instance.PlayMusic("music_battle");

		// The new monsters start on the next frame.
		yield return 0;

		while (!BattleOver())
		{
			List<Character> fighters = new List<Character>(GameManager.Instance.players.Values);
			fighters.AddRange(GameManager.Instance.monsters.Values);

			foreach (Character fighter in fighters)
			{
				if (fighter.isDead)
				{
					continue;
				}

				fighter.myTurn = true;
				yield return StartCoroutine(fighter.Action());
				fighter.myTurn = false;

				RemoveDeadMonsters();
				if (BattleOver())
				{
					break;
				}
			}
		}

		foreach (Character monster in GameManager.Instance.monsters.Values)
		{
			Destroy(monster.gameObject);
		}

		MasterManager.Instance.battleMode = false;
		MediaLibrary.Instance.PlayMusicFromPlace(true);
	}

	bool BattleOver()
	{
		return GameManager.Instance.PlayersAlive() == 0 || GameManager.Instance.TargetsAvailableInBattle() == 0 || MasterManager.Instance.runFromBattle;
	}

	// Dead monsters leave the battle; each one of the current Slay quest's kind counts for it.
	void RemoveDeadMonsters()
	{
		Quest quest = GameManager.Instance.currentQuest;

		foreach (Character monster in new List<Character>(GameManager.Instance.monsters.Values))
		{
			if (!monster.isDead)
			{
				continue;
			}

			if (quest != null && quest.questState == QuestState.Started && quest.monster != null && monster.name == quest.monster.name + "(Clone)")
			{
				quest.CurrentHowMany++;
			}

			GameManager.Instance.monsters.Remove(monster.position);
			Destroy(monster.gameObject);
		}
	}

	/// <summary>
	/// A battle against monsters of the place (the current one when placeName is empty): one elite,
	/// or two or three of another kind.
	/// </summary>
	public IEnumerator RandomEncounter(string placeName)
	{
		Place place = placeName.Length > 0 ? GameLibrary.Instance.GetPlace(placeName) : GameLibrary.Instance.GetCurrentPlace();
		List<Character> placeMonsters = place.GetMonsters();

		ClearMonsters();
		if (placeMonsters.Count > 0)
		{
			Character monster = placeMonsters[Random.Range(0, placeMonsters.Count)];
			int amount = monster.isElite ? 1 : Random.Range(2, 4);

			for (int i = 0; i < amount; i++)
			{
				AddMonster(monster);
			}
		}

		yield return StartCoroutine(BattleMode());
	}
}
