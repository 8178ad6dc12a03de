/// <summary>
/// Sent as "chooseMonster" when a monster is tapped. index is the monster's position.
/// </summary>
public class MessageChooseMonster
{
	public int index;
}
