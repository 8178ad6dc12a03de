/*
 * Drives battles through the calls and messages the battle screens use: StartAttack and its kin on
 * the players, Messenger sends for the target choice, and panels switched off to cancel. Results
 * are read from hpTarget, mpTarget and which panels are active. Battle puts one or two goblins in
 * the Forest and runs to the battle menu, so each test begins on a player's turn; the asserts take
 * goblins at 25 HP, Warrior and Mage at 60 HP and the Warrior at 20 mana. Monster targeting is
 * tested by calling RandomAggro directly after setting aggro, cover and death flags by hand.
 */
using UnityEngine;
using Xunit;

// Battles run by BattleManager: what the player does on a turn, and how monsters pick targets
// and use skills.
public class BattleTests : GameTestBase
{
	/// <summary>
	/// The turn counts as over once the battle menu panel is switched off.
	/// </summary>
	static bool TurnOver { get { return !Panel("Panel-PlayerBattle").active; } }

	/// <summary>
	/// The skill sits on its own new GameObject, and its cost of 5 is what the mana asserts
	/// subtract.
	/// </summary>
	static Skill NewSkill(Character caster, SkillType type, int power)
	{
		Skill skill = new GameObject("Skill").AddComponent<Skill>();
		skill.caster = caster;
		skill.skillType = type;
		skill.power = power;
		skill.ManaCost = 5;
		return skill;
	}

	[Fact]
	public void AttackOnAChosenMonsterHitsItAndEndsTheTurn()
	{
		Battle(2);
		Warrior.StartAttack();
		PlayerChooseTarget choose = Panel("Panel-PlayerChooseTarget").GetComponent<PlayerChooseTarget>();
		Assert.True(choose.gameObject.active);
		// The label gives the warrior's damage range, so the hit on monster 1 must leave it
		// between 25 - 14 and 25 - 10 while monster 0 stays at 25.
		Assert.Equal("10-14 damage", choose.labelDmg.text);

		Messenger.Send("chooseMonster", new MessageChooseMonster { index = 1 });
		Assert.InRange(Monster(1).hpTarget, 25 - 14, 25 - 10);
		Assert.Equal(25, Monster(0).hpTarget);
		Assert.NotNull(Sound("effect_attack"));
		Run(0.1f);
		Assert.True(TurnOver);
		Assert.False(choose.gameObject.active);
	}

	[Fact]
	public void AttackOnALoneMonsterNeedsNoChoice()
	{
		Battle(1);
		Warrior.StartAttack();
		Assert.False(Panel("Panel-PlayerChooseTarget").active);
		Assert.True(Monster(0).hpTarget < 25);
	}

	[Fact]
	public void ClosingTheTargetChoiceCancelsTheAttack()
	{
		Battle(2);
		Warrior.StartAttack();
		// Switching the target panel off is how the player backs out: the menu comes back and
		// neither goblin loses HP.
		Panel("Panel-PlayerChooseTarget").SetActiveRecursively(false);
		Run(0.1f);
		Assert.True(Panel("Panel-PlayerBattle").active);
		Assert.Equal(25, Monster(0).hpTarget);
		Assert.Equal(25, Monster(1).hpTarget);
	}

	[Fact]
	public void SkillOnAChosenMonsterHitsItAndCostsMana()
	{
		Skill skill = NewSkill(Warrior, SkillType.Attack, 10);
		Battle(2);
		Warrior.StartUseSkill();
		Assert.Equal(0, Panel("Panel-PlayerUseSkill").GetComponent<PlayerUseSkillScreen>().playerIndex);
		Panel("Panel-PlayerUseSkill").GetComponent<PlayerUseSkillScreen>().SelectSkill(skill);
		Run(0.05f);
		Assert.Equal("10 damage", Panel("Panel-PlayerChooseTarget").GetComponent<PlayerChooseTarget>().labelDmg.text);

		Messenger.Send("chooseMonster", new MessageChooseMonster { index = 0 });
		Run(0.6f);
		// Power 10 takes the goblin from 25 to 15, and the cost of 5 takes the warrior's mana from
		// 20 to 15.
		Assert.Equal(15, Monster(0).hpTarget);
		Assert.Equal(15, Warrior.mpTarget);
		Assert.True(TurnOver);
	}

	[Fact]
	public void CancelledSkillCostsNothingAndReopensTheMenu()
	{
		Skill skill = NewSkill(Warrior, SkillType.Attack, 10);
		Battle(2);
		Warrior.StartUseSkill();
		Panel("Panel-PlayerUseSkill").GetComponent<PlayerUseSkillScreen>().SelectSkill(skill);
		Run(0.05f);
		Panel("Panel-PlayerChooseTarget").SetActiveRecursively(false);
		Run(0.05f);

		// After the cancel the mana is still 20, and a chooseMonster sent now still hurts monster
		// 1.
		Assert.Equal(20, Warrior.mpTarget);
		Assert.True(Panel("Panel-PlayerBattle").active);
		Messenger.Send("chooseMonster", new MessageChooseMonster { index = 1 });
		Assert.True(Monster(1).hpTarget < 25);
	}

	[Fact]
	public void BuffSkillHealsTheChosenAlly()
	{
		Skill skill = NewSkill(Warrior, SkillType.Buff, 10);
		// The Mage starts at 30 so a heal of 10 shows as 40; the Mage is index 1 in choosePlayer.
		Mage.hpTarget = 30;
		Battle(1);
		Warrior.StartUseSkill();
		Panel("Panel-PlayerUseSkill").GetComponent<PlayerUseSkillScreen>().SelectSkill(skill);
		Run(0.05f);
		Assert.Equal("Choose an ally", Panel("Panel-PlayerChooseTarget").GetComponent<PlayerChooseTarget>().label.text);

		Messenger.Send("choosePlayer", new MessageChoosePlayer { index = 1 });
		Run(0.6f);
		Assert.Equal(40, Mage.hpTarget);
		Assert.True(TurnOver);
	}

	[Fact]
	public void UsedItemLeavesTheStashAndEndsTheTurn()
	{
		Item potion = new GameObject("Potion").AddComponent<Item>();
		Game.currentCampaign = Campaign;
		Game.AddItemToStash(potion);
		// Two of the same potion go into the stash, so using one must leave a count of 1.
		Game.AddItemToStash(potion);
		Battle(1);
		Warrior.StartUseItem();
		Panel("Panel-PlayerUseItem").GetComponent<PlayerUseItemScreen>().SelectItem(potion);
		Run(0.05f);

		Assert.Equal(1, Game.itemStash[potion]);
		Assert.True(TurnOver);
	}

	[Fact]
	public void CoverTurnsMonstersToTheOthersAndLastsTillTheNextTurn()
	{
		Battle(1);
		Warrior.StartCover();
		Assert.True(Warrior.underCover);
		Until(delegate { return Panel("Panel-PlayerBattle").active && Mage.myTurn; });
		Mage.StartAttack();
		// Between the Mage's turn and the Warrior's the goblin acts; under cover the Warrior keeps
		// 60 while the Mage is hit, and the cover is gone on the Warrior's next turn.
		Until(delegate { return Panel("Panel-PlayerBattle").active && Warrior.myTurn; });

		Assert.Equal(60, Warrior.hpTarget);
		Assert.True(Mage.hpTarget < 60);
		Assert.False(Warrior.underCover);
	}

	[Fact]
	public void WholePartyUnderCoverIsWarnedAndStillAttacked()
	{
		Battle(1);
		Warrior.StartCover();
		Until(delegate { return Panel("Panel-PlayerBattle").active && Mage.myTurn; });
		Mage.StartCover();
		Assert.Equal("Everyone is under cover", ScreenHelper.Instance.GetComponentsInChildren<AlertWindow>()[0].title.text);

		Until(delegate { return Panel("Panel-PlayerBattle").active && Warrior.myTurn; });
		// With both under cover the goblin still hits someone, so the sum of 60 + 60 drops.
		Assert.True(Warrior.hpTarget + Mage.hpTarget < 120);
	}

	[Fact]
	public void SuccessfulRunEndsTheBattle()
	{
		Battle(1);
		// With seed 0 the dice panel shows 15 + 0 against 8, a success, and the loop waits for
		// battle mode to end.
		Random.seed = 0;
		Warrior.StartRun();
		Run(0.1f);
		Assert.True(Panel("Panel-RollDice").active);
		Assert.Equal("15 + 0 >= 8", Panel("Panel-RollDice").GetComponentInChildren<UILabel>().text);

		Until(delegate { return !MasterManager.Instance.battleMode; });
		Assert.True(MasterManager.Instance.runFromBattle);
		Assert.Empty(Game.monsters);
	}

	[Fact]
	public void FailedRunIsReportedAndTheBattleGoesOn()
	{
		Battle(1);
		Until(delegate { return Time.timeSinceLevelLoad >= 1.1f; });
		Random.seed = 1;
		Warrior.StartRun();
		Run(3.1f);

		Assert.Equal("No escape", ScreenHelper.Instance.GetComponentsInChildren<AlertWindow>()[0].title.text);
		Assert.False(MasterManager.Instance.runFromBattle);
		Assert.True(MasterManager.Instance.battleMode);
	}

	[Fact]
	public void MonsterPassesOverPlayersUnderCoverUnlessAllAre()
	{
		Battle(1);
		MonsterCharacter goblin = (MonsterCharacter)Monster(0);
		// Aggro 1000 would make the Mage the pick, but cover sends the goblin to the Warrior at
		// index 0; once both are under cover the Mage is picked again.
		Mage.aggro = 1000;
		Mage.underCover = true;
		Assert.Equal(0, goblin.RandomAggro());

		Warrior.underCover = true;
		Assert.Equal(1, goblin.RandomAggro());
	}

	[Fact]
	public void MonsterNeverPicksADeadPlayer()
	{
		Battle(1);
		// Even with aggro 1000 the dead Warrior is passed over for the Mage at index 1.
		Warrior.aggro = 1000;
		Warrior.isDead = true;
		Assert.Equal(1, ((MonsterCharacter)Monster(0)).RandomAggro());
	}

	[Fact]
	public void MonsterSkillsAreItsOwnCopiesAndABuffGoesToTheWeakestMonster()
	{
		MonsterCharacter template = (MonsterCharacter)Goblin;
		template.level = 5;
		Skill heal = NewSkill(null, SkillType.Buff, 10);
		template.monsterSkills.Add(heal);
		Battle(2);
		MonsterCharacter goblin = (MonsterCharacter)Monster(0);
		// Each battle goblin must get its own copy of the template's heal, cast by itself and at
		// level 2, while the template's skill keeps a null caster.
		Assert.NotSame(heal, goblin.skills[0]);
		Assert.Same(goblin, goblin.skills[0].caster);
		Assert.Equal(2, goblin.skills[0].level);
		Assert.Null(heal.caster);

		Monster(1).hpTarget = Monster(1).hp = 5;
		// Monster 1 is put at 5 HP, and up to five goblin actions of 2 s each run until its HP
		// changes; it must then be 17.
		for (int turn = 0; turn < 5 && Monster(1).hpTarget == 5; turn++)
		{
			goblin.StartCoroutine(goblin.Action());
			Run(2f);
		}
		Assert.Equal(17, Monster(1).hpTarget);
	}

	[Fact]
	public void ListeningTwiceThenStoppingOnceStopsTheMessages()
	{
		Battle(2);
		// A second Listen by a GameObject already listening, then one StopListen, must leave it
		// deaf: the warrior gets no target from the message.
		Messenger.Listen("chooseMonster", Warrior.gameObject);
		Messenger.StopListen("chooseMonster", Warrior.gameObject);
		Messenger.Send("chooseMonster", new MessageChooseMonster { index = 1 });
		Assert.Null(Warrior.target);
	}
}
