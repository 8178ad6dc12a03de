/// <summary>
/// Sets what a MazeEvent does and how its attribute strings read.
/// </summary>
public enum MazeEventType
{
	Teleport,
	MazeEvent,
	EndRoom,
	Battle,
	Trap
}
