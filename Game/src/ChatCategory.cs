// Random chat lines come from the Interface sheet, keys Chat_[ChatCategory]_1, _2, ...
public enum ChatCategory
{
	DungeonKey,
	DungeonBoss,
	DungeonMonsterElite,
	DungeonMonster,
	DungeonFailure,
	DungeonHeal,
	DungeonTreasure,
	DungeonVendor,
	DungeonTrapFire,
	DungeonTrapPoison,
	DungeonTrap
}
