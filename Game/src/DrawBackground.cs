using UnityEngine;

// Draws the current place's background. It redraws whenever the place differs from lastPlace, so
// setting lastPlace to "" forces a redraw (a maze changes its backgroundImage from room to room).
// Nothing is drawn in this build; only lastPlace is kept.
public class DrawBackground : MonoBehaviour
{
	public static string lastPlace = string.Empty;
}
