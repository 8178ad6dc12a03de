using UnityEngine;

/// <summary>
/// Lists the skills of the player at playerIndex. The player's UseSkill waits while this panel is
/// active; closing it without choosing cancels.
/// </summary>
public class PlayerUseSkillScreen : MonoBehaviour
{
	public int playerIndex;

	public void SelectSkill(Skill skill)
	{
		((PlayerCharacter)GameManager.Instance.players[playerIndex]).selectedSkill = skill;
		gameObject.SetActiveRecursively(false);
	}
}
