using UnityEngine;

/// <summary>
/// The game's own button component. Other scripts only hold references to it.
/// </summary>
public class GUIButton : MonoBehaviour
{
}
