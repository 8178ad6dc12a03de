using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A campaign: its quests, the first of which GameManager.StartCampaign starts.
/// </summary>
public class Campaign : MonoBehaviour
{
	public List<Quest> Quests;

	/// <summary>
	/// True when the place is known to GameLibrary and belongs to that campaign (Any: to any).
	/// An empty name means the quest has no such place, which is fine.
	/// </summary>
	public bool PlaceExists(DLC_Campaign dlc, string placeName)
	{
		if (string.IsNullOrEmpty(placeName))
		{
			return true;
		}

		Place place = GameLibrary.Instance.GetPlace(placeName);
		return place != null && (dlc == DLC_Campaign.Any || place.dlcRequiredToAccess == dlc);
	}
}
