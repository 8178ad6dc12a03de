using UnityEngine;

// Draws the current place's background. It redraws whenever the place differs from lastPlace, so
// setting lastPlace to "" forces a redraw (a maze changes its backgroundImage from room to room).
public class DrawBackground : MonoBehaviour
{
	public static string lastPlace = string.Empty;

	public string image;

	void Update()
	{
		// Before the party is anywhere there is nothing to draw.
		if (GameManager.Instance.placeGO == null)
		{
			return;
		}

		Place place = GameLibrary.Instance.GetCurrentPlace();

		if (place.name != lastPlace)
		{
			lastPlace = place.name;
			image = place.backgroundImage;
		}
	}
}
