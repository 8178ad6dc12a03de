/*
 * Runs a player character's battle turn through menu-driven coroutines. Action clears the turn
 * state, ends cover from the previous turn, then either attacks a random monster while confused or
 * shows the battle menu and waits for endTurn. Attack, UseSkill, UseItem, Cover and Run set
 * endTurn when they finish an action, or reopen the menu on cancel. Targets pass through the
 * target field: _ChooseMonster and _ChoosePlayer set it while the coroutines wait on it.
 */
using UnityEngine;
using System.Collections;

public class PlayerCharacter : Character {

	private bool endTurn;
	[HideInInspector]
	public bool showTargetMenu;
	/// <summary>
	/// True while choosing a monster should strike at once; the skill and item flows clear it, so a
	/// choice then only sets target.
	/// </summary>
	private bool canAttack;
	private bool showUseSkill;
	[HideInInspector]
	public Skill selectedSkill;
	public bool usedItem;
	
	private Vector2 useItemScroll;
	
	void Start() {
		
		isPlayer = true;
		myTurn = false;
		underCover = false;
		canAttack = false;
		experience = experienceTarget;
	}
	
	public override void FixedUpdate() {
		base.FixedUpdate();
		
		// Touch scrolling is subtracted from the item list's scroll offset each physics step.
		useItemScroll.y -= Helper.TouchScroll();
	}
	
	public override IEnumerator Action() {
		// Raises the sprite 0.1 units to mark the active player; it is lowered again before the
		// closing 0.6 s wait.
		transform.Translate(Vector3.up * 0.1f);
		
		//initial configs
		usedItem = false;
		selectedSkill = null;
		showTargetMenu = false;
		target = null;
		canAttack = true;
		endTurn = false;
		StopCover();
		
		if (confused > 0) {
			yield return StartCoroutine(AttackConfused());
		} else {
			ShowBattleMenu(true);
			Messenger.Listen ("chooseMonster", gameObject);
			
			// Polls once per frame until an action sets endTurn.
			while (endTurn == false) {
				yield return 1;
			}
			
			Messenger.StopListen ("chooseMonster", gameObject);
			
			ShowBattleMenu(false);
		}
		
		transform.Translate(Vector3.down * 0.1f);
		yield return new WaitForSeconds(0.6f);
	}

	/// <summary>
	/// msg.index is used as a monsters key. While canAttack is true, the choice hits at once and
	/// ends the turn; otherwise only target is set, for UseSkill's wait loop.
	/// </summary>
	public void _ChooseMonster(MessageChooseMonster msg) {
		target = GameManager.Instance.monsters[msg.index];
		if (canAttack) {
			AttackTarget(target, 0, "punch", DamageType.Physical);
			MediaLibrary.Instance.PlayAudio("effect_attack");
			canAttack = false;
			endTurn = true;
		}
	}
	
	/// <summary>
	/// Negative indexes are ignored. A resurrect skill keeps only a dead target and any other
	/// choice only a living one; a rejected choice clears target, so UseSkill keeps waiting.
	/// </summary>
	public void _ChoosePlayer(MessageChoosePlayer msg) {
		if (msg.index >= 0) {
			target = GameManager.Instance.players[msg.index];
			
			if ((selectedSkill != null) && selectedSkill.resurect) {
				if (target.isDead == false) {
					target = null;
				}
			} else {
				if (target.isDead) {
					target = null;
				}
			}
		}
	}
	
	public void StartAttack() {
		StartCoroutine(Attack());
	}
	
	public IEnumerator Attack() {
		
		// if attacking
		if (GameManager.Instance.TargetsAvailableInBattle() > 1) {
			PlayerChooseTarget pctScreen = ScreenHelper.Instance.GetScreen("Panel-PlayerChooseTarget").GetComponent<PlayerChooseTarget>();	
			pctScreen.label.text = Language.Get ("ChooseTarget_Enemy", "Interface");
			// Shows the damage spread, e.g. attack 10 and DmgRange 0.2 give "8-12".
			pctScreen.labelDmg.text = Mathf.RoundToInt(attack * (1 - DmgRange)).ToString() + "-" + 
				Mathf.RoundToInt(attack * (1 + DmgRange)).ToString() + " " + Language.Get ("ChooseTarget_Damage", "Interface");
			
			pctScreen.gameObject.SetActiveRecursively(true);
		
			while (target == null) {
				// Closing the screen without a choice returns to the battle menu.
				if (!pctScreen.gameObject.active) {
					ShowBattleMenu(true);
					yield break;
				}
				
				yield return 1;
			}
			
			pctScreen.gameObject.SetActiveRecursively(false);
		} else {
			target = GameManager.Instance.monsters[Helper.GetNextMonster(-1, true)];
			// play sound
			AttackTarget(target, 0, "punch", DamageType.Physical);
			MediaLibrary.Instance.PlayAudio("effect_attack");
			endTurn = true;
		}
	}
	
	public void StartUseSkill() {
		StartCoroutine(UseSkill());
	}
	
	/// <summary>
	/// After the skill screen, the target depends on type: SelfBuff uses this player, Buff asks for
	/// an ally, and anything else asks for a monster. Mana is spent and the turn ends only when a
	/// target was set; a cancel at any step restores canAttack and the menu.
	/// </summary>
	public IEnumerator UseSkill() {
		//not allow to attack now
		canAttack = false;
		
		// use skill screen
		PlayerUseSkillScreen pusScreen = ScreenHelper.Instance.GetScreen("Panel-PlayerUseSkill").GetComponent<PlayerUseSkillScreen>();
		pusScreen.playerIndex = position;
		pusScreen.gameObject.SetActiveRecursively(true);
		
		selectedSkill = null;
		target = null;
		
        MasterManager.Instance.showPlayerSheet = false;
		
		while (pusScreen.gameObject.active) {
			if (endTurn) {
				pusScreen.gameObject.SetActiveRecursively(false);
				yield break;
			}
			
			yield return 1;
		}
		
		pusScreen.gameObject.SetActiveRecursively(false);
			
		if (selectedSkill != null) {
			if (selectedSkill.skillType == SkillType.SelfBuff) {
				target = this;
				yield return StartCoroutine(selectedSkill.UseSkill());
			} else if (selectedSkill.skillType == SkillType.Buff) {
				
				target = null;
				Messenger.Listen ("choosePlayer", gameObject);
                MasterManager.Instance.showPlayerSheet = false;
                PlayerChooseTarget pctScreen = ScreenHelper.Instance.GetScreen("Panel-PlayerChooseTarget").GetComponent<PlayerChooseTarget>();
				pctScreen.label.text = Language.Get ("ChooseTarget_Ally", "Interface");
				pctScreen.labelDmg.text = "";
                pctScreen.gameObject.SetActiveRecursively(true);
				
				while (pctScreen.gameObject.active && (target == null)) {
					yield return 1;
				}
				
				pctScreen.gameObject.SetActiveRecursively(false);
                MasterManager.Instance.showPlayerSheet = true;
				Messenger.StopListen ("choosePlayer", gameObject);
				
				if (target != null) {
					yield return StartCoroutine(selectedSkill.UseSkill());
				}
				
			} else {
				target = null;
				Messenger.Listen ("chooseMonster", gameObject);
				
				PlayerChooseTarget pctScreen = ScreenHelper.Instance.GetScreen("Panel-PlayerChooseTarget").GetComponent<PlayerChooseTarget>();
				pctScreen.label.text = Language.Get ("ChooseTarget_Enemy", "Interface");
				pctScreen.labelDmg.text = selectedSkill.DescriptionDamage;
		
				pctScreen.gameObject.SetActiveRecursively(true);
				
				// Skills with Range 6 or more, or a single enemy, skip the choice and use the
				// first monster from Helper.GetNextMonster.
				if ((selectedSkill.Range >= 6) || (GameManager.Instance.TargetsAvailableInBattle() == 1)) {
					target = GameManager.Instance.monsters[Helper.GetNextMonster(-1, true)];
				}
				
				while (pctScreen.gameObject.active && (target == null)) {
					yield return 1;
				}
				
				pctScreen.gameObject.SetActiveRecursively(false);
				Messenger.StopListen ("chooseMonster", gameObject);
				
				if (target != null) {
					yield return StartCoroutine(selectedSkill.UseSkill());
				}
			}
			
			if (target == null) {
				canAttack = true;
				ShowBattleMenu(true);
				// Listening is restored because the enemy branch stopped it, and Action only stops
				// it after endTurn.
				Messenger.Listen ("chooseMonster", gameObject);
			} else {
				SpendMana(selectedSkill.ManaCost);
				endTurn = true;
			}
		} else {
			canAttack = true;
			ShowBattleMenu(true);
			Messenger.Listen ("chooseMonster", gameObject);
		}
		
        MasterManager.Instance.showPlayerSheet = true;
    }
	
	public void StartUseItem() {
		StartCoroutine(UseItem());
	}
	
	/// <summary>
	/// usedItem is cleared before the item screen's coroutine runs and read when it ends. Outside
	/// battleMode, neither the turn nor the menu is touched.
	/// </summary>
	public IEnumerator UseItem() {
		//not allow to attack now
		canAttack = false;
		
		// use item screen
		PlayerUseItemScreen puiScreen = ScreenHelper.Instance.GetScreen("Panel-PlayerUseItem").GetComponent<PlayerUseItemScreen>();
		puiScreen.playerIndex = position;
		puiScreen.gameObject.SetActiveRecursively(true);
		
		usedItem = false;
		yield return StartCoroutine(puiScreen.UseItem());
		
		if (MasterManager.Instance.battleMode) {
			if (usedItem) {
				endTurn = true;
			} else {
				ShowBattleMenu(true);
			}
		}
		usedItem = false;	
		canAttack = true;
	}
	
	public void StartCover() {
		StartCoroutine(Cover());
	}
	
	/// <summary>
	/// Greys all child sprites to 0.5 grey and 0.8 alpha, then ends the turn. RandomAggro skips
	/// covered players until StopCover runs at the start of the next Action.
	/// </summary>
	public IEnumerator Cover() {
		canAttack = false;
		
		underCover = true;
		
		// set color
		UISprite[] sprites = GetComponentsInChildren<UISprite>();
		foreach (UISprite sprite in sprites) {
			sprite.color = new Color(0.5f, 0.5f, 0.5f, 0.8f);
		}		
		
		if (GameManager.Instance.EveryoneUnderCover()) {
			Helper.Alert(Language.Get ("Character_Cover_Title", "Interface"), 
				Language.Get ("Character_Cover", "Interface"), null);
		}
		
		endTurn = true;
		yield break;
	}
	
	public void StopCover() {
		underCover = false;
				
		UISprite[] sprites = GetComponentsInChildren<UISprite>();
		foreach (UISprite sprite in sprites) {
			sprite.color = new Color(1, 1, 1, 1f);
		}		
	}

	
	public IEnumerator AttackConfused() {
		// A random start from 0 to the monster count minus 1 is passed to Helper.GetNextMonster,
		// and its result is the key of the monster hit.
		int index = Random.Range(0, GameManager.Instance.monsters.Count);
		index = Helper.GetNextMonster(index, true);
		target = GameManager.Instance.monsters[index];
		
		yield return new WaitForSeconds(0.4f);

		// play sound
		AttackTarget(target, 0, "punch", DamageType.Physical);
		MediaLibrary.Instance.PlayAudio("effect_attack");
		
		yield return new WaitForSeconds(0.3f);
	}
	
	
	public void StartRun() {
		StartCoroutine(Run());
	}
	
	public IEnumerator Run() {
		// A d20 roll from 1 to 20, since the int Random.Range excludes 21. Escape needs roll plus
		// Helper.SPBonus of at least 8, e.g. roll 5 with bonus 3 succeeds.
		int rand = Random.Range(1, 21);
		StartCoroutine(Helper.RollDice(rand, 8, Helper.SPBonus()));
		yield return 1;
		
		//show chicken
		GameObject chicken = CreateEffect("chicken", true);
		// Placed 70 units above the dice window, then reparented to the panel's parent, which
		// Unity does keeping its world position.
		chicken.transform.parent = ScreenHelper.Instance.GetScreen("Panel-RollDice").transform.Find("Window");
		chicken.transform.localPosition = Vector3.up * 70f;
		chicken.transform.eulerAngles = Vector3.zero;
		chicken.transform.parent = ScreenHelper.Instance.GetScreen("Panel-RollDice").transform.parent;
		if (rand + Helper.SPBonus() >= 8) {
			// On success, the chicken squawks at 1.1 s, flies off after 2.2 s and is destroyed at
			// 5 s, and runFromBattle is set.
			Invoke("PlayChickenAudio", 1.1f);
			iTween.MoveBy(chicken, iTween.Hash("amount", new Vector3(-5, 2.5f, 0), 
				"time", 1.8f, "easetype", iTween.EaseType.linear, "delay", 2.2f));
			Destroy(chicken, 5f);
			MasterManager.Instance.runFromBattle = true;
		}
		
		yield return new WaitForSeconds(3f);
		// On failure, the chicken is removed after the 3 s wait and an alert is shown; in both
		// cases the turn ends.
		if (rand + Helper.SPBonus() < 8) {
			Destroy(chicken);
			Helper.Alert(Language.Get ("Character_RunFail_Title", "Interface"), 
				Language.Get ("Character_RunFail", "Interface"), null);
		}
		
		endTurn = true;
		yield break;
	}
	
	public void PlayChickenAudio() {
		MediaLibrary.Instance.PlayAudio("effect_chicken");
	}
	
	
	/// <summary>
	/// Points the battle panel at this player's position before showing or hiding it.
	/// </summary>
	public void ShowBattleMenu(bool show) {
        PlayerBattleScreen pbs = ScreenHelper.Instance.GetScreen("Panel-PlayerBattle").GetComponent<PlayerBattleScreen>();
        pbs.playerIndex = position;
        pbs.gameObject.SetActiveRecursively(show);
	}
}
