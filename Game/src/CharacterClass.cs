using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A character class prefab: the skills a character of that class can use.
/// </summary>
public class CharacterClass : MonoBehaviour
{
	public List<Skill> skills;
}
