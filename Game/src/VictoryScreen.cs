using UnityEngine;
using System.Collections.Generic;

// The reward window on Panel-Victory. SetScreen opens it; it stays up until the player closes it.
public class VictoryScreen : MonoBehaviour
{
	public string experience;
	public string bonusExperience;
	public int gold;
	public int bonusGold;
	public List<Item> items = new List<Item>();

	public void SetScreen(string experience, string bonusExperience, int gold, int bonusGold, List<Item> items)
	{
		this.experience = experience;
		this.bonusExperience = bonusExperience;
		this.gold = gold;
		this.bonusGold = bonusGold;
		this.items = items;

		gameObject.SetActiveRecursively(true);
	}
}
