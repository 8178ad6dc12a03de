using UnityEngine;
using System.Collections;

/// <summary>
/// Lists the stash items the player at playerIndex can use. Closing it without choosing cancels.
/// </summary>
public class PlayerUseItemScreen : MonoBehaviour
{
	public int playerIndex;

	private Item selectedItem;

	public void SelectItem(Item item)
	{
		selectedItem = item;
		gameObject.SetActiveRecursively(false);
	}

	/// <summary>
	/// Waits while the screen is open. A chosen item is taken from the stash and marks the player's
	/// usedItem.
	/// </summary>
	public IEnumerator UseItem()
	{
		selectedItem = null;

		while (gameObject.active)
		{
			yield return 1;
		}

		if (selectedItem != null)
		{
			GameManager.Instance.RemoveItemFromStash(selectedItem);
			((PlayerCharacter)GameManager.Instance.players[playerIndex]).usedItem = true;
		}
	}
}
