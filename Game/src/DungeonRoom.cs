using System;
using System.Collections.Generic;

[Serializable]
public class DungeonRoom
{
	// 0 not resolved yet, 1 trap, 2 battle, 3 heal, 4 treasure, 5 vendor, 6 boss or end room, 7 key,
	// 8 entrance or teleport, 9 event done, 10 event reward pending. Any value above 0 counts as visited.
	public int roomType;
	public bool isEntrance;
	public bool isKey;
	public string bossName = string.Empty;
	public List<int> nearbyRooms = new List<int>();
	public string background = string.Empty;
}
