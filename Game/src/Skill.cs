using UnityEngine;
using System.Collections;

/// <summary>
/// A skill of a character. UseSkill acts on the caster's target; the caller pays the mana.
/// </summary>
public class Skill : MonoBehaviour
{
	public Character caster;
	public int level;
	public SkillType skillType;
	// Brings a dead ally back instead of acting on a living one.
	public bool resurect;
	public DamageType damageType;
	// Damage of an Attack skill, hp given back by the others; 10% more per skill level.
	public int power;
	// 6 or more reaches every enemy, so the target is picked at once.
	public int Range;
	public int ManaCost;

	int Amount
	{
		get { return Mathf.RoundToInt(power * (1f + level * 0.1f)); }
	}

	public string DescriptionDamage
	{
		get { return Amount + " " + Language.Get("ChooseTarget_Damage", "Interface"); }
	}

	public IEnumerator UseSkill()
	{
		Character target = caster.target;

		if (resurect)
		{
			target.isDead = false;
			target.hpTarget = Mathf.Min(target.maxHP, Amount);
		}
		else if (skillType == SkillType.Attack)
		{
			target.Damage(Amount, damageType);
		}
		else
		{
			target.hpTarget = Mathf.Min(target.maxHP, target.hpTarget + Amount);
		}

		yield return new WaitForSeconds(0.5f);
	}
}
