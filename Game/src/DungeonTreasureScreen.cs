using UnityEngine;

// The treasure window on Panel-DungeonTreasure: the gold or the item found in a treasure room.
// The maze has already paid the gold; a found item goes into the stash here.
public class DungeonTreasureScreen : MonoBehaviour
{
	public int gold;
	public Item item;

	public void Show(int gold, Item item)
	{
		this.gold = gold;
		this.item = item;

		if (item != null)
		{
			GameManager.Instance.AddItemToStash(item);
		}
	}
}
