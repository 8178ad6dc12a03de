/// <summary>
/// Which downloadable campaigns the player owns. The base game is always owned; a DLC only once
/// it has been bought through the store, whose product id is the DLC's name.
/// </summary>
public class DLCManager
{
	public static bool IsOwned(DLC_Campaign dlc)
	{
		if (dlc == DLC_Campaign.BaseGame || dlc == DLC_Campaign.Any)
		{
			return true;
		}

		return Store.IsPurchased(dlc.ToString());
	}
}
