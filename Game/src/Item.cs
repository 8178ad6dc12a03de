using UnityEngine;

/// <summary>
/// An item prefab. Its type, level and campaign decide where GameManager.RandomPrizeItem can give it.
/// </summary>
public class Item : MonoBehaviour
{
	public ItemType itemType;
	public int level;
	public DLC_Campaign partOfDLC;
}
