using UnityEngine;
using System.Collections.Generic;

// The maze map on Panel-Maze. It keeps one snapshot per maze level the party has visited since it
// entered the maze, and shows the visited rooms of the current maze, the others hidden in fog.
public class MazeScreen : MonoBehaviour
{
	public List<MazeRoomsHelper> mazes = new List<MazeRoomsHelper>();

	[HideInInspector] public List<int> shownRooms = new List<int>();
	[HideInInspector] public int partyRoom;

	public void ResetFogOfWar()
	{
		Maze maze = GameManager.Instance.placeGO.GetComponent<Maze>();

		shownRooms = new List<int>(maze.visitedRooms);
		partyRoom = maze.roomIndex;
	}

	// Called when the party leaves the maze: the next entry starts from the saved game alone.
	public void ClearMazeInformations()
	{
		mazes.Clear();
		shownRooms.Clear();
	}
}
