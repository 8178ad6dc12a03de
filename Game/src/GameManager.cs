using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The running game: campaign and quest, party, battle tables, stash, gold and where the party is.
/// </summary>
public class GameManager : MonoBehaviour
{
	public static GameManager Instance
	{
		get
		{
			return instance;
		}
	}

	private static GameManager instance;

	public Campaign currentCampaign;
	public Quest currentQuest;
	public List<string> questsCompleted = new List<string>();
	// The save slot; save keys start with it.
	public int currentSavedGame;
	public int gamePlus;
	public int gold;
	// Days the campaign has lasted.
	public int campaignDuration;

	// Bonuses, added to 1 as factors: 0.2 gives 20% more (a negative lessTravelCost lowers prices).
	public float lessTravelCost;
	public float experienceOnQuests;
	public float extraGold;
	// Widens the item bands of treasure rooms.
	public float increaseItemFind;

	// The party and the monsters still in the battle, keyed by Character.position.
	public Dictionary<int, Character> players = new Dictionary<int, Character>();
	public Dictionary<int, Character> monsters = new Dictionary<int, Character>();
	// Every monster added to the current battle by position, the dead ones too.
	public Dictionary<int, Character> monsterSlots = new Dictionary<int, Character>();
	public Dictionary<Item, int> itemStash = new Dictionary<Item, int>();

	// The copy of the current place the party is in (see place).
	[HideInInspector] public GameObject placeGO;

	void Awake()
	{
		instance = this;
	}

	/// <summary>
	/// Moves the party to the place of that name: a fresh copy of it becomes placeGO, so a maze
	/// starts anew on every visit; its music plays and the current quest hears of the arrival.
	/// Going where the party is does nothing, and a place of a DLC not owned cannot be entered.
	/// </summary>
	public string place
	{
		set
		{
			Place newPlace = GameLibrary.Instance.GetPlace(value);
			if ((placeGO != null && placeGO.name == value) || !DLCManager.IsOwned(newPlace.dlcRequiredToAccess))
			{
				return;
			}

			if (placeGO != null)
			{
				Destroy(placeGO);
			}
			placeGO = (GameObject)Instantiate(newPlace.gameObject);
			placeGO.name = newPlace.name;
			placeGO.SetActive(true);

			MediaLibrary.Instance.PlayMusicFromPlace();

			if (currentQuest != null)
			{
				currentQuest.ArrivingAt(value);
			}
		}
	}

	/// <summary>
	/// Makes the campaign current and starts its first quest.
	/// </summary>
	public void StartCampaign(Campaign campaign)
	{
		currentCampaign = campaign;
		currentQuest = campaign.Quests[0];
		currentQuest.Startup();
	}

	public bool IsQuestCompleted(string questName)
	{
		return questsCompleted.Contains(questName);
	}

	public void IncreaseCampaignDuration(int days)
	{
		campaignDuration += days;
	}

	/// <summary>
	/// The party's average level, rounded.
	/// </summary>
	public int levelAvg
	{
		get
		{
			if (players.Count == 0)
			{
				return 0;
			}

			int sum = 0;
			foreach (Character player in players.Values)
			{
				sum += player.Level;
			}
			return Mathf.RoundToInt((float)sum / players.Count);
		}
	}

	public int PlayersAlive()
	{
		return CountAlive(players);
	}

	/// <summary>
	/// The living monsters of the battle.
	/// </summary>
	public int TargetsAvailableInBattle()
	{
		return CountAlive(monsters);
	}

	int CountAlive(Dictionary<int, Character> characters)
	{
		int alive = 0;
		foreach (Character c in characters.Values)
		{
			if (!c.isDead)
			{
				alive++;
			}
		}
		return alive;
	}

	/// <summary>
	/// True when every living player is under cover.
	/// </summary>
	public bool EveryoneUnderCover()
	{
		foreach (Character player in players.Values)
		{
			if (!player.isDead && !player.underCover)
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Shares the experience evenly among the living players.
	/// </summary>
	public void DistributeExp(int experience)
	{
		int alive = PlayersAlive();
		foreach (Character player in players.Values)
		{
			if (!player.isDead)
			{
				player.experienceTarget += experience / alive;
			}
		}
	}

	public void GainGold(int amount, bool playSound)
	{
		gold += amount;

		if (playSound)
		{
			MediaLibrary.Instance.PlayAudio("effect_gaingold");
		}
	}

	/// <summary>
	/// A random item of that type and campaign (Any: of any) whose level is at most level, or null
	/// when there is none.
	/// </summary>
	public Item RandomPrizeItem(ItemType itemType, int level, DLC_Campaign dlc)
	{
		List<Item> items = new List<Item>();
		foreach (Item item in GameLibrary.Instance.dicItem.Values)
		{
			if (item.itemType == itemType && item.level <= level && (dlc == DLC_Campaign.Any || item.partOfDLC == dlc))
			{
				items.Add(item);
			}
		}
		return items.Count > 0 ? items[Random.Range(0, items.Count)] : null;
	}

	public void AddItemToStash(Item item)
	{
		int count;
		itemStash.TryGetValue(item, out count);
		itemStash[item] = count + 1;

		StashUpdated();
	}

	/// <summary>
	/// Takes one of the item out of the stash, if there is one.
	/// </summary>
	public void RemoveItemFromStash(Item item)
	{
		int count;
		if (!itemStash.TryGetValue(item, out count))
		{
			return;
		}

		if (count > 1)
		{
			itemStash[item] = count - 1;
		}
		else
		{
			itemStash.Remove(item);
		}

		StashUpdated();
	}

	// The quests under way recount their items (only Collect quests count any).
	void StashUpdated()
	{
		foreach (Quest quest in currentCampaign.Quests)
		{
			if (quest.questState == QuestState.Started)
			{
				quest.StashUpdated();
			}
		}
	}
}
