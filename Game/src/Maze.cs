/*
 * Runs a multi-room maze on top of Dungeon. Start picks the level's data, restores or wipes saved
 * progress, places the key room and event rooms, then enters the first room. Every move goes
 * through GoToRoom, which records the visit and starts EnterRoom. Event rooms queue chats, and
 * ChatEnded then resolves them as a teleport, an event, an end room, a battle or a trap, pays
 * rewards through GiveReward and saves the maze. Other rooms roll a d20. State is shared through
 * roomIndex, the index-paired eventRooms/mazeEvents lists, visitedRooms and each room's roomType,
 * and MazeScreen's MazeRoomsHelper records keep a level's rooms while the player is elsewhere.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Welnonia;
using WelnoniaUtils;
using Constants;
using System.Xml.Linq;

/// <summary>
/// Members such as rooms, roomIndex, currentRoom, foundKey, Level, nearbyPlaces and uniqueItems are
/// not declared here, so they come from Dungeon.
/// </summary>
public class Maze : Dungeon
{
	/// <summary>
	/// Selects the key suffix PopulateChat builds: Initial when an event room is entered, End after
	/// its battle is won.
	/// </summary>
	public enum ChatType
	{
		Initial,
		End
	}

	/// <summary>
	/// eventRooms[i] holds the room index for mazeEvents[i]. ChatEnded finds the position with
	/// FindIndex on roomIndex and uses it to index mazeEvents, so both lists must keep the same
	/// order.
	/// </summary>
	public List<int> eventRooms; // ROOMS ON MAZE WITH SPECIAL EVENTS
	public List<MazeEvent> mazeEvents; // SHOULD HAVE SAME AMOUNT OF EVENT ROOMS IN LIST
	public bool isFirst;
	public List<MazeConnections> connections;

	/// <summary>
	/// Set by GoToRoom before roomIndex changes. A teleport only fires when this previous room is a
	/// neighbour of the current one.
	/// </summary>
	[HideInInspector] public int lastRoomIndex;
	/// <summary>
	/// Indices of entered rooms, kept free of duplicates by GoToRoom. Start rebuilds it from loaded
	/// room types or from a stored MazeRoomsHelper.
	/// </summary>
	[HideInInspector] public List<int> visitedRooms = new List<int>();

	// DEFINE IF WORKING IN SPLIT MAZES
	public string sheetName; // NOTE THAT NOT SPLIT MAZES CAN'T HAVE TELEPORT EVENTS
	public string mazeName;
	public string mazePlaceName;
	// WHEN SPLIT IN MUTI LEVEL MAZES, WILL CONSIDER THIS QUEST NAME AS THE STARTING POINT
	public string questTillActive;
	/// <summary>
	/// Index into levels. Travel sets it from an event's eventAttribute2 before calling Start
	/// again.
	/// </summary>
	public int currentLevel;
	/// <summary>
	/// When non-empty, Start copies the data of levels[currentLevel] into this maze. When empty,
	/// the maze's own data is used and its own name becomes the level name.
	/// </summary>
	public List<Maze> levels;

	/// <summary>
	/// Walks from the current quest along its followUp chain and returns true as soon as any name
	/// equals questTillActive. Example: current quest A with followUp B, and questTillActive B,
	/// gives true. currentQuest must not be null, which is why callers test it first.
	/// </summary>
	public bool CheckCurrenQuestLine()
	{
		Quest followUp = GameManager.Instance.currentQuest;

		if (followUp.name.Equals(questTillActive)) 
		{
			return true;
		}

		while (followUp.followUp != null) 
		{
			followUp = followUp.followUp;

			if(followUp.name.Equals(questTillActive))
			{
				return true;
			}
		}

		return false;
	}

	void Start()
	{
		visitedRooms.Clear();
		mazePlaceName = name;

		if (levels != null && levels.Count > 0 && currentLevel < levels.Count)
		{
			// Instantiates the level prefab, takes its lists and map into this maze, then destroys
			// the clone. mazePlaceName uses the prefab's name, not the clone's.
			Maze basicMaze = (Maze)Instantiate(levels[currentLevel]);
			mazePlaceName = levels[currentLevel].name;
			mazeName = basicMaze.mazeName;
			eventRooms = basicMaze.eventRooms;
			mazeEvents = basicMaze.mazeEvents;
			connections = basicMaze.connections;
			dungeonMap = basicMaze.dungeonMap;
			rooms = basicMaze.rooms;
			monsters = basicMaze.monsters;
			Destroy(basicMaze.gameObject);
		}

		if (GameManager.Instance.currentQuest != null && CheckCurrenQuestLine())
		{
			// Loads this level's save and treats every room with a positive roomType as visited.
			// Without a matching quest line, the saves are deleted instead and the run starts at
			// room 0.
			SaveManager.Instance.LoadMaze(CurrentLevelName());

			for (int i = 0; i < rooms.Count; i++)
			{
				if (rooms[i].roomType > 0)
				{
					visitedRooms.Add(i);
				}
			}
		}
		else
		{
			ClearMazeSaveData();
			roomIndex = 0;
		}

		MazeScreen screen = ScreenHelper.Instance.GetScreen("Panel-Maze").GetComponent<MazeScreen>();
		// A record for this level means the player already entered it in this session, for example
		// one stored by Travel. Start then resumes from the record instead of setting rooms up
		// again.
		MazeRoomsHelper mazeHelper = screen.mazes.Find(X => X.mazeName == CurrentLevelName());

		// NEW MAZE ENTERED
		if (GameManager.Instance.questsCompleted.Contains(questTillActive) || GameManager.Instance.currentQuest == null || !CheckCurrenQuestLine())
		{
			// REMOVE NON-TELEPORT EVENTS
			for (int i = eventRooms.Count - 1; i > -1; i--)
			{
				// Runs backwards so RemoveAt does not shift the entries still to be checked. Both
				// lists lose the same index, so they stay paired. Only teleport events survive a
				// fresh entry.
				if (mazeEvents[i].mazeEventType != MazeEventType.Teleport)
				{
					eventRooms.RemoveAt(i);
					mazeEvents.RemoveAt(i);
				}
			}

			roomIndex = 0;
		}

		if (mazeHelper == null)
		{
			// With these two quest names, the start room becomes 2 for one of them and the other
			// is completed and delivered on entry.
			if(GameManager.Instance.currentQuest != null && GameManager.Instance.currentQuest.name == "Halloween_Quest16")
			{
				roomIndex = 2;
			}
			else if(GameManager.Instance.currentQuest != null && GameManager.Instance.currentQuest.name == "Halloween_Quest09")
			{
				GameManager.Instance.currentQuest.QuestCompleteAndDelivered();
			}

			// EnterRoom waits one second before it reads eventRooms and isKey, so the key and
			// event placement below is done before the first room is judged.
			GoToRoom(roomIndex);

			// Shared starting point for both searches below. Each search steps forward one room at
			// a time and wraps at the end.
			int randomRoom = Random.Range(0, rooms.Count);

			// DEFINE A KEY ROOM
			if (GameManager.Instance.currentQuest == null || !CheckCurrenQuestLine())
			{
				roomIndex = 0;
				int bosses = 0;

				rooms.ForEach(X =>
				{
					if (X.bossName.Length > 0) { bosses++; }
				});

				// Places a key only if some room has a boss. It scans from randomRoom for a room
				// that is not the entrance, has no boss and holds no event. Example: 5 rooms,
				// start at 3, room 3 has a boss, room 4 is the entrance: Mathf.Repeat(5, 5) wraps
				// to 0, and room 0 becomes the key if it is free.
				while (bosses > 0)
				{
					if (eventRooms == null)
					{
						eventRooms = new List<int>();
					}

					if (!rooms[randomRoom].isEntrance && rooms[randomRoom].bossName.Length == 0 && !eventRooms.Contains(randomRoom))
					{
						rooms[randomRoom].isKey = true;
						break;
					}
					else
					{
						randomRoom = (int)Mathf.Repeat(randomRoom + 1, rooms.Count);
					}
				}
			}

			// RANDOMIZE EVENT POSITIONS
			if(GameManager.Instance.currentQuest != null && CheckCurrenQuestLine() && mazeEvents.Count > 0)
			{
				// Adds free rooms until every remaining mazeEvent has a room, pairing new rooms
				// with events in order. After an add, randomRoom stays the same, and the next pass
				// finds it in eventRooms and moves on.
				while(mazeEvents.Count != eventRooms.Count)
				{
					if(!rooms[randomRoom].isEntrance && !rooms[randomRoom].isKey && rooms[randomRoom].bossName.Length == 0 && !eventRooms.Contains(randomRoom))
					{
						eventRooms.Add(randomRoom);
					}
					else
					{
						randomRoom = (int)Mathf.Repeat(randomRoom + 1, rooms.Count);
					}
				}
			}


			MetricsManager.Instance.SendData("Dungeon", "Start");
		}
		else // MAZE HAS BEEN STARTED AND PLAYER GOES OUT
		{
			if(GameManager.Instance.currentQuest != null && GameManager.Instance.currentQuest.name == "Halloween_Quest16")
			{
				roomIndex = 2;
			}

			// Restores the level from its record into new list objects, so later edits to these
			// lists do not change the lists held by the record.
			rooms = new List<DungeonRoom>(mazeHelper.mazeRooms);
			eventRooms = new List<int>(mazeHelper.eventRooms);
			visitedRooms = new List<int>(mazeHelper.visitedRooms);
			foundKey = mazeHelper.foundKey;

			GoToRoom(mazeHelper.currentRoom);
		}

		screen.ResetFogOfWar();
	}

	/// <summary>
	/// Deletes the Crypt keys built from the save-slot prefix: the shared "Maze" key, each level's
	/// CurrentRoom key and one Type key per room index. Example: slot "S1", level "L2", room 3
	/// gives "S1MazeL2Room3Type". In the multi-level case the shared key is deleted once per level.
	/// </summary>
	public void ClearMazeSaveData()
	{
		if (levels != null && levels.Count > 0)
		{
			for (int i = 0; i < levels.Count; i++)
			{
				Crypt.Instance.deleteKey(GameManager.Instance.currentSavedGame + "Maze");
				Crypt.Instance.deleteKey(GameManager.Instance.currentSavedGame + "Maze" + levels[i].name + "CurrentRoom");

				for (int j = 0; j < levels[i].rooms.Count; j++)
				{
					Crypt.Instance.deleteKey(GameManager.Instance.currentSavedGame + "Maze" + levels[i].name + "Room" + j + "Type");
				}
			}
		}
		else
		{
			Crypt.Instance.deleteKey(GameManager.Instance.currentSavedGame + "Maze");
			Crypt.Instance.deleteKey(GameManager.Instance.currentSavedGame + "Maze" + name + "CurrentRoom");

			for (int i = 0; i < rooms.Count; i++)
			{
				Crypt.Instance.deleteKey(GameManager.Instance.currentSavedGame + "Maze" + name + "Room" + i + "Type");
			}
		}
	}

	public void GoToRoom(int index)
	{
		if (!visitedRooms.Contains(index))
		{
			visitedRooms.Add(index);
		}

		// The old roomIndex must be saved before it is replaced, so ChatEnded can check the
		// teleport adjacency. EnterRoom is started, not awaited.
		lastRoomIndex = roomIndex;
		roomIndex = index;
		StartCoroutine(EnterRoom());
	}

	public override void Exit()
	{
		// Sends the player to the first nearby place, so nearbyPlaces must hold at least one
		// entry.
		GameManager.Instance.place = nearbyPlaces[0];
		SaveManager.Instance.SaveGameStats();
		MazeScreen screen = ScreenHelper.Instance.GetScreen("Panel-Maze").GetComponent<MazeScreen>();
		screen.ClearMazeInformations();
	}

	/// <summary>
	/// Name used for save keys and MazeRoomsHelper lookups: the level prefab's name when levels is
	/// set, otherwise this object's name.
	/// </summary>
	string CurrentLevelName()
	{
		if (levels != null && levels.Count > 0)
		{
			return levels[currentLevel].name;
		}
		else
		{
			return name;
		}
	}

	/// <summary>
	/// Reads the teleport event of the current room. eventAttribute2 gives the level and
	/// eventAttribute1 gives the target room, and int.Parse throws if either is not an integer.
	/// Example: "3" and "1" move to levels[1], room 3. Start then reloads, and the new level's
	/// rooms, events, visits, room and key flag are stored in its MazeRoomsHelper, created if
	/// missing.
	/// </summary>
	void Travel()
	{
		int eventId = eventRooms.FindIndex(X => X == roomIndex);
		
		currentLevel = int.Parse(mazeEvents[eventId].eventAttribute2);
		GameManager.Instance.placeGO.GetComponent<Maze>().roomIndex = int.Parse(mazeEvents[eventId].eventAttribute1);
		Start();

		MazeScreen screen = ScreenHelper.Instance.GetScreen("Panel-Maze").GetComponent<MazeScreen>();

		MazeRoomsHelper mazeHelper = screen.mazes.Find(X => X.mazeName == CurrentLevelName());

		if (mazeHelper == null)
		{
			screen.mazes.Add(new MazeRoomsHelper());
			screen.mazes[screen.mazes.Count - 1].mazeName = CurrentLevelName();
			screen.mazes[screen.mazes.Count - 1].mazeRooms = new List<DungeonRoom>(rooms);
			screen.mazes[screen.mazes.Count - 1].eventRooms = new List<int>(eventRooms);
			screen.mazes[screen.mazes.Count - 1].visitedRooms = new List<int>(visitedRooms);
			screen.mazes[screen.mazes.Count - 1].currentRoom = roomIndex;
			screen.mazes[screen.mazes.Count - 1].foundKey = foundKey;
		}
		else
		{
			mazeHelper.mazeRooms = new List<DungeonRoom>(rooms);
			mazeHelper.eventRooms = new List<int>(eventRooms);
			mazeHelper.visitedRooms = new List<int>(visitedRooms);
			mazeHelper.currentRoom = roomIndex;
			mazeHelper.foundKey = foundKey;
		}
	}

	void Stay()
	{}

	void ChatUpdated()
	{}
	
	/// <summary>
	/// EnterRoom starts this directly when an event has no initial chat, and gameObject is passed
	/// to ChatManager with each chat. The first branch resolves rooms typed 0 or below or 8. The
	/// second branch pays a pending reward for type 10 and then saves.
	/// </summary>
	public IEnumerator ChatEnded()
	{
		// Type 8 is accepted because a used teleport room keeps type 8, so it can fire again on
		// later visits.
		if (currentRoom.roomType <= 0 || currentRoom.roomType == 8)
		{
			int eventId = eventRooms.FindIndex(X => X == roomIndex);
			
			// MAZE ENTRY OR TELEPORT TO OTHER MAZE
			if (mazeEvents[eventId].mazeEventType == MazeEventType.Teleport)
			{
				// Travel happens only after a move from an adjacent room. In either case the room
				// then becomes type 8.
				if(currentRoom.nearbyRooms.Contains(lastRoomIndex))
				{
					Travel();
				}

				currentRoom.roomType = 8;
			}
			// IS EVENT ROOM
			else if (mazeEvents[eventId].mazeEventType == MazeEventType.MazeEvent)
			{
				if (mazeEvents[eventId].hasReward)
				{
					yield return StartCoroutine(GiveReward(eventId));
				}
				
				currentRoom.roomType = 9;
			}
			// END MAZE ROOM
			else if (mazeEvents[eventId].mazeEventType == MazeEventType.EndRoom)
			{
				// The end-room fight uses the room's boss plus the event's own monster list.
				currentRoom.roomType = 6;
				BattleManager.Instance.ClearMonsters();
				BattleManager.Instance.AddMonster(GameLibrary.Instance.GetMonster(currentRoom.bossName));

				if (mazeEvents[eventId].monsters != null && mazeEvents[eventId].monsters.Count > 0)
				{
					for (int i = 0; i < mazeEvents[eventId].monsters.Count; i++)
					{
						BattleManager.Instance.AddMonster(mazeEvents[eventId].monsters[i]);
					}
				}

				yield return StartCoroutine(BattleManager.Instance.BattleMode());

				if (MasterManager.Instance.runFromBattle || GameManager.Instance.PlayersAlive() == 0)
				{
					Helper.Alert(Language.Get("Dungeon_KilledByBoss_Title", "Interface"), Language.Get("Dungeon_KilledByBoss", "Interface") + " " + GameLibrary.Instance.GetMonster(currentRoom.bossName).charName + ".");
					MetricsManager.Instance.SendData("Dungeon", "Failed");
					Exit();
					yield break;
				}

				// Clearing first keeps the Initial lines from staying ahead of the End lines.
				// PopulateChatType only refills the list when the End keys exist, so with no End
				// chat the list stays empty, AddChat is skipped and the Count check below runs
				// ChatEnded at once.
				mazeEvents[eventId].chats.Clear();
				PopulateChat(eventId, ChatType.End);

				if (mazeEvents[eventId].chats != null && mazeEvents[eventId].chats.Count > 0)
				{
					ChatManager.Instance.AddChat(mazeEvents[eventId].chats, gameObject);
				}

				// roomType 10 means a reward is still pending. It is paid out the next time
				// ChatEnded runs, in the else branch below, and the type then becomes 9. With no
				// end chat queued, that run is started here.
				if (mazeEvents[eventId].hasReward)
				{
					currentRoom.roomType = 10;

					if (mazeEvents[eventId].chats.Count == 0)
					{
						// The room is now type 10, so this nested run takes the else branch and
						// pays the reward.
						yield return StartCoroutine(ChatEnded());
					}
				}
			}
			// IS A BATTLEROOM
			else if (mazeEvents[eventId].mazeEventType == MazeEventType.Battle)
			{
				currentRoom.roomType = 9;
				BattleManager.Instance.ClearMonsters();

				// Waits one frame per pass until no chat balloon objects with these clone names
				// remain, then waits for every alert to close, so the battle does not open over
				// them.
				while (GameObject.Find("Panel-ChatBaloon(Clone)") != null || GameObject.Find("Panel-ChatBaloonNPCLeft(Clone)") != null || GameObject.Find("Panel-ChatBaloonNPCRight(Clone)") != null)
				{
					yield return 1;
				}
				
				// QUEST ALERT WINDOW SPECIFIC FOR DUNGEON BATTLE
				Helper.Alert(Language.Get("Quest_BeingAttacked_Title", "Interface"), Language.Get("Quest_BeingAttacked", "Interface"));

				while (AlertWindow.alertCount > 0)
				{
					yield return 1;
				}
				
				
				int monsterCount = 0;

				// eventAttribute2 is the count of eventAttribute1 monsters. A failed parse only
				// logs and leaves the count at 0. Example: a monster key with "3" adds three
				// copies. A non-empty monsters list on the event replaces this entirely.
				if (mazeEvents[eventId].eventAttribute1 != string.Empty || mazeEvents[eventId].eventAttribute2 != string.Empty)
				{
					if (!int.TryParse(mazeEvents[eventId].eventAttribute2, out monsterCount))
					{
						Debug.Log("Error parsing place field as int for monster count.");
					}
				}

				if (mazeEvents[eventId].monsters == null || mazeEvents[eventId].monsters.Count < 1)
				{
					for (int i = 0; i < monsterCount; i++)
					{
						BattleManager.Instance.AddMonster(GameLibrary.Instance.GetMonster(mazeEvents[eventId].eventAttribute1));
					}
				}
				else
				{
					for (int i = 0; i < mazeEvents[eventId].monsters.Count; i++)
					{
						BattleManager.Instance.AddMonster(mazeEvents[eventId].monsters[i]);
					}
				}

				yield return StartCoroutine(BattleManager.Instance.BattleMode());

				// LOST THE CHALLENGE
				if (MasterManager.Instance.runFromBattle || GameManager.Instance.PlayersAlive() == 0)
				{
					// IN HALLOWEEN QUEST ALLOW IT TO RESTART ROOM
					currentRoom.roomType = 0;
					// Type 0 lets EnterRoom treat the room as an untouched event room on the next
					// visit. For that quest, the restart state is saved with the maze before
					// leaving.
					if(GameManager.Instance.currentQuest != null && GameManager.Instance.currentQuest.name == "Halloween_Quest16")
					{
						GameManager.Instance.currentQuest.questState = QuestState.Restart;
						SaveManager.Instance.SaveMaze(CurrentLevelName());
					}

					Exit();
					yield break;
				}
				
				mazeEvents[eventId].chats.Clear();
				PopulateChat(eventId, ChatType.End);
				
				if (mazeEvents[eventId].chats != null && mazeEvents[eventId].chats.Count > 0)
				{
					ChatManager.Instance.AddChat(mazeEvents[eventId].chats, gameObject);
				}
				
				if (mazeEvents[eventId].hasReward)
				{
					currentRoom.roomType = 10;

					if (mazeEvents[eventId].chats.Count == 0)
					{
						yield return StartCoroutine(ChatEnded());
					}
				}
			}
			// IS A REWARD WITH TRAP
			else if (mazeEvents[eventId].mazeEventType == MazeEventType.Trap)
			{
				// Casting truncates the real time to whole seconds, so entries
				// within the same second get the same seed. Range(1, 5) returns 1 to 4, and in
				// Trap, 4 is fire, 3 is poison and anything else is the mace.
				Random.seed = (int)Time.realtimeSinceStartup;
				int rand = Random.Range(1, 5);

				yield return StartCoroutine(Trap(rand));
			}
			else
			{
				currentRoom.roomType = 9;
			}

			// Saves under the same quest-line condition that makes Start load the save.
			if(GameManager.Instance.currentQuest != null && CheckCurrenQuestLine())
			{
				SaveManager.Instance.SaveMaze(CurrentLevelName());
			}

			yield return 0;
		}
		else
		{
			// Only a type 10 room does any work here; every other type just saves.
			if (currentRoom.roomType == 10)
			{
				int eventId = eventRooms.FindIndex(X => X == roomIndex);

				if (mazeEvents[eventId].hasReward)
				{
					yield return StartCoroutine(GiveReward(eventId));

					currentRoom.roomType = 9;
			
					// Winning an end room's reward completes this one named quest.
					if(mazeEvents[eventId].mazeEventType == MazeEventType.EndRoom && GameManager.Instance.currentQuest != null && 
					   GameManager.Instance.currentQuest.name == "Halloween_Quest09_FollowUp_02")
					{
						GameManager.Instance.currentQuest.QuestCompleteAndDelivered();
					}
				}
			}

			if(GameManager.Instance.currentQuest != null && CheckCurrenQuestLine())
			{
				SaveManager.Instance.SaveMaze(CurrentLevelName());
			}
		}
	}

	/// <summary>
	/// For XP and Gold, rewardAttribute1 goes to the Victory screen and rewardAttribute2 is parsed
	/// and granted after the panel closes. For items, attribute2 is a count of attribute1 items, or
	/// else an item key. Example: ("Potion", "2") gives two Potion items and ("x", "Sword") gives
	/// one Sword. Heal restores 20% with no screen. Any other reward type gives nothing.
	/// </summary>
	IEnumerator GiveReward(int eventId)
	{
		List<Item> itemsDropped = new List<Item>();
		
		if (mazeEvents[eventId].mazeRewardType == MazeRewardType.XP)
		{
			MediaLibrary.Instance.PlayMusic("music_victory-intro", false);
			((VictoryScreen)ScreenHelper.Instance.GetScreen("Panel-Victory").GetComponent("VictoryScreen")).SetScreen(mazeEvents[eventId].rewardAttribute1, "0", 0, 0, itemsDropped);
			
			// Polls one frame at a time, so the reward is granted only after the player closes the
			// panel.
			while (ScreenHelper.Instance.GetScreen("Panel-Victory").active)
			{
				yield return 1;
			}
			
			GameManager.Instance.DistributeExp(int.Parse(mazeEvents[eventId].rewardAttribute2));
		}
		else if (mazeEvents[eventId].mazeRewardType == MazeRewardType.Gold)
		{
			MediaLibrary.Instance.PlayMusic("music_victory-intro", false);
			((VictoryScreen)ScreenHelper.Instance.GetScreen("Panel-Victory").GetComponent("VictoryScreen")).SetScreen("0", "0", int.Parse(mazeEvents[eventId].rewardAttribute1), 0, itemsDropped);
			
			while (ScreenHelper.Instance.GetScreen("Panel-Victory").active)
			{
				yield return 1;
			}

			GameManager.Instance.GainGold(int.Parse(mazeEvents[eventId].rewardAttribute2), true);
		}
		else if (mazeEvents[eventId].mazeRewardType == MazeRewardType.Item)
		{
			int howMany = 0;
			
			if (int.TryParse(mazeEvents[eventId].rewardAttribute2, out howMany))
			{
				for (int i = 0; i < howMany; i++)
				{
					itemsDropped.Add(GameLibrary.Instance.GetItem(mazeEvents[eventId].rewardAttribute1));
				}
			}
			else if (mazeEvents[eventId].rewardAttribute2 != string.Empty)
			{
				itemsDropped.Add(GameLibrary.Instance.GetItem(mazeEvents[eventId].rewardAttribute2));
			}
			
			MediaLibrary.Instance.PlayMusic("music_victory-intro", false);
			((VictoryScreen)ScreenHelper.Instance.GetScreen("Panel-Victory").GetComponent("VictoryScreen")).SetScreen("0", "0", 0, 0, itemsDropped);
			
			while (ScreenHelper.Instance.GetScreen("Panel-Victory").active)
			{
				yield return 1;
			}
			
			foreach (Item itemDropped in itemsDropped)
			{
				GameManager.Instance.AddItemToStash(itemDropped);
			}
		}
		else if (mazeEvents[eventId].mazeRewardType == MazeRewardType.Heal)
		{
			foreach (Character c in GameManager.Instance.players.Values)
			{
				// 20% HP
				c.Rest(0.2f);
			}
		}
	}

	IEnumerator EnterRoom()
	{
		MasterManager.Instance._isAvailable = false;
		backgroundImage = currentRoom.background;
		DrawBackground.lastPlace = string.Empty;

		yield return new WaitForSeconds(1f);

		// ARISE A TIME FOR AN IMPORTANT EVENT
		if (eventRooms.Contains(roomIndex))
		{
			// Event rooms trigger only while typed 0 or 8. After ChatEnded sets another type,
			// later visits fall through to the checks below, which do nothing for types such as 6
			// or 9.
			if (currentRoom.roomType == 0 || currentRoom.roomType == 8)
			{
				int eventId = eventRooms.FindIndex(X => X == roomIndex);

				if (eventId > -1)
				{
					PopulateChat(eventId, ChatType.Initial);
					
					if (mazeEvents[eventId].chats != null && mazeEvents[eventId].chats.Count > 0)
					{
						ChatManager.Instance.AddChat(mazeEvents[eventId].chats, gameObject);
					}
					else
					{
						// Without initial lines, the event resolves at once.
						StartCoroutine(ChatEnded());
					}
					
					MasterManager.Instance._isAvailable = true;
				}

				yield break;
			}
		}

		// IS THE ENTRANCE OF THE DUNGEON
		if (currentRoom.isEntrance)
		{
			// Type 8 marks the room as handled, so the random roll below never runs here.
			currentRoom.roomType = 8;
		}
		// IS THE KEY WITHIN THE DUNGEON
		else if (currentRoom.isKey)
		{
			currentRoom.roomType = 7;

			// foundKey makes the key screen show only once. Later visits just keep type 7.
			if (!foundKey)
			{
				ChatManager.Instance.RandomChat(ChatCategory.DungeonKey, 1f);
				yield return new WaitForSeconds(2f);

				ScreenHelper.Instance.GetScreen("Panel-DungeonFoundKey").SetActiveRecursively(true);
				foundKey = true;
				MediaLibrary.Instance.PlayMusic("music_victory-intro", false);

				while (ScreenHelper.Instance.GetScreen("Panel-DungeonFoundKey").active)
				{
					yield return 0;
				}

				MediaLibrary.Instance.PlayMusicFromPlace(true);
			}
		}
		// IS THE BOSS
		else if (currentRoom.roomType == 0 && currentRoom.bossName.Length > 0)
		{
			// Typing the room 6 before the fight means a revisit skips this branch whatever the
			// outcome.
			currentRoom.roomType = 6;
			ChatManager.Instance.RandomChat(ChatCategory.DungeonBoss, 1f);
			yield return new WaitForSeconds(1.5f);

			BattleManager.Instance.ClearMonsters();
			BattleManager.Instance.AddMonster(GameLibrary.Instance.GetMonster(currentRoom.bossName));

			yield return StartCoroutine(BattleManager.Instance.BattleMode());

			if (MasterManager.Instance.runFromBattle || GameManager.Instance.PlayersAlive() == 0)
			{
				Helper.Alert(Language.Get("Dungeon_KilledByBoss_Title", "Interface"), Language.Get("Dungeon_KilledByBoss", "Interface") + " " + GameLibrary.Instance.GetMonster(currentRoom.bossName).charName + ".");
				MetricsManager.Instance.SendData("Dungeon", "Failed");
				Exit();
			}
			else
			{
				MetricsManager.Instance.SendData("Dungeon", "Success");
				KoPPAchievement.report("knightspp.achievement.dungeon1");
				KoPPAchievement.report("knightspp.achievement.dungeon10");
				KoPPAchievement.report("knightspp.achievement.dungeon50");

				if(!GameManager.Instance.currentQuest || (GameManager.Instance.currentQuest && GameManager.Instance.currentQuest.what != currentRoom.bossName))
				{
					Helper.Question(Language.Get("Dungeon_BossDefeated_Title", "Interface"), Language.Get("Dungeon_BossDefeated", "Interface"), gameObject, "Exit");
				}
			}
		}
		// RANDOM ROOM
		else if (currentRoom.roomType == 0)
		{
			ScreenHelper.Instance.GetScreen("Panel-DungeonRandom").SetActiveRecursively(true);
			Random.seed = (int)Time.realtimeSinceStartup;
			
			// Range(1, 21) gives 1 to 20, and SPBonus is added after the dice animation. 4 or less
			// is a trap, 5–15 a battle, 16–18 a heal and higher a treasure. Example: a roll of 3
			// with bonus 2 makes 5, a battle. Trap gets the boosted value, so only exact 3 or 4
			// pick poison or fire.
			int rand = Random.Range(1, 21);
			StartCoroutine(Helper.RollDice(rand, 1, Helper.SPBonus()));
			
			yield return new WaitForSeconds(2f);
			rand += Helper.SPBonus();
			
			// TRAP
			if (rand <= 4)
			{
				ScreenHelper.Instance.GetScreen("Panel-DungeonRandom").SendMessage("Show", "trap");
				yield return new WaitForSeconds(2f);
				ScreenHelper.Instance.GetScreen("Panel-DungeonRandom").SetActiveRecursively(false);

				yield return StartCoroutine(Trap(rand));
			}
			// BATTLE
			else if (rand <= 15)
			{
				currentRoom.roomType = 2;
				ScreenHelper.Instance.GetScreen("Panel-DungeonRandom").SendMessage("Show", "monster");
				yield return new WaitForSeconds(2f);
				ScreenHelper.Instance.GetScreen("Panel-DungeonRandom").SetActiveRecursively(false);
				
				BattleManager.Instance.ClearMonsters();

				List<Character> monsterList = GameLibrary.Instance.GetCurrentPlace().GetMonsters();
				// A random monster of the current place, swapped for the black dragon when
				// Range(0f, 1f) exceeds 0.99.
				Character monster = monsterList[Random.Range(0, monsterList.Count)];

				// 1% BLACK DRAGON FIGHT
				if (Random.Range(0f, 1f) > 0.99f)
				{
					monster = GameLibrary.Instance.GetMonster("MonsterBlackDragon");
					ChatManager.Instance.RandomChat(ChatCategory.DungeonMonsterElite, 1f);
					MetricsManager.Instance.SendData("Dungeon", "RareMonsterFound");
				}
				else
				{
					ChatManager.Instance.RandomChat(ChatCategory.DungeonMonster, 1f);
				}

				yield return new WaitForSeconds(1.5f);

				// An elite joins once, and its minionType, if set, becomes the monster added 4 to
				// 6 times (Range(4, 7) excludes 7). With no minion type the elite fights alone.
				// Non-elites come in 4 to 6 copies.
				if (monster.isElite)
				{
					BattleManager.Instance.AddMonster(monster);
					string minionType = monster.GetComponent<MonsterCharacter>().minionType;
					
					if (minionType.Length > 0)
					{
						monster = GameLibrary.Instance.GetMonster(minionType);
						
					}
					else
					{
						monster = null;
					}
				}

				if (monster != null)
				{
					for (int i = 0, count = Random.Range(4, 7); i < count; i++)
					{
						BattleManager.Instance.AddMonster(monster);
					}
				}
				
				yield return StartCoroutine(BattleManager.Instance.BattleMode());

				// LOST THE CHALLENGE
				if (MasterManager.Instance.runFromBattle || GameManager.Instance.PlayersAlive() == 0)
				{
					ChatManager.Instance.RandomChat(ChatCategory.DungeonFailure, 1f);
					MetricsManager.Instance.SendData("Dungeon", "Failed");
					Exit();
				}
			}
			// HEAL
			else if (rand <= 18)
			{
				currentRoom.roomType = 3;
				ScreenHelper.Instance.GetScreen("Panel-DungeonRandom").SendMessage("Show", "empty");
				yield return new WaitForSeconds(2f);
				ScreenHelper.Instance.GetScreen("Panel-DungeonRandom").SetActiveRecursively(false);
				
				ChatManager.Instance.RandomChat(ChatCategory.DungeonHeal, 1f);
				yield return new WaitForSeconds(1.5f);
				
				foreach (Character c in GameManager.Instance.players.Values)
				{
					// 20% HP
					c.Rest(0.2f);
				}
			}
			// TREASURE
			else
			{
				currentRoom.roomType = 4;
				ScreenHelper.Instance.GetScreen("Panel-DungeonRandom").SendMessage("Show", "treasure");
				yield return new WaitForSeconds(2f);
				ScreenHelper.Instance.GetScreen("Panel-DungeonRandom").SetActiveRecursively(false);
				
				// Below 0.999 the room is a treasure, otherwise the vendor, about one in a
				// thousand. increaseItemFind raises both item cut-offs. Example: with 0.1, below
				// 0.35 gives equipment, below 0.6 a usable, and otherwise gold.
				float randTreasure = Random.Range(0f, 1f);
				
				if (randTreasure < 0.999f)
				{
					ChatManager.Instance.RandomChat(ChatCategory.DungeonTreasure, 1f);
					yield return new WaitForSeconds(1.5f);
					
					Item item = null;
					float goldGained = 0f;
					
					if (randTreasure < 0.25f + GameManager.Instance.increaseItemFind)
					{
						item = GameManager.Instance.RandomPrizeItem(ItemType.Equipment, Level, DLC_Campaign.BaseGame);
					}
					else if (randTreasure < 0.5f + GameManager.Instance.increaseItemFind)
					{
						item = GameManager.Instance.RandomPrizeItem(ItemType.Usable, Level, DLC_Campaign.BaseGame);
					}
					else
					{
						// Gold is drawn between Level and 2×Level, scaled by 1 + extraGold and
						// rounded up. Example: Level 10, draw 14, extraGold 0.5 gives 21.
						goldGained = Random.Range(Level, 2 * Level);
						goldGained *= 1f + GameManager.Instance.extraGold;
						
						GameManager.Instance.GainGold(Mathf.CeilToInt(goldGained), true);
					}
					
					ScreenHelper.Instance.GetScreen("Panel-DungeonTreasure").SetActiveRecursively(true);
					((DungeonTreasureScreen)ScreenHelper.Instance.GetScreen("Panel-DungeonTreasure").GetComponent("DungeonTreasureScreen")).Show(Mathf.RoundToInt(goldGained), item);
				}
				else
				{
					ChatManager.Instance.RandomChat(ChatCategory.DungeonVendor, 1f);
					yield return new WaitForSeconds(1.5f);
					
					// Type 5 makes later visits reopen the enchanter through the type 5 branch
					// below.
					currentRoom.roomType = 5;
					((EnchanterScreen)ScreenHelper.Instance.GetScreen("Panel-Enchanter").GetComponent("EnchanterScreen")).specialItems.AddRange(uniqueItems);
					ScreenHelper.Instance.GetScreen("Panel-Enchanter").SetActiveRecursively(true);
					MetricsManager.Instance.SendData("Dungeon", "UniqueSellerFound");
				}
			}
		}
		else if (currentRoom.roomType == 5)
		{
			yield return new WaitForSeconds(1f);
			((EnchanterScreen)ScreenHelper.Instance.GetScreen("Panel-Enchanter").GetComponent("EnchanterScreen")).specialItems.AddRange(uniqueItems);
			ScreenHelper.Instance.GetScreen("Panel-Enchanter").SetActiveRecursively(true);
		}
		
		MasterManager.Instance._isAvailable = true;
	}

	IEnumerator Trap(int rand)
	{
		currentRoom.roomType = 1;
		string effect = string.Empty;
		DamageType dmgType = DamageType.Physical;

		// FIRE TRAP
		if (rand == 4)
		{
			effect = "fireball";
			ChatManager.Instance.RandomChat(ChatCategory.DungeonTrapFire, 1f);
			dmgType = DamageType.Magical;
		}
		// POISON TRAP
		else if (rand == 3)
		{
			effect = "weakining";
			ChatManager.Instance.RandomChat(ChatCategory.DungeonTrapPoison, 1f);
			dmgType = DamageType.Divine;
		}
		// MACE TRAP
		else
		{
			effect = "punch";
			ChatManager.Instance.RandomChat(ChatCategory.DungeonTrap, 1f);
			dmgType = DamageType.Physical;
		}

		yield return new WaitForSeconds(1.5f);
		MediaLibrary.Instance.PlayAudio("effect-strike");

		foreach (Character c in GameManager.Instance.players.Values)
		{
			c.CreateEffect(effect, false);
			// Each living or dead player entry takes damage between Level and 3×Level of the
			// chosen type, and the party leaves the maze if nobody survives.
			c.Damage(Random.Range(1 * Level, 3 * Level), dmgType);
		}

		yield return new WaitForSeconds(1.5f);

		if (GameManager.Instance.PlayersAlive() == 0)
		{
			ChatManager.Instance.RandomChat(ChatCategory.DungeonFailure, 1f);
			MetricsManager.Instance.SendData("Dungeon", "Failed");
			Exit();
		}
	}

	public void PopulateChat(int eventId, ChatType chatType)
	{
		if (chatType == ChatType.Initial)
		{
			PopulateChatType(mazeEvents[eventId].chats, "Event_" + mazeEvents[eventId].id + "_Initial");
		}
		else
		{
			PopulateChatType(mazeEvents[eventId].chats, "Event_" + mazeEvents[eventId].id + "_End");
		}
	}

	public void PopulateChatType(List<Chat> list, string chatType)
	{
		int teleportIndex = 0;
		string teleportPlace = string.Empty;
		
		PopulateChatType(list, chatType, ref teleportPlace, ref teleportIndex);
	}

	public void PopulateChatType(List<Chat> list, string chatType, ref string teleportPlace, ref int teleportIndex)
	{
		string sheet = this.sheetName;

		LanguageCode lang = Language.CurrentLanguage();

		if (!Language.Get(mazeName + "_" + chatType + "_" + 1, sheet).Contains("#!#"))
		{
			list.Clear();

			int i = 1;

			while (true)
			{
				string currentString = mazeName + "_" + chatType + "_" + i;

				if (Language.Get(currentString, sheet).Contains("#!#"))
				{
					break;
				}
				else
				{
					string chatNPC = Language.GetFromCache(LanguageCode.AA, currentString, sheet);
					string chatSpeaker = Language.GetFromCache(LanguageCode.AB, currentString, sheet);
					string teleport = Language.GetFromCache(LanguageCode.AS, currentString, sheet);

					// The last line with a non-empty AS value sets the teleport place, and
					// teleportIndex is that line's zero-based position.
					if (!teleport.Contains("#!#") && teleport.Length > 0)
					{
						teleportPlace = teleport;
						teleportIndex = i - 1;
					}

					string translation = Language.Get(currentString, sheet);

					Chat chat = new Chat();
					chat.text = translation;
					// "0" to "3" map to Player, NPC, Book and Popup; any other value, including
					// empty, gives NPCRight.
					chat.speaker = (chatSpeaker == "0") ? Speaker.Player :
									(chatSpeaker == "1") ? Speaker.NPC :
									(chatSpeaker == "2") ? Speaker.Book :
									(chatSpeaker == "3") ? Speaker.Popup : Speaker.NPCRight;

					chat.NPCSprite = chatNPC;
					            
					list.Add(chat);

					i++;
				}
			}
		}

		// The language read before the lookups is applied again, so the reads of other
		// LanguageCode columns leave the current language as it was.
		Language.SwitchLanguage(lang);
	}
}
