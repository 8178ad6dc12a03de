/*
 * Runs an enemy's battle turn. Start resets health, mana and the turn counter, caches the sprite
 * components and clones each listed skill under this monster. Action hides the player menus and
 * performs numberOfAttacks actions, each a UseSkill or an Attack, and stops early once no player
 * is alive. Both pick player targets through RandomAggro, an aggro-weighted lottery. OnDestroy
 * frees this monster's slot.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MonsterCharacter : Character {

	public float attackTimeBefore = .1f;
	public float attackTime = .5f;
	public int numberOfAttacks = 1;
	public string minionType;
	
	/// <summary>
	/// Counts turns since the last completed skill; Action reads it and UseSkill resets it to 0.
	/// </summary>
	int turnCounter;
	public List<Skill> monsterSkills;
	public bool useSkillsFromClass;
	
	//auxiliary components	
	public UISpriteAnimation uisa;
	public UISprite uis;
	
	void Start() {
		hpTarget = maxHP;
		mpTarget = maxMP;
		isDead = false;
		turnCounter = 0;
		
		GameObject sprite = transform.Find("sprite").gameObject;
		uis = sprite.GetComponent<UISprite>();
		uisa = sprite.GetComponent<UISpriteAnimation>();
		uisa.namePrefix = spriteName + "-idle";
		
		skills = new List<Skill>();
		// Each skill prefab is cloned under this monster, so it owns its own copy with caster set
		// to itself; skill level is half the monster level rounded down, e.g. Level 7 gives 3.
		foreach (Skill s in (useSkillsFromClass ? characterClass.skills : monsterSkills) ) {
			GameObject g = Instantiate(s.gameObject) as GameObject;
			g.transform.parent = transform;
			skills.Add(g.GetComponent<Skill>());
			g.GetComponent<Skill>().caster = this;
			g.GetComponent<Skill>().level = Mathf.FloorToInt(Level / 2f);
		}
	}
	
	public int RandomAggro() {
		return RandomAggro(true);
	}
		
	/// <summary>
	/// Returns the position of a living player picked with chance proportional to aggro, leaving
	/// out covered players when considerUnderCover is true. The result is not checked against the
	/// players keys, so callers step with Helper.GetNextPlayer until they reach a living player.
	/// </summary>
	public int RandomAggro(bool considerUnderCover) {
		
		// calculate sum
		int sum = 0;
		foreach (KeyValuePair<int, Character> kc in GameManager.Instance.players) {
			if ((kc.Value.isDead == false) && 
				((kc.Value.underCover == false) || (considerUnderCover == false))) {
				
				sum+= kc.Value.aggro;
			}
		}
		
		// Zero total aggro returns position 0 and leaves the caller to step to a valid player. When
		// cover counts, the loop below first checks whether everyone is under cover.
		if (sum == 0 && considerUnderCover == false) {
			return 0;
		} else {
			if (GameManager.Instance.players.Values.Count == 0) {
				return 0;
			} else {
				// With aggro 3 and 1, sum is 4 and rand is 0 to 3: rand 0 to 2 drops below zero on
				// the first player, while rand 3 reaches 0 there and -1 on the second.
				int rand = Random.Range(0, sum);
				int indexReturn = 0;
				int counterPlayersUnderCover = 0;
				foreach (KeyValuePair<int, Character> kc in GameManager.Instance.players) {
					if ((kc.Value.isDead == false) && 
						((kc.Value.underCover == false) || (considerUnderCover == false))) {
			
						rand -= kc.Value.aggro;
				
						if (rand < 0) {
							indexReturn = kc.Value.position;
							break;
						}
					} else {
						// Counts dead as well as covered entries. The loop stops at a pick, so
						// this only equals the player count when every entry was skipped.
						counterPlayersUnderCover++;
					}
				}
				//adhoc workaround a bug caused when all players are under cover
				if (counterPlayersUnderCover == GameManager.Instance.players.Count) {
					return RandomAggro(false);
				} else {
					return indexReturn;
				}
			}
		}	
	}
		
	public override IEnumerator Action() {
		turnCounter++;
		
		ScreenHelper.Instance.GetScreen("Panel-PlayerBattle").SetActiveRecursively(false);
		ScreenHelper.Instance.GetScreen("Panel-PlayerChooseTarget").SetActiveRecursively(false);
		ScreenHelper.Instance.GetScreen("Panel-PlayerUseItem").SetActiveRecursively(false);
		ScreenHelper.Instance.GetScreen("Panel-PlayerUseSkill").SetActiveRecursively(false);

		yield return new WaitForSeconds(0.4f);
		
		int attacksCounter = numberOfAttacks;
		while (attacksCounter > 0) {
			float rand = Random.Range(0f,  1f);
		
			// The skill chance grows by 0.2 per turn: turnCounter 1 needs rand above 0.8, 3 needs
			// above 0.4, and from 5 on a skill is always used when the monster has one.
			if ((skills.Count > 0) && (rand > (1 - turnCounter * 0.2f))) {
				yield return StartCoroutine(UseSkill());
			} else {
				yield return StartCoroutine(Attack());
			} 
			
			attacksCounter--;
			if (GameManager.Instance.PlayersAlive() <= 0) {
				break;
			}
		}

		yield break;
	}

	IEnumerator Attack() {
				
		// select target
		int targetIndex = RandomAggro();
		// RandomAggro may return a missing key or a dead player, so step through
		// Helper.GetNextPlayer until a living one is found.
		while ((GameManager.Instance.players.ContainsKey(targetIndex) == false) || (
			GameManager.Instance.players[targetIndex].isDead)) {

			targetIndex = Helper.GetNextPlayer(targetIndex, true);
		}
		
		// attacking animation
		uisa.namePrefix = spriteName + "-attack";
		uis.spriteName = spriteName + "-attack";
		uis.MakePixelPerfect();
	
		yield return new WaitForSeconds(attackTimeBefore);	
		
		// play sound
		MediaLibrary.Instance.PlayAudio("effect_attack");
		
		//attack
		AttackTarget(GameManager.Instance.players[targetIndex], Random.Range(-0.2f, 0.2f), "punch", DamageType.Physical);
		
		yield return new WaitForSeconds(attackTime);

		// back to idle
		uisa.namePrefix = spriteName + "-idle";
		uis.spriteName = spriteName + "-idle-1";
		uis.MakePixelPerfect();

	}
	
	/// <summary>
	/// Picks a random skill and a target by its type: Attack uses the aggro lottery, SelfBuff this
	/// monster, and Buff the monster with the lowest hp. Any other type falls back to a plain
	/// Attack and returns early, so turnCounter is not reset.
	/// </summary>
	IEnumerator UseSkill() {
				
		// choose skill
		Skill skill = skills[Random.Range(0, skills.Count)];
		
		// select target
		if (skill.skillType == SkillType.Attack) {
			int targetIndex = RandomAggro();
			while ((GameManager.Instance.players.ContainsKey(targetIndex) == false) || (
				GameManager.Instance.players[targetIndex].isDead)) {

				targetIndex = Helper.GetNextPlayer(targetIndex, true);
			}
			target = GameManager.Instance.players[targetIndex];
		} else if (skill.skillType == SkillType.SelfBuff) {
			target = this;
		} else if (skill.skillType == SkillType.Buff) {
			
			List<Character> mList = new List<Character>(GameManager.Instance.monsters.Values);
			// Sorted by ascending hp, so mList[0] is the most wounded monster; hp 5 sorts before
			// hp 20.
			mList.Sort(delegate(Character x, Character y) { return x.hp - y.hp; });
			
			target = mList[0];
		} else {
			yield return StartCoroutine(Attack());
			yield break;
		}
		
		// attacking animation
		uisa.namePrefix = spriteName + "-attack";
		uis.spriteName = spriteName + "-attack";
		uis.MakePixelPerfect();

		// use skill
		yield return StartCoroutine(skill.UseSkill());

		// back to idle
		UpdateSprite();
		
		turnCounter = 0;
	}
	
	/// <summary>
	/// Hides the slot at this position and removes the position key, so this monster stops being a
	/// target.
	/// </summary>
	public void OnDestroy() {
		if (GameManager.Instance.monsterSlots[position] != null){
			GameManager.Instance.monsterSlots[position].gameObject.SetActiveRecursively(false);
		}
		
		GameManager.Instance.monsters.Remove(position);
	}
	
	public void UpdateSprite() {
		uisa.namePrefix = spriteName + "-idle";
		uis.spriteName = spriteName + "-idle-1";
		uis.MakePixelPerfect();
	}
}
