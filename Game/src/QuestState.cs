/// <summary>
/// Stage of a quest; SaveManager stores it as an int per quest.
/// </summary>
public enum QuestState
{
	Started,
	Completed,
	Delivered,
	Failed,
	Restart
}
