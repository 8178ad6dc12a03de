using UnityEngine;

/// <summary>
/// Asks the player to tap a target. Tapping a monster or a player sends "chooseMonster" or
/// "choosePlayer" through the Messenger. Closing the panel without a target cancels.
/// </summary>
public class PlayerChooseTarget : MonoBehaviour
{
	public UILabel label;
	public UILabel labelDmg;
}
