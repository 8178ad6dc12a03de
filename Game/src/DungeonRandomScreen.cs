using UnityEngine;

// The component on Panel-DungeonRandom: what a random dungeon room turned out to hold
// ("trap", "monster", "empty" or "treasure").
public class DungeonRandomScreen : MonoBehaviour
{
	public string content;

	public void Show(string content)
	{
		this.content = content;
	}
}
