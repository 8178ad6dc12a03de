/// <summary>
/// Kind of a Skill: Attack damages the target, the others heal it.
/// </summary>
public enum SkillType
{
	Attack,
	SelfBuff,
	Buff
}
