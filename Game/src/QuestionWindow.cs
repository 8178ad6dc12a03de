using UnityEngine;

/// <summary>
/// The component on a yes/no window (MediaLibrary.panelQuestion). Yes calls methodName on target.
/// </summary>
public class QuestionWindow : MonoBehaviour
{
	public UILabel title;
	public UILabel text;
	public GameObject target;
	public string methodName;

	public void Yes()
	{
		target.SendMessage(methodName);
		Destroy(gameObject);
	}
}
