using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Shared helpers for battles, dice and message windows.
/// </summary>
public static class Helper
{
	/// <summary>
	/// The position of the next player after position i, wrapping around to the first one. With
	/// alive set, dead players are skipped; -1 when none is left.
	/// </summary>
	public static int GetNextPlayer(int i, bool alive)
	{
		return GetNext(GameManager.Instance.players, i, alive);
	}

	/// <summary>
	/// As GetNextPlayer, for monsters. GetNextMonster(-1, true) is the first living monster.
	/// </summary>
	public static int GetNextMonster(int i, bool alive)
	{
		return GetNext(GameManager.Instance.monsters, i, alive);
	}

	private static int GetNext(Dictionary<int, Character> characters, int i, bool alive)
	{
		List<int> positions = new List<int>(characters.Keys);
		positions.Sort();
		// The positions after i come first, then the search wraps around to the start.
		foreach (int position in positions)
		{
			if (position > i && !(alive && characters[position].isDead))
			{
				return position;
			}
		}
		foreach (int position in positions)
		{
			if (position <= i && !(alive && characters[position].isDead))
			{
				return position;
			}
		}
		return -1;
	}

	/// <summary>
	/// How far a touch dragged up this frame, for scrolling lists by touch. This build has no touch
	/// input, so it is 0.
	/// </summary>
	public static float TouchScroll()
	{
		return 0f;
	}

	/// <summary>
	/// Opens an alert window. It counts in AlertWindow.alertCount until the player closes it. The
	/// game passes null for the third argument.
	/// </summary>
	public static void Alert(string title, string text, GameObject third = null)
	{
		GameObject go = (GameObject)Object.Instantiate(MediaLibrary.Instance.panelAlert);
		go.transform.parent = ScreenHelper.Instance.transform;
		AlertWindow window = go.GetComponent<AlertWindow>();
		window.title.text = title;
		window.text.text = text;
		AlertWindow.alertCount++;
	}

	/// <summary>
	/// Shows Panel-RollDice with the roll, the bonus and the number needed for 2 seconds.
	/// </summary>
	public static IEnumerator RollDice(int roll, int needed, int bonus)
	{
		GameObject panel = ScreenHelper.Instance.GetScreen("Panel-RollDice");
		panel.SetActiveRecursively(true);
		panel.GetComponentInChildren<UILabel>().text = roll + " + " + bonus + ((roll + bonus >= needed) ? " >= " : " < ") + needed;

		yield return new WaitForSeconds(2f);

		panel.SetActiveRecursively(false);
	}

	/// <summary>
	/// The bonus added to the party's dice rolls. Nothing in the game grants one, so it is 0.
	/// </summary>
	public static int SPBonus()
	{
		return 0;
	}

	/// <summary>
	/// Opens a yes/no window. Yes calls methodName on target.
	/// </summary>
	public static void Question(string title, string text, GameObject target, string methodName)
	{
		GameObject go = (GameObject)Object.Instantiate(MediaLibrary.Instance.panelQuestion);
		go.transform.parent = ScreenHelper.Instance.transform;
		QuestionWindow window = go.GetComponent<QuestionWindow>();
		window.title.text = title;
		window.text.text = text;
		window.target = target;
		window.methodName = methodName;
	}
}
