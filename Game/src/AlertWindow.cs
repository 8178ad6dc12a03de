using UnityEngine;

/// <summary>
/// The component on an alert window (MediaLibrary.panelAlert). alertCount is the number of
/// alerts open; the game waits for it to reach 0 before a battle.
/// </summary>
public class AlertWindow : MonoBehaviour
{
	public static int alertCount;

	public UILabel title;
	public UILabel text;

	/// <summary>
	/// The OK button.
	/// </summary>
	public void Close()
	{
		alertCount--;
		Destroy(gameObject);
	}
}
