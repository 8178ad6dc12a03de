// The names are also language keys: Quest_Description_<QuestType>.
public enum QuestType
{
	Collect,
	Slay,
	Rescue,
	Deliver,
	Escort,
	Battle,
	Travel
}
