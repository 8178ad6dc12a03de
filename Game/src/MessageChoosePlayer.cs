/// <summary>
/// Sent as "choosePlayer" when a player is tapped. index is the player's position.
/// </summary>
public class MessageChoosePlayer
{
	public int index;
}
