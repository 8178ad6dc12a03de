/*
 * Models one map location as a scene component: inspector data (neighbour names, monster names,
 * images, PlaceElements flags) plus values that are scaled by GameManager state each time they are
 * read. The quests property is rebuilt on every access from the current campaign's quests that
 * originate here. GetQuests narrows that list to quests that are still open, and
 * QuestCompletedPercentage compares the two counts. Monster and neighbour names are resolved
 * through GameLibrary, and names it cannot resolve are dropped.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class PlaceElements
{
	public bool haveInn;
	public bool haveBlacksmith;
	public bool haveEnchanter;
	public bool haveMiningSpots;
	public bool haveGatheringSpots;
	public bool haveStrangeGuy;
	public bool isDungeon;
	public bool isMaze;
	public bool canBattle = true;
	public bool canRest = true;
	public bool canTravel = true;
}

public class Place : MonoBehaviour {

	public bool showOnlyAfterVisit = false;
	public Quest showOnlyAfterQuestDone;
	
	public Place actuallyMoveTo;
	public PlaceMusic placeMusic;
	public PlaceElements elements;
	public string icon;
	public int level;
	public int travelPrice = 0;
	public Vector2 position;
	public List<string> nearbyPlaces;
	public List<string> monsters;
	public string backgroundImage;
	public string frontImage;
	public bool isSurroundedByWater;
	
	public DLC_Campaign dlcRequiredToAccess;
	public bool showOnMap = true;

	public string placeName
	{
		get { return Language.Get(name, "Places"); }
	}

	public string description
	{
		get { return Language.Get(name + "_Description", "Places"); }
	}
	
	public int Level {
		get {
			// Each new-game-plus cycle adds 30 levels: a base level of 5 with gamePlus 2 gives 65.
			return level + 30*GameManager.Instance.gamePlus;
		}
	}
	
	public int TravelPrice {
		get {
			// lessTravelCost is added to 1 to form a multiplier, so a value of -0.2 on a price of
			// 10 gives 8.
			return Mathf.RoundToInt(travelPrice*(1f+GameManager.Instance.lessTravelCost));
		}
	}

	public List<Quest> quests 
	{
		get {
			List<Quest> list = new List<Quest>();
			
			Campaign currCampaign = GameManager.Instance.currentCampaign;
			
			// Quests whose delivery or target place is missing from the campaign are left out,
			// whatever their origin.
			list.AddRange(currCampaign.Quests.FindAll(quest => 
			{
				// Last check is to avoid null calls on broken campaigns
				return quest.originPlaceName == name && currCampaign.PlaceExists(DLC_Campaign.Any, quest.deliveryPlaceName) && currCampaign.PlaceExists(DLC_Campaign.Any, quest.wherePlaceName);
			}));
			
			return list;
		}
	}
	
	public float QuestCompletedPercentage
	{
		get
		{
			if(quests.Count > 0)
			{
				// GetQuests also leaves out quests whose prerequisites are not done, so those
				// count toward the percentage. With 4 quests and 1 open, the result is 0.75.
				return 1f - (float)(GetQuests().Count)/(float)(quests.Count);
			}
			else
			{
				// A place with no quests reports itself as fully complete.
				return 1f;
			}
		}
	}
	
	public List<Character> GetMonsters()
	{
		List<Character> list = new List<Character>();
		
		foreach(string monsterName in monsters)
		{
			// Names not in dicMonster are skipped, so the list can be shorter than monsters.
			if(GameLibrary.Instance.dicMonster.ContainsKey(monsterName))
			{
				list.Add(GameLibrary.Instance.GetMonster(monsterName));
			}
		}
			
		return list;
	}
	
	public List<Quest> GetQuests()
	{
		List<Quest> list = new List<Quest>();
		
		//Remove quests completed and quests that have PreRequisites not completed yet
		list.AddRange(quests.FindAll(quest => !GameManager.Instance.IsQuestCompleted(quest.name) && 
		                             (quest.preRequisites == null || !quest.preRequisites.Exists(preRequisite => preRequisite != null? !GameManager.Instance.IsQuestCompleted(preRequisite.name): false))));
		
		// Sorts descending on the bool, which puts campaign quests first. List.Sort is not stable,
		// so order within each group is not kept.
		list.Sort((X,Y) => { return Y.isCampaignQuest.CompareTo(X.isCampaignQuest); });
		
		return list;
	}
	
	public int GetHigherLevelOfMonster()
	{
		List<Character> list = GetMonsters();
		
		// Sorts descending by Level. With no resolvable monsters the place's own scaled Level is
		// returned.
		list.Sort((x, y) => {return (y.Level - x.Level);});
		
		return list.Count > 0? list[0].Level : Level;
	}

	public List<Place> GetNearbyPlaces()
	{
		List<Place> list = new List<Place>();

		foreach(string pName in nearbyPlaces)
		{
			Place p = GameLibrary.Instance.GetPlace(pName);

			// Names that GetPlace cannot resolve are dropped.
			if(p != null)
			{
				list.Add(p);
			}
		}
		return list;
	}
}
