using UnityEngine;
using System.Collections.Generic;

public class Dungeon : Place
{
	public GameObject dungeonMap;
	public List<DungeonRoom> rooms = new List<DungeonRoom>();
	public int roomIndex;
	public bool foundKey;
	// Items sold by the unique merchant that a treasure room can turn into.
	public List<Item> uniqueItems = new List<Item>();

	// The room the party stands in always follows roomIndex.
	public DungeonRoom currentRoom
	{
		get { return rooms[roomIndex]; }
	}

	// Leaving a dungeon takes the party to the first nearby place.
	public virtual void Exit()
	{
		GameManager.Instance.place = nearbyPlaces[0];
	}
}
