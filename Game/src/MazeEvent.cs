using System;
using System.Collections.Generic;

[Serializable]
public class MazeEvent
{
	// The id names the event's chat lines in the maze sheet: <mazeName>_Event_<id>_Initial_<n> and _End_<n>.
	public int id;
	public MazeEventType mazeEventType;
	// Teleport: eventAttribute1 is the target room, eventAttribute2 the target level.
	// Battle without a monster list: eventAttribute1 is the monster, eventAttribute2 the count.
	public string eventAttribute1 = string.Empty;
	public string eventAttribute2 = string.Empty;
	public List<Character> monsters = new List<Character>();
	public List<Chat> chats = new List<Chat>();
	public bool hasReward;
	public MazeRewardType mazeRewardType;
	public string rewardAttribute1 = string.Empty;
	public string rewardAttribute2 = string.Empty;
}
