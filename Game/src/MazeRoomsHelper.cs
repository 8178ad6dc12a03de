using System.Collections.Generic;

// Snapshot of one maze level, kept by MazeScreen while the party is inside the maze.
public class MazeRoomsHelper
{
	public string mazeName;
	public List<DungeonRoom> mazeRooms;
	public List<int> eventRooms;
	public List<int> visitedRooms;
	public int currentRoom;
	public bool foundKey;
}
