/// <summary>
/// Kind of hit Character.Damage takes; the hp lost ignores it.
/// </summary>
public enum DamageType
{
	Physical,
	Magical,
	Divine
}
