using UnityEngine;
using System.Collections.Generic;

// The enchanter's shop on Panel-Enchanter. A dungeon's unique merchant adds its wares to
// specialItems before opening it; they are dropped when the shop closes.
public class EnchanterScreen : MonoBehaviour
{
	public List<Item> specialItems = new List<Item>();

	void OnDisable()
	{
		specialItems.Clear();
	}
}
