using UnityEngine;

// Writes the game's progress to the save store (Crypt). Every key starts with the save slot,
// GameManager.currentSavedGame.
public class SaveManager : MonoBehaviour
{
	public static SaveManager Instance { get; private set; }

	void Awake()
	{
		Instance = this;
	}

	// Called from the quest setters, so it reads the quests' fields and never sets a property.
	public void SaveQuests()
	{
		foreach (Quest quest in GameManager.Instance.currentCampaign.Quests)
		{
			string key = GameManager.Instance.currentSavedGame + "Quest" + quest.name;

			Crypt.Instance.setInt(key + "State", (int)quest._questState);
			Crypt.Instance.setInt(key + "HowMany", quest.currentHowMany);
			Crypt.Instance.setInt(key + "InitialChatOver", quest.initialChatOver ? 1 : 0);

			// A delivered quest joins the completed ones that places, maps and mazes check.
			if (quest.completed && !GameManager.Instance.questsCompleted.Contains(quest.name))
			{
				GameManager.Instance.questsCompleted.Add(quest.name);
			}
		}
	}

	// Saves the current maze's level: the maze in progress, the room the party is in and every
	// room's type. These are the keys Maze.ClearMazeSaveData deletes.
	public void SaveMaze(string levelName)
	{
		Maze maze = GameManager.Instance.placeGO.GetComponent<Maze>();
		string key = GameManager.Instance.currentSavedGame + "Maze";

		Crypt.Instance.setString(key, maze.name);
		Crypt.Instance.setInt(key + levelName + "CurrentRoom", maze.roomIndex);

		for (int i = 0; i < maze.rooms.Count; i++)
		{
			Crypt.Instance.setInt(key + levelName + "Room" + i + "Type", maze.rooms[i].roomType);
		}
	}

	// Restores the current maze's level as SaveMaze left it. Nothing is loaded when the saved
	// progress belongs to another maze; values never saved keep the maze's own.
	public void LoadMaze(string levelName)
	{
		Maze maze = GameManager.Instance.placeGO.GetComponent<Maze>();
		string key = GameManager.Instance.currentSavedGame + "Maze";

		if (Crypt.Instance.getString(key, string.Empty) != maze.name)
		{
			return;
		}

		// The saved room is where an entered maze resumes. A teleport inside the maze, while the
		// maze screen still shows rooms, has already set the room the party arrives in.
		if (ScreenHelper.Instance.GetScreen("Panel-Maze").GetComponent<MazeScreen>().shownRooms.Count == 0)
		{
			maze.roomIndex = Crypt.Instance.getInt(key + levelName + "CurrentRoom", maze.roomIndex);
		}

		for (int i = 0; i < maze.rooms.Count; i++)
		{
			maze.rooms[i].roomType = Crypt.Instance.getInt(key + levelName + "Room" + i + "Type", maze.rooms[i].roomType);
		}
	}

	// Where the party is, its gold and the days the campaign has lasted.
	public void SaveGameStats()
	{
		Crypt.Instance.setString(GameManager.Instance.currentSavedGame + "Place", GameManager.Instance.placeGO.name);
		Crypt.Instance.setInt(GameManager.Instance.currentSavedGame + "Gold", GameManager.Instance.gold);
		Crypt.Instance.setInt(GameManager.Instance.currentSavedGame + "CampaignDuration", GameManager.Instance.campaignDuration);
	}
}
