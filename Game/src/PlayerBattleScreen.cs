using UnityEngine;

/// <summary>
/// The battle menu of the player whose turn it is. Its buttons call that player's StartAttack,
/// StartUseSkill, StartUseItem, StartCover and StartRun.
/// </summary>
public class PlayerBattleScreen : MonoBehaviour
{
	public int playerIndex;
}
