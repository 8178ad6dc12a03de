/// <summary>
/// What a MazeEvent grants when its hasReward flag is set.
/// </summary>
public enum MazeRewardType
{
	XP,
	Gold,
	Item,
	Heal
}
