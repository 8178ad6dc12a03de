/// <summary>
/// Item kind; GameManager.RandomPrizeItem only draws items of the requested kind.
/// </summary>
public enum ItemType
{
	Equipment,
	Usable
}
