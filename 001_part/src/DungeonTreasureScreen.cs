using UnityEngine;

// The treasure window on Panel-DungeonTreasure: the gold or the item found in a treasure room.
public class DungeonTreasureScreen : MonoBehaviour
{
	public int gold;
	public Item item;

	public void Show(int gold, Item item)
	{
		this.gold = gold;
		this.item = item;
	}
}
