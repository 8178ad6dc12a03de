using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The game's places, monsters and items by name. The scene that loads the library fills them.
/// </summary>
public class GameLibrary : MonoBehaviour
{
	public static GameLibrary Instance
	{
		get
		{
			return instance;
		}
	}

	private static GameLibrary instance;

	public Dictionary<string, Place> dicPlace = new Dictionary<string, Place>();
	public Dictionary<string, Character> dicMonster = new Dictionary<string, Character>();
	public Dictionary<string, Item> dicItem = new Dictionary<string, Item>();

	void Awake()
	{
		instance = this;
	}

	/// <summary>
	/// Where the party is: the Place on GameManager.placeGO.
	/// </summary>
	public Place GetCurrentPlace()
	{
		return GameManager.Instance.placeGO.GetComponent<Place>();
	}

	/// <summary>
	/// The place of that name, or null when there is none.
	/// </summary>
	public Place GetPlace(string name)
	{
		Place place;
		dicPlace.TryGetValue(name, out place);
		return place;
	}

	public bool PlaceIsValid(string name)
	{
		return dicPlace.ContainsKey(name);
	}

	public Character GetMonster(string name)
	{
		Character monster;
		dicMonster.TryGetValue(name, out monster);
		return monster;
	}

	public Item GetItem(string name)
	{
		Item item;
		dicItem.TryGetValue(name, out item);
		return item;
	}
}
