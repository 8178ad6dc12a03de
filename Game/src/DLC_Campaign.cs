// BaseGame is value 0, so a field left unset asks for the base game, which is always owned.
public enum DLC_Campaign
{
	BaseGame,
	Halloween,
	Any
}
