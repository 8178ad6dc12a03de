using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// A fighter, the base of PlayerCharacter and MonsterCharacter. Its position is its key in
/// GameManager.players or GameManager.monsters.
/// </summary>
public class Character : MonoBehaviour
{
	public string charName;
	public string spriteName;
	public CharacterClass characterClass;
	public List<Skill> skills;
	public int level;
	public bool isElite;
	public int position;

	public int maxHP;
	public int maxMP;
	// hp and experience are the shown values: each step they move toward hpTarget and
	// experienceTarget, which hold the real ones.
	public int hp;
	public int hpTarget;
	public int mpTarget;
	public int experience;
	public int experienceTarget;

	public int attack;
	// Damage varies by up to this fraction either way: attack 50 with 0.2 deals 40 to 60.
	public float DmgRange = 0.2f;
	// Monsters pick their player targets with odds proportional to aggro.
	public int aggro;
	// While above 0 the character attacks a random monster instead of choosing.
	public int confused;

	[HideInInspector] public bool isPlayer;
	[HideInInspector] public bool myTurn;
	[HideInInspector] public bool underCover;
	[HideInInspector] public bool isDead;
	[HideInInspector] public Character target;

	public int Level
	{
		get { return level; }
	}

	/// <summary>
	/// The character's turn in a battle; BattleManager waits for it to end.
	/// </summary>
	public virtual IEnumerator Action()
	{
		yield break;
	}

	public virtual void FixedUpdate()
	{
		hp += Step(hpTarget - hp);
		experience += Step(experienceTarget - experience);
	}

	// A tenth of the way, at least 1.
	int Step(int difference)
	{
		int step = Mathf.Max(1, Mathf.Abs(difference) / 10);
		return difference > 0 ? step : (difference < 0 ? -step : 0);
	}

	/// <summary>
	/// Hits target with this character's attack, varied by variation plus a random share of
	/// DmgRange, and shows the effect on it.
	/// </summary>
	public void AttackTarget(Character target, float variation, string effectName, DamageType damageType)
	{
		target.CreateEffect(effectName, false);
		target.Damage(Mathf.RoundToInt(attack * (1f + variation + Random.Range(-DmgRange, DmgRange))), damageType);
	}

	public void SpendMana(int mana)
	{
		mpTarget -= mana;
	}

	/// <summary>
	/// Shows the effect on this character. A kept effect is left to the caller; any other goes
	/// away by itself after a second.
	/// </summary>
	public GameObject CreateEffect(string effectName, bool keep)
	{
		GameObject effect = (GameObject)Instantiate(MediaLibrary.Instance.GetEffectByName(effectName));
		effect.transform.parent = transform;
		effect.transform.localPosition = Vector3.zero;

		if (!keep)
		{
			Destroy(effect, 1f);
		}

		return effect;
	}

	/// <summary>
	/// Restores that fraction of the maximum hp and mp. The dead do not recover.
	/// </summary>
	public void Rest(float fraction)
	{
		if (isDead)
		{
			return;
		}

		hpTarget = Mathf.Min(maxHP, hpTarget + Mathf.RoundToInt(maxHP * fraction));
		mpTarget = Mathf.Min(maxMP, mpTarget + Mathf.RoundToInt(maxMP * fraction));
	}

	/// <summary>
	/// Loses amount hp; at 0 the character is dead. A dead monster is taken out of the battle by
	/// BattleManager after the turn.
	/// </summary>
	public void Damage(int amount, DamageType damageType)
	{
		hpTarget = Mathf.Max(0, hpTarget - amount);

		if (hpTarget == 0)
		{
			isDead = true;
		}
	}
}
